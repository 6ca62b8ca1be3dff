/*
 * Builds physics colliders on an avatar's bones from the collider list stored on its body type's
 * rig base. Init copies that list into the serialized colliderEditor field, generates colliders,
 * and puts every collider under the avatar on the given layer. EditorGenerateColliders goes the
 * other way, writing colliderEditor back to the rig base before regenerating. Generation first
 * strips what the previous run recorded, so it can be called repeatedly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    public class AvatarColliderModule : MonoBehaviour
    {
        [SerializeField]
        AvatarColliderList colliderEditor;
        /// <summary>
        /// Bone objects that got a collider and a CharacterBodyPart in the last run; only those
        /// components are removed, never the bones themselves.
        /// </summary>
        List<GameObject> generatedColliders = new();
        AvatarComponent avatar;
        int colliderLayer;
        
        public void Init(AvatarComponent avatar, int colliderLayer)
        {
            this.avatar = avatar;
            this.colliderLayer = colliderLayer;
        
            colliderEditor = avatar.bodySkin.bodyType.rigBase.ColliderList;
            
            GenerateColliders();
            ApplyLayerToColliders();
        }

        public void EditorGenerateColliders()
        {
            avatar.bodySkin.bodyType.rigBase.SetColliderList(colliderEditor);
            GenerateColliders();
            ApplyLayerToColliders();
        }

        public void ApplyLayerToColliders()
        {
            // Covers every collider under the avatar, not just generated ones.
            foreach (Collider collider in avatar.GetComponentsInChildren<Collider>())
            {
                collider.gameObject.layer = colliderLayer;
            }
        }

        public void GenerateColliders()
        {
            // Without a list on the rig base, nothing is destroyed or created.
            if (avatar.bodySkin.bodyType.rigBase.ColliderList == null) return;
    
            // Destroy old (generated) colliders
            foreach (GameObject gameObject in generatedColliders)
            {
                if (gameObject == null) continue;
                if (gameObject.GetComponent<Collider>() != null)
                    DestroyImmediate(gameObject.GetComponent<Collider>());

                if (gameObject.GetComponent<CharacterBodyPart>() != null)
                    DestroyImmediate(gameObject.GetComponent<CharacterBodyPart>());
            }

            generatedColliders = new List<GameObject>();
            List<AvatarBoneCollider> cols = new List<AvatarBoneCollider>();
    
            // Generate new
            foreach (AvatarBoneCollider collider in avatar.bodySkin.bodyType.rigBase.ColliderList.colliders)
            {
                // A mask can hide a collider by bone name; this is checked before any mirroring.
                if (avatar.mask != null)
                    if (!avatar.mask.ShowBoneCollider(collider.boneName))
                        continue;
                
                // A mirrored entry becomes two copies with ".L" and ".R" appended, so "UpperArm"
                // yields "UpperArm.L" and "UpperArm.R", and each copy is then looked up by name
                // like any other entry.
                if (collider.mirror)
                {
                    var copy = collider.copy();
                    copy.boneName = copy.boneName + ".L";
                    var copy2 = collider.copy();
                    copy2.boneName = copy2.boneName + ".R";
                    cols.Add(copy);
                    cols.Add(copy2);
                }
                else
                {
                    cols.Add(collider);
                }
            }
            
            foreach (AvatarBoneCollider collider in cols)
            {
                var foundBone = avatar.FindBone(collider.boneName);
    
    
                if (foundBone == null)
                {
                    Debug.LogError("Cannot find bone " + collider.boneName + " in avatar " + avatar.name);
                    continue;
                }
    
                var gameObject = foundBone.gameObject;
                // The list's scale multiplies offset, radius, height and size but not direction;
                // with scale 0.5, radius 0.2 becomes 0.1.
                float scale = avatar.bodySkin.bodyType.rigBase.ColliderList.scale;
    
                if (gameObject != null)
                {
                    if (collider.capsule)
                    {
                        CapsuleCollider capsuleCollider = gameObject.AddComponent<CapsuleCollider>();
                        capsuleCollider.center = collider.offset * scale;
                        capsuleCollider.radius = collider.radius * scale;
                        capsuleCollider.height = collider.height * scale;
                        capsuleCollider.direction = collider.direction;
                        // Colliders start as triggers and become solid only when the entry's
                        // collision flag is set.
                        capsuleCollider.isTrigger = true;
    
                        if (collider.collision)
                            capsuleCollider.isTrigger = false;
                    }
                    else
                    {
                        BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
                        boxCollider.center = collider.offset * scale;
                        boxCollider.size = collider.size * scale;
                        boxCollider.isTrigger = true;
    
                        if (collider.collision)
                            boxCollider.isTrigger = false;
                    }
    
                    // Only CharacterAvatar bones get a CharacterBodyPart tagged with the entry's
                    // type, and only those are recorded for removal on the next run.
                    if (avatar as CharacterAvatar != null)
                    {
                        var bodyPart = gameObject.AddComponent<CharacterBodyPart>();
                        bodyPart.type = collider.type;
                        generatedColliders.Add(gameObject);
                    }
                }
            }
        }
    }
}
