using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Holds a skinned renderer and an optional static baked copy shown in its place.
    /// </summary>
    public class AttachedSkinnedMesh
    {
        public struct MeshInfo
        {
            public bool enableBlendMorphs;
        }

        public SkinnedMeshRenderer renderer;
        public MeshRenderer bakedMeshRenderer;
        public MeshFilter bakedMeshFilter;
        public Mesh[] meshes;
        public MeshInfo[] meshInfo;
        public bool isGenerated;
        public bool shouldBeBaked;

        public AttachedSkinnedMesh(SkinnedMeshRenderer renderer, bool isGenerated, bool shouldBeBaked, Mesh[] meshes, MeshInfo[] meshInfo)
        {
            this.renderer = renderer;
            this.isGenerated = isGenerated;
            this.shouldBeBaked = shouldBeBaked;
            this.meshes = meshes;
            this.meshInfo = meshInfo;
        }

        /// <summary>
        /// The first call builds a child with a mesh renderer using the same material and layer;
        /// each call hides the skinned renderer, shows the child and bakes the current pose into
        /// the same mesh.
        /// </summary>
        public void Bake()
        {
            renderer.enabled = false;
            if (bakedMeshRenderer == null)
            {
                var bakedMeshObj = new GameObject("Baked Mesh");
                bakedMeshObj.transform.parent = renderer.transform;
                bakedMeshObj.transform.localPosition = Vector3.zero;
                bakedMeshObj.transform.localRotation = Quaternion.identity;
                bakedMeshObj.layer = renderer.gameObject.layer;

                var meshRenderer = bakedMeshRenderer = bakedMeshObj.AddComponent<MeshRenderer>();
                bakedMeshFilter = bakedMeshObj.AddComponent<MeshFilter>();

                meshRenderer.sharedMaterial = renderer.sharedMaterial;
                bakedMeshFilter.sharedMesh = new Mesh();
            }
            bakedMeshFilter.gameObject.SetActive(true);

            renderer.BakeMesh(bakedMeshFilter.sharedMesh);
        }

        /// <summary>
        /// Needs a prior Bake, since bakedMeshFilter is null until then. A later Bake shows the
        /// baked object again.
        /// </summary>
        public void Unbake()
        {
            renderer.enabled = true;
            bakedMeshFilter.gameObject.SetActive(false);
        }
    }
}
