/*
 * In the editor, keeps a bone's collider copied onto its left/right counterpart. OnInspectorGUI
 * does nothing in play mode. It finds the counterpart by swapping a ".l"/".r" name suffix and
 * searching the hierarchy under the parent Animator, and accepts it only if it also carries a
 * BoneMirror. UpdateMirrorBone then makes the counterpart's collider match this bone's sphere,
 * capsule or box collider, replacing it when the type differs. Sizes and centers are copied as
 * they are.
 */
using UnityEngine;

namespace Garrato.Animation
{
    [ExecuteInEditMode]
    public class BoneMirror : MonoBehaviour
    {
        /// <summary>
        /// Cached once found; while it stays null, every OnInspectorGUI call searches again.
        /// </summary>
        Transform mirrorBone;
        Collider mirrorCollider;
        Collider selfCollider;

        public void OnInspectorGUI()
        {
            if (Application.isPlaying) return;

            if (mirrorBone == null)
            {
                Transform foundBone = FindMirrorBone();

                if (foundBone != null && foundBone.GetComponent<BoneMirror>() != null)
                    mirrorBone = foundBone;
            }

            UpdateMirrorBone();
        }

        void UpdateMirrorBone()
        {
            if (mirrorBone == null) return;

            if (mirrorCollider == null)
                mirrorCollider = mirrorBone.GetComponent<Collider>();
            
            if (selfCollider == null)
                selfCollider = GetComponent<Collider>();
            
            // At most one of the three casts succeeds, so at most one branch runs; a missing or
            // other collider type on this bone leaves the counterpart untouched.
            var sphereCollider = selfCollider as SphereCollider;
            var mirrorSphereCollider = mirrorCollider as SphereCollider;

            if (sphereCollider != null)
            {
                // A counterpart collider of another type is removed with DestroyImmediate, since
                // edit-mode code cannot use deferred Destroy, and a SphereCollider is added in its
                // place; the capsule and box branches repeat this pattern.
                if (mirrorSphereCollider == null && mirrorCollider != null)
                {
                    DestroyImmediate(mirrorCollider);
                    mirrorCollider = null;
                }

                if (mirrorCollider == null)
                {
                    mirrorCollider = mirrorSphereCollider = mirrorBone.gameObject.AddComponent<SphereCollider>();
                }

                mirrorSphereCollider.radius = sphereCollider.radius;
                mirrorSphereCollider.center = sphereCollider.center;
            }

            var capsuleCollider = selfCollider as CapsuleCollider;
            var mirrorCapsuleCollider = mirrorCollider as CapsuleCollider;

            if (capsuleCollider != null)
            {
                if (mirrorCapsuleCollider == null && mirrorCollider != null)
                {
                    DestroyImmediate(mirrorCollider);
                    mirrorCollider = null;
                }

                if (mirrorCollider == null)
                {
                    mirrorCollider = mirrorCapsuleCollider = mirrorBone.gameObject.AddComponent<CapsuleCollider>();
                }

                mirrorCapsuleCollider.radius = capsuleCollider.radius;
                mirrorCapsuleCollider.center = capsuleCollider.center;
                mirrorCapsuleCollider.direction = capsuleCollider.direction;
                mirrorCapsuleCollider.height = capsuleCollider.height;
            }

            var boxCollider = selfCollider as BoxCollider;
            var mirrorBoxCollider = mirrorCollider as BoxCollider;

            if (boxCollider != null)
            {
                if (mirrorBoxCollider == null && mirrorCollider != null)
                {
                    DestroyImmediate(mirrorCollider);
                    mirrorCollider = null;
                }

                if (mirrorCollider == null)
                {
                    mirrorCollider = mirrorBoxCollider = mirrorBone.gameObject.AddComponent<BoxCollider>();
                }

                mirrorBoxCollider.size = boxCollider.size;
                mirrorBoxCollider.center = boxCollider.center;
            }
        }

        string GetMirrorBoneName() // this isn't perfect but it works for most
        {
            // Lowercases the name minus its last two characters, so "Arm.L" gives base "arm" and
            // result "arm.r". Names without a ".l" or ".r" ending return null, which stops the
            // search.
            var baseName = gameObject.name.Remove(name.Length - 2, 2).ToLower();

            if (name.ToLower().EndsWith(".l"))
                return baseName + ".r";

            if (name.ToLower().EndsWith(".r"))
                return baseName + ".l";

            return null;
        }

        Transform FindMirrorBone()
        {
            var rootBone = GetComponentInParent<Animator>()?.transform;

            if (rootBone == null) return null;

            string mirrorBoneName = GetMirrorBoneName();
            if (mirrorBoneName == null) return null;
            return FindMirrorBone(rootBone, mirrorBoneName);
        }

        Transform FindMirrorBone(Transform root, string name)
        {
            // Depth-first search on lowercase names, root included, returning the first match;
            // since the wanted name is already lowercase, a bone named "Arm.R" matches "arm.r".
            if (root.gameObject.name.ToLower() == name)
                return root;

            for (int i = 0; i < root.childCount; i++)
            {
                Transform foundChild = FindMirrorBone(root.GetChild(i), name);

                if (foundChild != null)
                    return foundChild;
            }

            return null;
        }
    }
}
