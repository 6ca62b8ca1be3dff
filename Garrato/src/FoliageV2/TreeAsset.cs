using System.Collections.Generic;
using UnityEngine;

namespace Garrato.FoliageV2
{
    /// <summary>
    /// A tree type for the foliage renderer: its prefab, scale and rotation ranges, leaf colour
    /// variations and the GPU instancing settings its prototype is made with.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Foliage/Tree Asset")]
    public class TreeAsset : ScriptableObject, IFoliageAsset
    {
        [SerializeField] private GameObject prefabObject;
        [SerializeField] private bool randomRotationY = true;
        [SerializeField] private bool randomRotationX;
        [SerializeField] private bool randomRotationZ;
        [SerializeField] private float minScale = 0.8f;
        [SerializeField] private float maxScale = 1.2f;

        public GameObject PrefabObject => prefabObject;
        public bool RandomRotationY => randomRotationY;
        public bool RandomRotationX => randomRotationX;
        public bool RandomRotationZ => randomRotationZ;
        public float MinScale => minScale;
        public float MaxScale => maxScale;

        /// <summary>
        /// Low-detail mesh placed as an occluder for each tree; none when null.
        /// </summary>
        public Mesh occlusionMesh;

        [Header("Leaf Color")]
        public bool enableLeafColor;
        /// <summary>
        /// One gradient per colour variation; each tree picks a point on its variation's gradient.
        /// </summary>
        public List<Gradient> leafColorVariations = new List<Gradient>();

        [Header("Instancing")]
        public float maxDistance = 500f;
        public bool isShadowCasting = true;
        public bool enableShadowLODMap;
        public float[] shadowLODMap = new float[] { 0, 4, 0, 0, 1, 5, 0, 0, 2, 6, 0, 0, 3, 7, 0, 0 };
        public Material shadowCasterMaterial;

        /// <summary>
        /// Meshes of the prefab's renderers, gathered once the prototype has been made.
        /// </summary>
        public List<Mesh> Meshes { get; private set; } = new List<Mesh>();

        /// <summary>
        /// Leaf colour at point t (0..1) of the variation's gradient; white when leaf colours are
        /// off or the variation does not exist.
        /// </summary>
        public Color GetLeafColor(int variation, float t)
        {
            if (!enableLeafColor || leafColorVariations == null || variation < 0 || variation >= leafColorVariations.Count
                || leafColorVariations[variation] == null)
            {
                return Color.white;
            }
            return leafColorVariations[variation].Evaluate(t);
        }

        /// <summary>
        /// Makes a prototype that references this asset's data (nothing is cloned). A debug game
        /// object replaces the prefab; debug materials are put on the prototype's prefab renderers
        /// by the renderer, so they are only recorded here.
        /// </summary>
        public GPUInstancerFoliagePrototype CreateGPUInstancerPrototype(Material debugMaterial, Material debugImpostorMaterial, GameObject debugGameObject)
        {
            var prototype = new GPUInstancerFoliagePrototype();
            prototype.foliageAsset = this;
            prototype.prefabObject = debugGameObject != null ? debugGameObject : prefabObject;
            prototype.maxDistance = maxDistance;
            prototype.isShadowCasting = isShadowCasting;
            if (enableShadowLODMap && shadowLODMap != null)
            {
                prototype.shadowLODMap = shadowLODMap;
            }
            return prototype;
        }

        public void OnPrototypeCreationCompletion()
        {
            Meshes = new List<Mesh>();
            if (prefabObject == null) return;
            foreach (MeshFilter filter in prefabObject.GetComponentsInChildren<MeshFilter>(true))
            {
                if (filter.sharedMesh != null && !Meshes.Contains(filter.sharedMesh)) Meshes.Add(filter.sharedMesh);
            }
        }
    }
}
