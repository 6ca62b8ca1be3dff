// Stand-in for Unity's terrain: Terrain, TerrainData (heights, alphamaps, details, trees stored; sampling computed), layers and prototypes.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Stores heights, alphamaps, detail layers and tree instances in plain arrays inside
    /// TerrainData, and resizing properties reallocate them. Heights are kept as 0..1 fractions of
    /// size.y and sampled bilinearly. Terrain instances register in a static list and read heights
    /// through their data. TerrainCollider sizes a box from that data.
    /// </summary>
    public enum DetailRenderMode { GrassBillboard, VertexLit, Grass }
    public enum TerrainRenderFlags { Heightmap = 1, Trees = 2, Details = 4, All = 7 }

    public sealed class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
        public Texture2D normalMapTexture { get; set; }
        public Texture2D maskMapTexture { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);
        public Vector2 tileOffset { get; set; }
        public Color specular { get; set; }
        public float metallic { get; set; }
        public float smoothness { get; set; }
        public float normalScale { get; set; } = 1f;
        public Vector4 diffuseRemapMin { get; set; }
        public Vector4 diffuseRemapMax { get; set; } = new Vector4(1f, 1f, 1f, 1f);
        public Vector4 maskMapRemapMin { get; set; }
        public Vector4 maskMapRemapMax { get; set; } = new Vector4(1f, 1f, 1f, 1f);
    }

    public sealed class DetailPrototype
    {
        public GameObject prototype { get; set; }
        public Texture2D prototypeTexture { get; set; }
        public float minWidth { get; set; } = 1f;
        public float maxWidth { get; set; } = 2f;
        public float minHeight { get; set; } = 1f;
        public float maxHeight { get; set; } = 2f;
        public int noiseSeed { get; set; }
        public float noiseSpread { get; set; } = 0.1f;
        public float bendFactor { get; set; }
        public float holeEdgePadding { get; set; }
        public Color healthyColor { get; set; } = new Color(0.263f, 0.976f, 0.165f, 1f);
        public Color dryColor { get; set; } = new Color(0.804f, 0.737f, 0.102f, 1f);
        public DetailRenderMode renderMode { get; set; } = DetailRenderMode.Grass;
        public bool usePrototypeMesh { get; set; }
        public bool useInstancing { get; set; }
        public bool Validate() => usePrototypeMesh ? prototype != null : prototypeTexture != null;
    }

    public sealed class TreePrototype
    {
        public GameObject prefab { get; set; }
        public float bendFactor { get; set; }
        public int navMeshLod { get; set; }
    }

    public struct TreeInstance
    {
        public Vector3 position;
        public float widthScale;
        public float heightScale;
        public float rotation;
        public Color32 color;
        public Color32 lightmapColor;
        public int prototypeIndex;
    }

    public sealed class TerrainData : Object, ICloneTarget
    {
        private int m_HeightRes = 33;
        [NonSerialized] private float[,] m_Heights = new float[33, 33];
        private Vector3 m_Size = new Vector3(1000f, 600f, 1000f);
        private int m_AlphaRes = 512;
        [NonSerialized] private float[,,] m_Alphamaps = new float[512, 512, 0];
        private TerrainLayer[] m_Layers = new TerrainLayer[0];
        private int m_DetailRes = 1024, m_DetailPerPatch = 32;
        private DetailPrototype[] m_DetailPrototypes = new DetailPrototype[0];
        [NonSerialized] private readonly List<int[,]> m_DetailLayers = new List<int[,]>();
        private TreeInstance[] m_Trees = new TreeInstance[0];
        private TreePrototype[] m_TreePrototypes = new TreePrototype[0];

        // Multi-dimensional arrays are copied here (the generic field copier handles only flat arrays).
        void ICloneTarget.OnCloned(Object original)
        {
            var o = (TerrainData)original;
            m_Heights = (float[,])o.m_Heights.Clone();
            m_Alphamaps = (float[,,])o.m_Alphamaps.Clone();
            m_DetailLayers.Clear();
            foreach (var l in o.m_DetailLayers) m_DetailLayers.Add((int[,])l.Clone());
        }

        public int baseMapResolution { get; set; } = 1024;
        public float wavingGrassSpeed { get; set; } = 0.5f;
        public float wavingGrassStrength { get; set; } = 0.5f;
        public float wavingGrassAmount { get; set; } = 0.5f;
        public Color wavingGrassTint { get; set; } = new Color(0.7f, 0.6f, 0.5f, 1f);
        public bool enableHolesTextureCompression { get; set; } = true;

        /// <summary>Resolution is forced to 2^n+1 in 33..4097, as Unity does; heights are reset.</summary>
        public int heightmapResolution
        {
            get => m_HeightRes;
            set
            {
                int r = 32;
                while (r < 4096 && r + 1 < value) r *= 2;
                m_HeightRes = r + 1;
                m_Heights = new float[m_HeightRes, m_HeightRes];
            }
        }

        public Vector3 size { get => m_Size; set => m_Size = value; }
        public Vector3 heightmapScale => new Vector3(m_Size.x / (m_HeightRes - 1), m_Size.y, m_Size.z / (m_HeightRes - 1));
        public Bounds bounds
        {
            get
            {
                float min = float.MaxValue, max = float.MinValue;
                foreach (var h in m_Heights) { if (h < min) min = h; if (h > max) max = h; }
                return new Bounds(new Vector3(m_Size.x / 2f, (min + max) / 2f * m_Size.y, m_Size.z / 2f), new Vector3(m_Size.x, (max - min) * m_Size.y, m_Size.z));
            }
        }

        // ---- heights ([y, x] indexing, values 0..1 of size.y) ----

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || xBase + width > m_HeightRes || yBase + height > m_HeightRes) throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            var r = new float[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = m_Heights[yBase + y, xBase + x];
            return r;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            int h = heights.GetLength(0), w = heights.GetLength(1);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int ty = yBase + y, tx = xBase + x;
                    if (tx < 0 || ty < 0 || tx >= m_HeightRes || ty >= m_HeightRes) continue;
                    m_Heights[ty, tx] = Math.Clamp(heights[y, x], 0f, 1f);
                }
        }

        /// <summary>
        /// This writes at once, just like SetHeights, and SyncHeightmap below does nothing, whereas
        /// in Unity this call defers the terrain's level-of-detail update until SyncHeightmap is
        /// called.
        /// </summary>
        public void SetHeightsDelayLOD(int xBase, int yBase, float[,] heights) => SetHeights(xBase, yBase, heights);
        public void SyncHeightmap() { }

        /// <summary>Height in world units at a heightmap sample.</summary>
        public float GetHeight(int x, int y)
        {
            x = Math.Clamp(x, 0, m_HeightRes - 1); y = Math.Clamp(y, 0, m_HeightRes - 1);
            return m_Heights[y, x] * m_Size.y;
        }

        /// <summary>Bilinear height in world units at normalized coordinates (0..1).</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Math.Clamp(x, 0f, 1f) * (m_HeightRes - 1), fy = Math.Clamp(y, 0f, 1f) * (m_HeightRes - 1);
            int x0 = Math.Min((int)fx, m_HeightRes - 2), y0 = Math.Min((int)fy, m_HeightRes - 2);
            float tx = fx - x0, ty = fy - y0;
            float a = m_Heights[y0, x0], b = m_Heights[y0, x0 + 1], c = m_Heights[y0 + 1, x0], d = m_Heights[y0 + 1, x0 + 1];
            float h = (a + (b - a) * tx) + ((c + (d - c) * tx) - (a + (b - a) * tx)) * ty;
            return h * m_Size.y;
        }

        public float[,] GetInterpolatedHeights(float xBase, float yBase, int xCount, int yCount, float xInterval, float yInterval)
        {
            var r = new float[yCount, xCount];
            for (int y = 0; y < yCount; y++) for (int x = 0; x < xCount; x++) r[y, x] = GetInterpolatedHeight(xBase + x * xInterval, yBase + y * yInterval);
            return r;
        }

        /// <summary>Surface normal at normalized coordinates, from height differences.</summary>
        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            float ex = 1f / (m_HeightRes - 1), ey = ex;
            float dx = (GetInterpolatedHeight(x + ex, y) - GetInterpolatedHeight(x - ex, y)) / (2f * ex * m_Size.x);
            float dz = (GetInterpolatedHeight(x, y + ey) - GetInterpolatedHeight(x, y - ey)) / (2f * ey * m_Size.z);
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        /// <summary>Slope in degrees at normalized coordinates.</summary>
        public float GetSteepness(float x, float y)
        {
            var n = GetInterpolatedNormal(x, y);
            return (float)(Math.Acos(Math.Clamp(n.y, -1f, 1f)) * 180.0 / Math.PI);
        }

        // ---- alphamaps ----

        public TerrainLayer[] terrainLayers
        {
            get => (TerrainLayer[])m_Layers.Clone();
            set
            {
                m_Layers = value == null ? new TerrainLayer[0] : (TerrainLayer[])value.Clone();
                ResizeAlphamaps();
            }
        }

        public int alphamapLayers => m_Layers.Length;
        public int alphamapResolution { get => m_AlphaRes; set { m_AlphaRes = Math.Clamp(value, 16, 4096); ResizeAlphamaps(); } }
        public int alphamapWidth => m_AlphaRes;
        public int alphamapHeight => m_AlphaRes;
        public int alphamapTextureCount => (m_Layers.Length + 3) / 4;

        private void ResizeAlphamaps()
        {
            var old = m_Alphamaps;
            var n = new float[m_AlphaRes, m_AlphaRes, m_Layers.Length];
            for (int y = 0; y < m_AlphaRes; y++)
                for (int x = 0; x < m_AlphaRes; x++)
                    for (int l = 0; l < m_Layers.Length; l++)
                        n[y, x, l] = y < old.GetLength(0) && x < old.GetLength(1) && l < old.GetLength(2) ? old[y, x, l] : (l == 0 ? 1f : 0f);
            m_Alphamaps = n;
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = m_Layers.Length;
            var r = new float[height, width, layers];
            for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) for (int l = 0; l < layers; l++) r[j, i, l] = m_Alphamaps[y + j, x + i, l];
            return r;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int h = map.GetLength(0), w = map.GetLength(1), layers = Math.Min(map.GetLength(2), m_Layers.Length);
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) for (int l = 0; l < layers; l++)
                if (y + j < m_AlphaRes && x + i < m_AlphaRes) m_Alphamaps[y + j, x + i, l] = map[j, i, l];
        }

        /// <summary>
        /// Each call returns a new blank texture unrelated to the stored alphamaps, whereas Unity
        /// returns the splat texture that holds the weights of up to four layers.
        /// </summary>
        public Texture2D GetAlphamapTexture(int index) => new Texture2D(m_AlphaRes, m_AlphaRes);

        // ---- details ----

        public int detailResolution => m_DetailRes;
        public int detailResolutionPerPatch => m_DetailPerPatch;
        public int detailWidth => m_DetailRes;
        public int detailHeight => m_DetailRes;
        public int detailPatchCount => m_DetailPerPatch > 0 ? m_DetailRes / m_DetailPerPatch : 0;

        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            m_DetailRes = Math.Clamp(detailResolution, 0, 4048);
            m_DetailPerPatch = Math.Clamp(resolutionPerPatch, 8, 128);
            for (int i = 0; i < m_DetailLayers.Count; i++) m_DetailLayers[i] = new int[m_DetailRes, m_DetailRes];
        }

        public DetailPrototype[] detailPrototypes
        {
            get => (DetailPrototype[])m_DetailPrototypes.Clone();
            set
            {
                m_DetailPrototypes = value == null ? new DetailPrototype[0] : (DetailPrototype[])value.Clone();
                while (m_DetailLayers.Count > m_DetailPrototypes.Length) m_DetailLayers.RemoveAt(m_DetailLayers.Count - 1);
                while (m_DetailLayers.Count < m_DetailPrototypes.Length) m_DetailLayers.Add(new int[m_DetailRes, m_DetailRes]);
            }
        }

        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            var src = m_DetailLayers[layer];
            var r = new int[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = src[yBase + y, xBase + x];
            return r;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            var dst = m_DetailLayers[layer];
            int h = details.GetLength(0), w = details.GetLength(1);
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
                if (yBase + y < m_DetailRes && xBase + x < m_DetailRes) dst[yBase + y, xBase + x] = details[y, x];
        }

        public int[] GetSupportedLayers(int xBase, int yBase, int totalWidth, int totalHeight)
        {
            var r = new List<int>();
            for (int l = 0; l < m_DetailLayers.Count; l++)
            {
                bool any = false;
                for (int y = yBase; y < yBase + totalHeight && !any; y++) for (int x = xBase; x < xBase + totalWidth && !any; x++) any = m_DetailLayers[l][y, x] > 0;
                if (any) r.Add(l);
            }
            return r.ToArray();
        }

        public void RefreshPrototypes() { }

        // ---- trees ----

        public TreePrototype[] treePrototypes
        {
            get => (TreePrototype[])m_TreePrototypes.Clone();
            set => m_TreePrototypes = value == null ? new TreePrototype[0] : (TreePrototype[])value.Clone();
        }

        public TreeInstance[] treeInstances
        {
            get => (TreeInstance[])m_Trees.Clone();
            set => m_Trees = value == null ? new TreeInstance[0] : (TreeInstance[])value.Clone();
        }

        public int treeInstanceCount => m_Trees.Length;
        public TreeInstance GetTreeInstance(int index) => m_Trees[index];
        public void SetTreeInstance(int index, TreeInstance instance) => m_Trees[index] = instance;
        /// <summary>
        /// snapToHeightmap is ignored, so positions are kept as given; in Unity, true moves each
        /// tree's height onto the terrain surface.
        /// </summary>
        public void SetTreeInstances(TreeInstance[] instances, bool snapToHeightmap) => treeInstances = instances;
    }

    public sealed class Terrain : Behaviour
    {
        private static readonly List<Terrain> s_Terrains = new List<Terrain>();

        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
        public bool drawHeightmap { get; set; } = true;
        public bool drawTreesAndFoliage { get; set; } = true;
        public bool drawInstanced { get; set; }
        public bool allowAutoConnect { get; set; }
        public int groupingID { get; set; }
        public float basemapDistance { get; set; } = 1000f;
        public float heightmapPixelError { get; set; } = 5f;
        public int heightmapMaximumLOD { get; set; }
        public float detailObjectDistance { get; set; } = 80f;
        public float detailObjectDensity { get; set; } = 1f;
        public float treeDistance { get; set; } = 5000f;
        public float treeBillboardDistance { get; set; } = 50f;
        public float treeCrossFadeLength { get; set; } = 5f;
        public int treeMaximumFullLODCount { get; set; } = 50;
        public float treeLODBiasMultiplier { get; set; } = 1f;
        public bool collectDetailPatches { get; set; } = true;
        public bool bakeLightProbesForTrees { get; set; } = true;
        public bool preserveTreePrototypeLayers { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.TwoSided;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public uint renderingLayerMask { get; set; } = 1;
        public int lightmapIndex { get; set; } = -1;
        public TerrainRenderFlags editorRenderFlags { get; set; } = TerrainRenderFlags.All;
        public Terrain leftNeighbor { get; private set; }
        public Terrain rightNeighbor { get; private set; }
        public Terrain topNeighbor { get; private set; }
        public Terrain bottomNeighbor { get; private set; }

        public Terrain() { lock (s_Terrains) s_Terrains.Add(this); }

        private static List<Terrain> Active()
        {
            lock (s_Terrains)
            {
                s_Terrains.RemoveAll(t => t == null);
                return s_Terrains.FindAll(t => t.enabled && t.gameObject != null && t.gameObject.activeInHierarchy);
            }
        }

        public static Terrain activeTerrain { get { var a = Active(); return a.Count > 0 ? a[0] : null; } }
        public static Terrain[] activeTerrains => Active().ToArray();
        /// <summary>
        /// This does nothing, and neighbours never link automatically here but change only through
        /// SetNeighbors, unlike Unity, which connects terrains that have allowAutoConnect set.
        /// </summary>
        public static void SetConnectivityDirty() { }

        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom)
        {
            leftNeighbor = left; topNeighbor = top; rightNeighbor = right; bottomNeighbor = bottom;
        }

        public Vector3 GetPosition() => transform != null ? transform.position : default;

        /// <summary>Height (relative to the terrain's own position) under a world position.</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            var local = worldPosition - GetPosition();
            var s = terrainData.size;
            return terrainData.GetInterpolatedHeight(s.x != 0f ? local.x / s.x : 0f, s.z != 0f ? local.z / s.z : 0f);
        }

        /// <summary>
        /// Flush and ApplyDelayedHeightmapModification do nothing here, since nothing is rendered
        /// or deferred.
        /// </summary>
        public void Flush() { }
        public void ApplyDelayedHeightmapModification() { }
        public void AddTreeInstance(TreeInstance instance)
        {
            if (terrainData == null) return;
            var t = terrainData.treeInstances;
            Array.Resize(ref t, t.Length + 1);
            t[t.Length - 1] = instance;
            terrainData.treeInstances = t;
        }

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            var go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = assignTerrain;
            return go;
        }
    }

    /// <summary>Treated as the box of its terrain data (from the transform position, size of the data).</summary>
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }
        /// <summary>
        /// Heights play no part in collision, so a flat and a hilly terrain give the same box,
        /// while Unity collides against the heightmap surface.
        /// </summary>
        internal override PhysicsShape GetShape()
        {
            if (terrainData == null) return base.GetShape();
            Vector3 size = terrainData.size;
            return PhysicsShape.Box(transform.position + size * 0.5f, size * 0.5f, Quaternion.identity);
        }
    }
}
