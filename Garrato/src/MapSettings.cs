/*
 * Holds per-map settings read by the map, terrain and streaming code. In the code shown, a terrain
 * chunk reads terrainSounds and terrainInfo.patchGridSize when it builds its terrain.
 * enableStaticPrefabCellsRuntime decides whether a loaded prefab cell is statically batched.
 * poolDistantTerrains decides whether unloaded distant cell meshes are deactivated or destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Single/MapSettings")]
    public class MapSettings : ScriptableObject
    {
        public GameObject waterPrefab;

        [Header("Prefab Generation")]
        public bool enablePrefabGeneration = false;

        [Header("Terrain")]

        public bool enableTerrain = false;
        /// <summary>
        /// Assigned to the sound component that each terrain chunk adds to its terrain in play
        /// mode.
        /// </summary>
        public Garrato.Audio.MaterialSoundList terrainSounds;
        /// <summary>
        /// Its patchGridSize is written into each chunk's foliage data by reflection when the
        /// terrain is created.
        /// </summary>
        public MapTerrainInfo terrainInfo;
        public Material terrainMaterialOverride;

        [Header("Distant Terrain")]
        public bool staticBatchDistantTerrain = false;
        public GameObject distantEdgeTilePrefab;
        public GameObject oceanTerrainPrefab;
        public Texture2D oceanTerrainTexture;

        [Header("Overlay")]
        public Vector2 overlayGridOffset;
        public Vector2Int overlayGridSize;

        [Header("AI Tweaks")]
        public float aiHearingMultiplier = 1f;
        public float aiHearingHiddenMultiplier = 0.5f;

        [Header("Preview Generation")]
        public int editorPreviewCellSize = 50;
        public int previewSize = 500;
        public int heightmapResolution = 512;
        public int baseMapResolution = 1024;
        public int controlTextureResolution = 512;
        public float terrainHeight = 600;
        public bool instanceTerrains = true;
        public float overlayCellSize = 75f;
        public Vector2 worldMapDivision = new Vector2(2.975f, 3.185f);
        public Vector2 worldMapOffsetEditor = new Vector2(2.975f, 3.185f);
        public bool allowPackPrefabs = true;
        public bool showMap = true;
        public Region defaultRegion;
        public bool allowEmptyCells = false;

        public bool enableFoliage = false;
        public int cellSize;
        public Color minimapColor;

        public Texture2D gameMapTexture;
        
        public Sprite defaultCellMapIcon;

        [Header("Fog Of War")]
        public int fowSubCellCount = 15;
        public float fowSubCellRadius = 4.1f;
        public float defaultMapZoom = 5f;
        public float maxMapZoom = 10f;
        public float minMapZoom = 1f;
        public float maxMapDistance = 20f;

        public float extendedFloor = 20;
        public Vector3 waterOffset = new Vector3(0, 30, 0);

        [Header("In-game Map")]
        public MapData mapOverride;
        public Texture2D defaultPreview;

        [Header("Misc")]
        public bool displayEnteredCells = false;
        public MapData showConnectedLocations;
        public bool enableNamedCellLabels = true;
        public bool disableLowLightDistance = false;
        public string doorLocationName;
        public GameObject lightProbeGroup;

        [Header("Labels")]
        public List<MapLabel> labels;
        public float initialTime = -1f;

        [Header("Experimental")]
        public bool enablePrefabLightmapPacking;
        public bool enablePrefabSpitting;
        public bool enableStaticPrefabCellsPacked;
        /// <summary>
        /// Checked when a prefab cell finishes loading. When set, the whole instantiated cell is
        /// combined with StaticBatchingUtility.
        /// </summary>
        public bool enableStaticPrefabCellsRuntime;
        public bool combineDistantTerrain;
        /// <summary>
        /// When set, unloading a distant cell deactivates its mesh object instead of destroying it.
        /// The cell's entry is removed from the world manager either way.
        /// </summary>
        public bool poolDistantTerrains;

        [Header("Initial Setup")]
        public RaltadexAudioClip initialMusic;
        public Garrato.Sky.Weather initialWeather;

    }

}
