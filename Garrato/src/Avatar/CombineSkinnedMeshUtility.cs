using System;
using Unity.Profiling;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Creates and refreshes the combined avatar renderer from part meshes.
    /// </summary>
    public class CombineSkinnedMeshUtility
    {
        private static readonly ProfilerMarker combineMeshJobifiedMarker = new ProfilerMarker("CombineMeshJobified");

        /// <summary>
        /// Makes a new "Avatar" object under baseBone's parent with a fresh mesh, so the source
        /// meshes stay untouched.
        /// </summary>
        public static SkinnedMeshRenderer CombineSkinnedMesh(Transform baseBone, Material material, Transform[] bones, 
            Mesh[] meshes, Rect[] uvs = null, Action onComplete = null)
        {
            // Create a new Skinned Mesh (so we don't overwrite the original, and it will generate masks)
            GameObject GOmesh = new GameObject("Avatar", typeof(SkinnedMeshRenderer));
            GOmesh.transform.parent = baseBone.parent;
            GOmesh.transform.localPosition = Vector3.zero;
            GOmesh.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

            Mesh mesh1 = new Mesh();
            var skinnedMeshRenderer = GOmesh.GetComponent<SkinnedMeshRenderer>();
            skinnedMeshRenderer.sharedMesh = mesh1;
            skinnedMeshRenderer.sharedMaterial = material;
            skinnedMeshRenderer.bones = bones;
            skinnedMeshRenderer.rootBone = baseBone;

            // Combine the skinned meshes (using target bones)
            CombineSkinnedMesh(mesh1, skinnedMeshRenderer, bones, meshes, uvs, onComplete);

            return skinnedMeshRenderer;
        }

        public static void CombineSkinnedMesh(Mesh combineIntoMesh, SkinnedMeshRenderer skinnedMeshRenderer, Transform[] bones, Mesh[] meshes, Rect[] uvs = null, Action onComplete = null)
        {
            using (combineMeshJobifiedMarker.Auto())
            {
                CombineMeshJob.CombineMeshJobified(meshes, combineIntoMesh, uvs);
            }

            // All parts are assumed to share the first mesh's bindposes and the same bones array.
            // Bone indices are copied without remapping.
            combineIntoMesh.bindposes = meshes[0].bindposes;

            // Have to reset between meshes (other wise it bugs out and we skip a frame, which flashes each swap)
            skinnedMeshRenderer.sharedMesh = null;
            // Toggling updateWhenOffscreen around the mesh swap is part of the reset described
            // above.
            skinnedMeshRenderer.updateWhenOffscreen = false;
            skinnedMeshRenderer.sharedMesh = combineIntoMesh;
            skinnedMeshRenderer.updateWhenOffscreen = true;

            // Uses the combined mesh bounds as the renderer's local bounds.
            skinnedMeshRenderer.localBounds = combineIntoMesh.bounds;

            // Invoked synchronously, because the combine has already completed by this point.
            onComplete?.Invoke();
        }
    }
}
