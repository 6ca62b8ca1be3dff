/*
 * Describes a map's terrain: terrain resolutions and grass wind values as public fields, plus
 * private prototype groups, layers and details. The methods hand those private values to terrains.
 */
using System.Collections.Generic;
using UnityEngine;
using Pinwheel.Griffin;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Single/MapTerrainInfo")]
    public class MapTerrainInfo : ScriptableObject
    {
        [Header("Basic")]
        [SerializeField] public float basemapDistance = 100;
        [SerializeField] public int baseTextureResolution = 128;
        [SerializeField][Tooltip("Resolution for Terrain Holes")] public int alphaMapResolution = 128;
        [SerializeField][Tooltip("Resolution of Heightmap")] public int heightmapResolution = 257;
        [SerializeField] public float pixelError = 1;

        [Header("Detail")]
        [SerializeField] public int detailResolutionPerPatch = 8;
        [SerializeField] public int detailResolution = 96;

        [Header("Polaris")]
        [SerializeField] GSplatPrototypeGroup splatPrototypeGroup;
        [SerializeField] GTreePrototypeGroup treePrototypeGroup;
        [SerializeField] GGrassPrototypeGroup grassPrototypeGroup;
        [SerializeField] Material terrainMaterialTemplate;

        [SerializeField] List<TerrainLayer> layers;
        [SerializeField] List<TerrainDetail> details;

        [Header("Grass")]
        [SerializeField] public float windSpeed = 0.5f;
        [SerializeField] public float windSize = 0.5f;
        [SerializeField] public float windBending = 0.156f;
        [SerializeField] public float windStrength = 0.5f;
        /// <summary>
        /// Copied into each chunk's foliage data when that chunk's terrain is created.
        /// </summary>
        [SerializeField] public int patchGridSize = 16;
        [SerializeField] public Color grassTint;

        public Material TerrainMaterialTemplate { get => terrainMaterialTemplate; }

        /// <summary>
        /// Replaces the tree, grass and splat groups on the terrain's data with this asset's
        /// groups. Other terrain data is left as it is.
        /// </summary>
        public void ApplySettingsToTerrain(GStylizedTerrain terrain)
        {
            terrain.TerrainData.Foliage.Trees = treePrototypeGroup;
            terrain.TerrainData.Foliage.Grasses = grassPrototypeGroup;
            terrain.TerrainData.Shading.Splats = splatPrototypeGroup;
        }

        public TerrainLayer[] GetLayers()
        {
            // Returns a copy, so callers can change the array without touching the list. The list
            // must be assigned, or this throws.
            return layers.ToArray();
        }

        public DetailPrototype[] GetDetails()
        {
            // Builds one prototype per detail in list order from that detail's GetPrototype, so
            // index i matches details[i].
            DetailPrototype[] detailPrototypes = new DetailPrototype[details.Count];
            for (int i = 0; i < details.Count; i++)
            {
                detailPrototypes[i] = details[i].GetPrototype();
            }
            return detailPrototypes;
        }
    }
}
