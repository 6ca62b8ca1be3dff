/*
 * Keeps one cell's Terrain in step with its map settings and its four neighbouring cells. At play
 * start it sets instancing from the map settings, subscribes to settings changes, and links the
 * terrain with its neighbours in both directions so their edges match. UpdateChunk applies the map
 * settings to the sound component, terrain size, material, water and light probes, and finishes
 * through UpdateTerrainInfo for layers, resolutions and wind. TerrainDetail turns serialized
 * detail settings into a Unity DetailPrototype.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato
{
    /// <summary>
    /// Runs in edit mode as well. There, Start only turns instancing off and returns.
    /// </summary>
    [ExecuteInEditMode]
    public class TerrainChunk : MonoBehaviour
    {
        public CellDataComponent reference;
        public Terrain terrain;
        public TerrainData terrainData;
        public TerrainCollider terrainCollider;

        public GameObject water;

        private GameObject northDistantNeighbor;
        private GameObject southDistantNeighbor;
        private GameObject eastDistantNeighbor;
        private GameObject westDistantNeighbor;

        public void Start() {
            if(!Application.isPlaying) {
                terrain.drawInstanced = false;
                return;
            }

            // In play mode, instancing follows the map setting.
            terrain.drawInstanced = reference.cellData.map.mapSettings.instanceTerrains;

            GarratoSettings.AddToSettingsChange(OnSettingsChange);

            // Links this terrain to its loaded neighbours, then has each neighbour relink, because
            // a neighbour loaded earlier could not see this chunk yet.
            UpdateTerrainNeighbors();
            UpdateNeighborsNeighbors();
        }

        public void UpdateTerrainNeighbors() {
            Terrain topTerrain = GetNeighborTerrain(reference.cellData.neighborTop);
            Terrain bottomTerrain = GetNeighborTerrain(reference.cellData.neighborBottom);
            Terrain leftTerrain = GetNeighborTerrain(reference.cellData.neighborLeft);
            Terrain rightTerrain = GetNeighborTerrain(reference.cellData.neighborRight);
            
            // Unity takes the neighbours in the order left, top, right, bottom. A null slot leaves
            // that side unlinked.
            terrain.SetNeighbors(leftTerrain, topTerrain, rightTerrain, bottomTerrain);
        }

        private void UpdateNeighborsNeighbors()
        {
            UpdateSpecificNeighborNeighbors(reference.cellData.neighborTop);
            UpdateSpecificNeighborNeighbors(reference.cellData.neighborBottom);
            UpdateSpecificNeighborNeighbors(reference.cellData.neighborLeft);
            UpdateSpecificNeighborNeighbors(reference.cellData.neighborRight);
        }

        private void UpdateSpecificNeighborNeighbors(CellData neighbor)
        {
            if (neighbor == null)
            {
                return;
            }

            // Only neighbours that have runtime data and a terrain chunk are relinked. Any others
            // are skipped.
            if (neighbor.runtimeData != null)
            {
                neighbor.runtimeData.terrainChunk?.UpdateTerrainNeighbors();
            }
        }

        /// <summary>
        /// Returns the neighbour's Terrain, or null when the neighbour is missing, has no runtime
        /// data or has no chunk.
        /// </summary>
        private Terrain GetNeighborTerrain(CellData neighbor)
        {
            if (neighbor == null)
            {
                return null;
            }

            if (neighbor.runtimeData != null)
            {
                return neighbor.runtimeData.terrainChunk?.terrain;
            }

            return null;
        }

        /// <summary>
        /// Copies the map's terrain info onto this terrain: layers, detail prototypes, resolutions,
        /// LOD values, wind and size. Returns without changing anything when the cell data or the
        /// info is missing.
        /// </summary>
        public void UpdateTerrainInfo() {
            if(reference.cellData == null) {
                return;
            }
            if(reference.cellData.map.mapSettings.terrainInfo == null) {
                return;
            }
            MapTerrainInfo i = reference.cellData.map.mapSettings.terrainInfo;
            terrain.terrainData.terrainLayers = i.GetLayers();
            terrain.terrainData.detailPrototypes = i.GetDetails();
            // Resolutions are written only when they differ, because assigning them resizes the
            // terrain's stored maps.
            if(terrain.terrainData.alphamapResolution != i.alphaMapResolution) {
                terrain.terrainData.alphamapResolution = i.alphaMapResolution;
            }
            if(terrain.terrainData.heightmapResolution != i.heightmapResolution) {
                terrain.terrainData.heightmapResolution = i.heightmapResolution;
            }
            terrain.terrainData.baseMapResolution = i.baseTextureResolution;
            terrain.basemapDistance = i.basemapDistance;
            terrain.heightmapPixelError = i.pixelError;

            terrain.terrainData.wavingGrassSpeed = i.windSpeed;
            terrain.terrainData.wavingGrassStrength = i.windStrength;
            terrain.terrainData.wavingGrassAmount = i.windSize;
            terrain.terrainData.wavingGrassTint = i.grassTint;

            float size = reference.cellData.map.mapSettings.cellSize;
            float ySize = reference.cellData.map.mapSettings.terrainHeight;
            // Width and length both come from the cell size, and height comes from the map's
            // terrain height.
            terrain.terrainData.size = new Vector3(size, ySize, size);

            // In the editor, details are drawn at full density out to 500 units.
            if(!Application.isPlaying) {
                terrain.detailObjectDensity = 1;
                terrain.detailObjectDistance = 500;
            }
            // SetDetailResolution runs only when either value changes, because it resizes the
            // detail layers.
            if(i.detailResolution != terrain.terrainData.detailResolution ||
               i.detailResolutionPerPatch != terrain.terrainData.detailResolutionPerPatch) {
                terrain.terrainData.SetDetailResolution(i.detailResolution, i.detailResolutionPerPatch);
            }
        }

        /// <summary>
        /// Applies the current graphics settings to shadows, heightmap maximum LOD and grass draw
        /// distance. The multiplier value is used directly as the distance.
        /// </summary>
        public void OnSettingsChange()
        {
            // A destroyed Unity object compares equal to null, so a settings callback that arrives
            // after destruction returns here.
            if (!this)
                return;

            terrain.shadowCastingMode = GarratoSettings.currentGraphicsSettings.terrainCastShadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
            terrain.heightmapMaximumLOD = GarratoSettings.currentGraphicsSettings.heightmapMaximumLOD;
            terrain.detailObjectDistance = GarratoSettings.currentGraphicsSettings.terrainGrassDistanceMultiplier;
        }

        /// <summary>
        /// Links neighbours like UpdateTerrainNeighbors does, but finds each one by the scene
        /// object named "cell_" plus its id. A failed step leaves that slot null, so the list
        /// always holds four entries in left, top, right, bottom order.
        /// </summary>
        public void UpdateNeighbors() {

            List<CellData> neighbors = new List<CellData>();
            neighbors.Add(reference.cellData.neighborLeft);
            neighbors.Add(reference.cellData.neighborTop);
            neighbors.Add(reference.cellData.neighborRight);
            neighbors.Add(reference.cellData.neighborBottom);

            List<Terrain> terrains = new List<Terrain>();

            foreach (CellData n in neighbors)
            {
                if (n == null)
                {
                    terrains.Add(null);
                    continue;
                }
                GameObject go = GameObject.Find("cell_" + n.id);
                if (go == null)
                {
                    terrains.Add(null);
                    continue;
                }
                CellDataComponent c = go.GetComponent<CellDataComponent>();
                if (c.terrainChunk == null)
                {
                    terrains.Add(null);
                    continue;
                }
                terrains.Add(c.terrainChunk.terrain);
            }

            terrain.SetNeighbors(terrains[0], terrains[1], terrains[2], terrains[3]);
        }
        
        public void GenerateChunk() {
        }

        private void CreateWater() {
        }

        /// <summary>
        /// Multiplies every sample of the square heightmap by the factor. For example, 0.5 halves
        /// all heights.
        /// </summary>
        public void MultiplyHeight(float multiply) {
            int xResolution = terrainData.heightmapResolution;
            int zResolution = terrainData.heightmapResolution;
            float[,] heightmap = terrainData.GetHeights(0, 0, xResolution, zResolution);
            for (int zRes = 0; zRes < zResolution; zRes++)
            {
                for (int xRes = 0; xRes < xResolution; xRes++)
                {
                    heightmap[xRes, zRes] *= multiply;
                }
            }
            terrainData.SetHeights(0, 0, heightmap);
        }

        /// <summary>
        /// Flattens the heightmap to one level. Heights are stored as a fraction of the terrain
        /// height, so the floor is divided by it. For example, a floor of 20 with a height of 200
        /// gives 0.1 everywhere.
        /// </summary>
        private void UpdateHeight() {
            int xResolution = terrainData.heightmapResolution;
            int zResolution = terrainData.heightmapResolution;
            // Get a 2D array corresponding to the terrain height 
            float[,] heights = terrainData.GetHeights(0, 0, xResolution, zResolution);
            for (int zRes = 0; zRes < zResolution; zRes++)
            {
                for (int xRes = 0; xRes < xResolution; xRes++)
                {
                    heights[xRes, zRes] = reference.cellData.map.mapSettings.extendedFloor / reference.cellData.map.mapSettings.terrainHeight;
                }
            }

            terrainData.SetHeights(0, 0, heights);
        }

        /// <summary>
        /// Applies map and cell settings to this chunk. forceHeight resizes the heightmap and
        /// flattens it, and forcePaint resizes the control texture.
        /// </summary>
        public void UpdateChunk(bool forceHeight = false, bool forcePaint = false)
        {
            MapSettings settings = reference.cellData.map.mapSettings;
            Audio.MaterialSoundList soundList = settings.terrainSounds;
            // The sound component is removed when the map has no sound list, and it is added or
            // updated when the map has one.
            if (soundList == null && terrain.GetComponent<Audio.MaterialSoundTerrain>() != null)
            {
                DestroyImmediate(terrain.GetComponent<Audio.MaterialSoundTerrain>());
            }
            if (soundList != null)
            {
                if (terrain.GetComponent<Audio.MaterialSoundTerrain>() == null)
                {
                    terrain.gameObject.AddComponent<Audio.MaterialSoundTerrain>();
                }
                terrain.GetComponent<Audio.MaterialSoundTerrain>().soundList = soundList;
            }

            // Terrain data settings
            float xSize = settings.cellSize;
            float zSize = settings.cellSize;
            terrainData.size = new Vector3(xSize, settings.terrainHeight, zSize);

            if (forceHeight)
            {
                // One is added because Unity heightmaps have a power of two plus one samples per
                // side. For example, 512 becomes 513.
                terrainData.heightmapResolution = settings.heightmapResolution + 1;
                UpdateHeight();
            }

            if (forcePaint)
            {
                terrainData.alphamapResolution = settings.controlTextureResolution;
            }

            if (settings.terrainMaterialOverride != null)
            {
                terrain.materialTemplate = settings.terrainMaterialOverride;
            }
            else
            {
                terrain.materialTemplate = null;
            }
            terrain.allowAutoConnect = true;

            // Water is removed when the map has no water prefab. Application.isEditor is also true
            // in editor play mode, so inside the editor the removal is always immediate.
            if (settings.waterPrefab == null && water != null)
            {
                if (Application.isEditor)
                {
                    DestroyImmediate(water);
                }
                else {
                    Destroy(water);
                }
            }

            if (settings.waterPrefab != null && water == null && !reference.cellData.cellSettings.disableWater)
            {
                CreateWater();
            }

            // Water is positioned only when it exists, a prefab is set and the cell allows water.
            if (settings.waterPrefab != null && water != null && !reference.cellData.cellSettings.disableWater)
            {
                water.transform.localPosition = settings.waterOffset;
            }

            // Any existing light probe group is replaced by a fresh instance of the map's group,
            // parented to the chunk at its local origin.
            if (settings.lightProbeGroup != null) {
                if(reference.lightProbeGroup != null) {
                    DestroyImmediate(reference.lightProbeGroup);
                }
                GameObject go = Instantiate(settings.lightProbeGroup);
                go.transform.parent = gameObject.transform;
                go.transform.localPosition = Vector3.zero;
                reference.lightProbeGroup = go;
            }

            gameObject.layer = GarratoGame.noInteriorLightLayer;

            UpdateTerrainInfo();
        }
    }

    /// <summary>
    /// Serialized form of one terrain detail entry. GetPrototype builds a new DetailPrototype from
    /// it on each call.
    /// </summary>
    [Serializable]
    public class TerrainDetail
    {
        public string name;
        public bool usePrototypeMesh;
        public GameObject prototype;
        public Texture2D prototypeTexture;

        public float minWidth;
        public float maxWidth;
        public float minHeight;
        public float maxHeight;
        public float noiseSpread;
        public float bendFactor;
        public Color healthyColor;
        public Color dryColor;
        public DetailRenderMode renderMode;

        /// <summary>
        /// When a prototype mesh is used, the render mode is forced to VertexLit whatever
        /// renderMode holds.
        /// </summary>
        public DetailPrototype GetPrototype() {
            return new DetailPrototype()
            {
                prototype = prototype,
                prototypeTexture = prototypeTexture,
                minWidth = minWidth,
                maxWidth = maxWidth,
                minHeight = minHeight,
                maxHeight = maxHeight,
                noiseSpread = noiseSpread,
                bendFactor = bendFactor,
                healthyColor = healthyColor,
                dryColor = dryColor,
                renderMode = usePrototypeMesh ? DetailRenderMode.VertexLit : renderMode,
                usePrototypeMesh = usePrototypeMesh
            };
        }
    }
}
