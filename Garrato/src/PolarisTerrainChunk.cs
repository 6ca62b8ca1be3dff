/*
 * Gives a cell's terrain object its stylized terrain component, built on first use under a hidden,
 * unsaved child from the cell's terrain data. In builds, or in editor play with cached terrain
 * enabled, the child uses pregenerated geometry from the map's generated assets plus an instance
 * of the map's terrain cells prefab. Otherwise geometry is kept in the scene and generated without
 * time slicing. In play mode, Start then adds terrain sounds and moves child renderers to
 * GarratoGame.noInteriorLightLayer.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Pinwheel.Griffin;
using Garrato.Reflection;

namespace Garrato
{
    [ExecuteAlways]
    public class PolarisTerrainChunk : MonoBehaviour
    {
        /// <summary>
        /// When false, new terrains in the cached path skip built-in generation, and every new
        /// terrain refreshes its chunks and material at creation. When true, both steps are left
        /// out.
        /// </summary>
        public static bool editorTerrainPreGenerateBatching = false;

        public CellDataComponent reference;
        public GTerrainData terrainData;

        public GameObject water;
        private Coroutine matchCoroutine;
        private GStylizedTerrain terrain;

        private MapData MapData => reference.cellData.map;

        public GStylizedTerrain Terrain
        {
            get
            {
                // The created component sits on a child, so GetComponent on this object does not
                // find it; only the cached field stops a second child from being made. Returns
                // null when terrainData or reference is missing.
                if (terrain == null)
                {
                    terrain = GetComponent<GStylizedTerrain>();
                    if (terrain == null)
                    {
                        terrain = CreatePolarisComponent();
                    }
                }
                return terrain;

            }
        }

        private GStylizedTerrain CreatePolarisComponent()
        {
            if (terrainData == null || reference == null)
                return null;

            GameObject tempObj = new GameObject
            {
                name = "Generated Terrain Object",
                transform = { parent = transform, localPosition = Vector3.zero },
                hideFlags = HideFlags.DontSave
            };
            // Kept inactive so the component's enable callbacks run only after its data is
            // assigned below.
            tempObj.SetActive(false);

            GStylizedTerrain tempTerrain = tempObj.AddComponent<GStylizedTerrain>();

            if (!Application.isEditor || (Application.isPlaying && GarratoGame.instance.enableTerrainCachedInEditor))
            {
                // Geometry comes precomputed for this cell. A missing entry is logged, but
                // creation continues.
                terrainData.Geometry.StorageMode = GarratoGame.instance.disableTerrainSaveToAsset ? GGeometry.GStorageMode.InScene : GGeometry.GStorageMode.Asset;
                terrainData.GeometryData = this.MapData.GeneratedMapAssets.GetCellTerrainData(this.reference.cellData);

                if(terrainData.GeometryData == null)
                {
                    Debug.LogError("Generated Terrain Data is not found, lag spike will occur");
                }

                terrainData.Geometry.AllowTimeSlicedGeneration = GarratoGame.instance.enableTerrainSlicing;

                if (!editorTerrainPreGenerateBatching)
                {
                    // Batch Geometry
                    tempTerrain.disableGeneration = true;
                }

                tempTerrain.geometryVersion = GVersionInfo.Number;

                GameObject geometryObject = Instantiate(MapData.terrainCellsPrefab, tempTerrain.transform);
                geometryObject.name = "~Geometry";

            } else
            {
                // In edit mode, or in editor play without cached terrain, any precomputed geometry
                // is dropped so the terrain is generated in the scene without time slicing.
                terrainData.GeometryData = null;

                terrainData.Geometry.StorageMode = GGeometry.GStorageMode.InScene;
                terrainData.Geometry.AllowTimeSlicedGeneration = false;
            }

            // Foliage patch fix
            ReflectionCache.SetFieldValue("patchGridSize", terrainData.Foliage, MapData.mapSettings.terrainInfo.patchGridSize);


            ReflectionCache.SetFieldValue("Dirty", terrainData, null);
            terrainData.Geometry.ClearDirtyRegions();
            tempTerrain.TerrainData = terrainData;

            tempObj.SetActive(true); // Production needs this to be before Generate()

            if (!editorTerrainPreGenerateBatching)
            {
                tempTerrain.RefreshChunksAndMaterial();
            }

            return tempTerrain;
        }

        private void Start()
        {
            if (terrainData == null || reference.cellData == null)
            {
                return;
            }

            if (Terrain == null)
                return;

            if (Application.isPlaying)
            {
                GarratoSettings.AddToSettingsChange(OnSettingsChange, true);

                // When disabling and enabling object, this should be revalidated
                OnSettingsChange();

                SetupMaterialSounds();
                ApplyLayer();
            }        
            
        }

        private void OnDestroy()
        {
            if (matchCoroutine != null)
            {
                StopCoroutine(matchCoroutine);
            }
        }

        private void SetupMaterialSounds()
        {
            Garrato.Audio.MaterialSoundList terrainSounds = this.reference.cellData.map.mapSettings.terrainSounds;

            var mat = Terrain.gameObject.AddComponent<Garrato.Audio.MaterialSoundTerrain>();
            // Added on every Start to the terrain's own object, which is the generated child.
            mat.GetComponent<Garrato.Audio.MaterialSoundTerrain>().soundList = terrainSounds;
        }

        private void ApplyLayer()
        {
            // Only renderers present at Start are moved; objects added later keep their layer.
            foreach (var mf in GetComponentsInChildren<MeshRenderer>())
            {
                mf.gameObject.layer = GarratoGame.noInteriorLightLayer;
            }
        }

        public void OnSettingsChange()
        {
            // Unity's null check is true once this component is destroyed, so a late settings
            // callback returns here.
            if (this == null)
                return;
        }
    }
}
