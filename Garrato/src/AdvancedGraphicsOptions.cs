/*
 * Stores tuning data for graphics quality as a ScriptableObject asset: cull distances per object
 * category, URP shadow cascade splits, per-quality NGSS shadow settings, foliage shadow
 * extensions, pixelize presets and distance caps. Lookups keyed by enum scan their list in order
 * and return the first match, or a fixed fallback when none matches.
 * GarratoSettings.UpdateURPQualitySettings reads the cascade splits and the two max shadow
 * distances each time it applies graphics settings.
 */
using Garrato;
using GPUInstancer;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Garrato
{
    public class AdvancedGraphicsOptions : ScriptableObject
    {
        /// <summary>
        /// Key for GetLODCullDistance; each LODCullingDistances entry is tagged with one of these
        /// values.
        /// </summary>
        public enum CullDistanceTypes
        {
            smallDetail,
            largeDetail,
            interior,
            custom
        }

        /// <summary>
        /// Searched in list order by GetLODCullDistance, so if two entries share a type, only the
        /// first is ever returned.
        /// </summary>
        [Header("Render Distance")]

        // Render Distance
        [SerializeField] List<LODCullDistance> LODCullingDistances;

        /// <summary>
        /// Copied into the URP asset's private cascade split fields by UpdateURPQualitySettings on
        /// every update, whatever the shadow quality, including None.
        /// </summary>
        [Header("Shadow Cascades")]
        // Rendering
        public Vector3 shadowCascade4Split;
        public float shadowCascade2Split;

        /// <summary>
        /// Each entry in these lists is tagged with the GraphicSettings.ShadowQuality it belongs
        /// to.
        /// </summary>
        [Header("NGSS Shadows")]

        // Directional
        [SerializeField] List<NGSSDirectionalSettings> directionalSettings;
        // Local
        [SerializeField] List<NGSSLocalSettings> localSettings;

        /// <summary>
        /// Searched by GetFoliageShadowDistance; entries are matched on shadowQuality.
        /// </summary>
        [Header("Foliage Shadows")]
        // Foliage
        [SerializeField] List<FoliageShadowDistance> foliageShadowSettings;

        [Header("Pixelize")]
        // Pixelize
        public PixelizeEffect pixelizeLight;
        public PixelizeEffect pixelizeMedium;
        public PixelizeEffect pixelizeExtreme;

        [Header("Foliage")]
        // Rendering
        public float fancyFoliageDistance = 1.0f;
        public float normalFoliageDistance = 0.6f;

        [Header("Distant Terrain")]
        // Distant Terrain Distances
        public float fancyDistantTerrainDist = 3.5f;
        public float normalDistantTerrainDist = 2.5f;

        // Object Render Distance
        public float smallObjectRenderDistance = 100f;
        public float mediumObjectRenderDistance = 100f;

        /// <summary>
        /// Caps applied by UpdateURPQualitySettings with Mathf.Clamp for Normal and Simple shadow
        /// quality only. For example, shadowDistance 150 at Normal becomes 45 and at Simple becomes
        /// 25, while Ultra and Fancy pass 150 through unchanged.
        /// </summary>
        [Header("NGSS Shadows - Max Shadow Distance")]

        public float normalMaxShadowDistance = 45f;

        public float simpleMaxShadowDistance = 25f;

        /// <summary>
        /// Pairs a category with its cull data so the serialized list can work as a small lookup
        /// table.
        /// </summary>
        [System.Serializable]
        class LODCullDistance
        {
            public CullDistanceTypes type;
            public CullDistance info;
        }

        /// <summary>
        /// Linear scan of foliageShadowSettings that returns the extension of the first entry whose
        /// quality matches. Later duplicates are ignored.
        /// </summary>
        public float GetFoliageShadowDistance(GraphicSettings.ShadowQuality shadowQuality)
        {
            foreach (FoliageShadowDistance item in foliageShadowSettings)
            {
                if (item.shadowQuality == shadowQuality)
                {
                    return item.shadowDistanceExtension;
                }
            }

            // No entry for this quality yields 0, so adding none for a level (for example None)
            // means no extension.
            return 0;
        }

        /// <summary>
        /// Linear scan of LODCullingDistances that returns the info of the first entry with a
        /// matching type.
        /// </summary>
        public CullDistance GetLODCullDistance(CullDistanceTypes type)
        {
            foreach(LODCullDistance cull in LODCullingDistances) 
            { 
                if (cull.type == type)
                {
                    return cull.info;
                }
            }

            // The fallback sets only cullDistance to 0.5. Every other field keeps its default:
            // false flags, zero distances and speed, and empty layer masks, so light fading and
            // shadow culling stay off.
            return new CullDistance() { cullDistance = 0.5f };
        }

        [System.Serializable]
        class FoliageShadowDistance
        {
            public GraphicSettings.ShadowQuality shadowQuality;
            public float shadowDistanceExtension;
        }

        [System.Serializable]
        public class PixelizeEffect
        {
            public float closePixelSize;
            public float farPixelSize;
            public float distance;
            public float distanceBlend;
        }

        [System.Serializable]
        class NGSSDirectionalSettings
        {
            public GraphicSettings.ShadowQuality shadowQuality;

            [Header("PCSS")]
            public bool pcssEnabled;

            [Header("Noise")]
            public int noiseDither;
            public Texture2D noiseTexture;

            [Header("Cascades")]
            public bool cascadesBlending;
            public float cascadesSoftness;


            /// <summary>
            /// The default -1 is not one of the example sizes in the tooltip, so each asset entry
            /// needs a real value set.
            /// </summary>
            [Tooltip("Shadows resolution. Examples: \nSuperLow = 512, Low = 1024, Med = 2048, High = 4096, Ultra = 8192, Mega = 16384.")]
            public int resolution = -1;

            [Header("Sampling")]
            public int samplingTest = 7;
            public int samplingFilter = 20;

            [Header("Shadow Softness")]
            public float shadowsSoftness = 1.75f;
            public float pcssSoftnessNear = 0.3f;
            public float pcssSoftnessFar = 0.5f;

            [Header("Denoiser")]
            public int denoiserIterations = 1;
            public float denoiserBlur = 0.2f;
            public float denoiserEdge = 0.3f;

            public float cascadesBlendingValue = 1f;
        }

        [System.Serializable]
        class NGSSLocalSettings
        {
            public GraphicSettings.ShadowQuality shadowQuality;

            [Header("PCSS")]
            public bool pcssEnabled;

            [Header("Noise")]
            public int noiseDither;
            public Texture2D noiseTexture;

            [Tooltip("Shadows resolution. Examples: \nSuperLow = 512, Low = 1024, Med = 2048, High = 4096, Ultra = 8192, Mega = 16384.")]
            public int resolution = -1;

            [Header("Sampling")]
            public int samplingTest = 7;
            public int samplingFilter = 20;

            [Header("Shadow Softness")]
            public float shadowsSoftness = 1.75f;
            public float pcssSoftnessNear = 0.3f;
            public float pcssSoftnessFar = 0.5f;
        }

        /// <summary>
        /// Because this is a struct, GetLODCullDistance hands out a copy. Changing the returned
        /// value does not change the entry stored in the asset.
        /// </summary>
        [System.Serializable]
        public struct CullDistance
        {
            public float cullDistance;
            public bool fadeLights;
            public float fadeLightsDistance;
            public float lightFadeSpeed;
            public bool shadowCull;
            public float shadowCullDistance;
            public bool customLightLayer;
            public LayerMask customLightLayerMask;
            public LayerMask customShadowLightLayerMask;
        }
    }
}
