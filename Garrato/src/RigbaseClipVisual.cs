/*
 * Bakes one frame of a rig's animation clip into a static mesh and shows it on a hidden child
 * object that is never saved. BuildVisual instantiates the rig, samples the clip at the given
 * time, bakes the skinned mesh, records its bounds and then discards the rig instance.
 * UpdatePosition later moves the baked mesh without baking it again.
 */
using static Garrato.Avatar.AnimationClipSelection;
using UnityEngine;

namespace Garrato
{
    public class RigbaseClipVisual : MonoBehaviour
    {
        [SerializeField]
        private RigbaseClip currentClip;
        [SerializeField]
        private float currentClipTime;
        [SerializeField]
        private Material currentMaterial;

        [SerializeField]
        private GameObject meshVisual;

        [SerializeField]
        public Bounds meshBounds;

        public void UpdatePosition(Vector3 position, Quaternion rotation)
        {
            if(meshVisual != null)
            {
                meshVisual.transform.position = position;
                meshVisual.transform.rotation = rotation;
            }
        }

        /// <summary>
        /// This component has no ExecuteAlways, so Awake is not called in edit mode; the baked
        /// object survives there but removes itself once the game runs.
        /// </summary>
        private void Awake()
        {
            Destroy(gameObject);
        }

        public void BuildVisual(Vector3 position, Quaternion rotation, RigbaseClip clip, float clipTime, Material material)
        {
            gameObject.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy | HideFlags.HideInInspector;
            // Any previous bake is replaced. If the rig has no skinned mesh renderer, the method
            // returns with no visual left and the recorded clip fields unchanged.
            if (meshVisual != null)
            {
                DestroyImmediate(meshVisual);
            }

            var instance = Instantiate(clip.rigBase.rigFBX);
            SkinnedMeshRenderer skinnedMeshRenderer = instance.GetComponentInChildren<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer == null)
            {
                DestroyImmediate(instance);
                return;
            }

            meshVisual = new GameObject();
            MeshRenderer meshRenderer = meshVisual.AddComponent<MeshRenderer>();
            MeshFilter meshFilter = meshVisual.AddComponent<MeshFilter>();

            Mesh mesh = new Mesh();
            meshFilter.sharedMesh = mesh;
            meshVisual.transform.parent = transform;
            meshVisual.transform.position = position;
            meshVisual.transform.rotation = rotation;
            meshVisual.gameObject.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy | HideFlags.HideInInspector;
            if (clip.clip != null)
            {
                // Sampling poses the instance's bones before baking; with no clip, the rig is
                // baked in its default pose.
                clip.clip.SampleAnimation(instance, clipTime);
            }
            skinnedMeshRenderer.BakeMesh(mesh);
            meshRenderer.sharedMaterial = material;
            meshFilter.sharedMesh.RecalculateBounds();

            meshBounds = meshFilter.sharedMesh.bounds;

            DestroyImmediate(instance);
            currentClipTime = clipTime;
            currentClip = clip;
            currentMaterial = material;
        }
    }
}
