/*
 * Builds blend shapes for an avatar's skinned meshes once the parent AvatarComponent reports that
 * its skinned mesh was regenerated, then sends a GeneratedAvatarBlendShapesMessage carrying the
 * avatar. Awake subscribes to the regeneration event. The handler marks the mesh ready and clears
 * the blend-shape flag. Generation then runs at once when combineSingleFrame is set, or later from
 * Update once the current camera comes within generationDistance.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Garrato.Avatar
{
    public class AvatarBlendShapeComponent : MonoBehaviour
    {
        /// <summary>
        /// World-unit distance at or below which deferred generation starts: a camera 10 units away
        /// triggers it, one 10.01 units away does not.
        /// </summary>
        public float generationDistance = 10.0f;

        private AvatarComponent avatar;

        private bool generatedBlendShapes;
        private bool generatedSkinnedMesh;
        
        void Awake()
        {
            avatar = GetComponentInParent<AvatarComponent>();
            // Without a parent AvatarComponent the handler is never subscribed, so
            // generatedSkinnedMesh stays false and Update never generates.
            if (avatar != null)
            {
                avatar.OnSkinnedMeshRegenerate += OnSkinnedMeshRegenerate;
            }
        }

        void Update()
        {
            // generatedSkinnedMesh blocks work before the first regeneration event, and
            // generatedBlendShapes stops the work repeating every frame.
            if (!generatedBlendShapes && generatedSkinnedMesh && Vector3.Distance(CameraManager.CurrentCamera.transform.position, transform.position) <= generationDistance)
            {
                GenerateBlendShapes();
            }
        }

        void OnSkinnedMeshRegenerate()
        {
            generatedSkinnedMesh = true;
            generatedBlendShapes = false;

            if (avatar.combineSingleFrame)
            {
                GenerateBlendShapes();
            }
        }
        
        void GenerateBlendShapes()
        {
            // Set before any work starts, so Update cannot begin a second pass while the
            // coroutines are still running.
            generatedBlendShapes = true;

            // OnBlendShapeGenerate runs once per skinned mesh renderer, so the message is sent
            // once per renderer rather than once per avatar.
            foreach (var skinnedMesh in avatar.GetAttachedSkinnedMeshRenderers())
            {
                // The per-submesh flags are copied from meshInfo in the same order as
                // skinnedMesh.meshes, so flag i applies to mesh i.
                bool[] enableBlendMorphs = new bool[skinnedMesh.meshInfo.Length];
                for (int i = 0; i < skinnedMesh.meshInfo.Length; i++)
                {
                    enableBlendMorphs[i] = skinnedMesh.meshInfo[i].enableBlendMorphs;
                }
                if (avatar.combineSingleFrame)
                {
                    BlendShapeUtilities.CombineBlendShapes(skinnedMesh.meshes, skinnedMesh.renderer.sharedMesh, enableBlendMorphs);
                    OnBlendShapeGenerate();
                }
                else
                {
                    StartCoroutine(BlendShapeUtilities.CombineBlendShapesCoroutine(skinnedMesh.meshes, skinnedMesh.renderer.sharedMesh, enableBlendMorphs, OnBlendShapeGenerate));
                }
            }
        }

        private void OnBlendShapeGenerate()
        {
            MessagingSystem.SendMessage(typeof(GeneratedAvatarBlendShapesMessage), avatar);
        }
    }
    
    public class GeneratedAvatarBlendShapesMessage : IMessage
    {
    }
}
