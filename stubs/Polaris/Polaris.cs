// Stand-in for Polaris terrain (Pinwheel.Griffin): GStylizedTerrain, GTerrainData and its geometry/foliage/shading parts, prototype groups, render switches. Data objects hold what is set; no meshes are generated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pinwheel.Griffin
{
    public static class GVersionInfo
    {
        public static float Number => 2021.1f;
        public static string Code => "2021.1.0";
    }

    /// <summary>Global grass rendering switches.</summary>
    public static class GRendering
    {
        public static bool GrassEnabled { get; set; } = true;
        public static float GrassDistanceMultiplier { get; set; } = 1f;
        public static bool GrassShadowsDisabled { get; set; }
    }

    public static class GUtilities
    {
        /// <summary>The XZ rectangle that encloses the points.</summary>
        public static Rect GetRectContainsPoints(params Vector3[] points)
        {
            if (points == null || points.Length == 0) return new Rect();
            float minX = float.MaxValue, minZ = float.MaxValue, maxX = float.MinValue, maxZ = float.MinValue;
            foreach (Vector3 p in points)
            {
                minX = Mathf.Min(minX, p.x);
                minZ = Mathf.Min(minZ, p.z);
                maxX = Mathf.Max(maxX, p.x);
                maxZ = Mathf.Max(maxZ, p.z);
            }
            return Rect.MinMaxRect(minX, minZ, maxX, maxZ);
        }

        public static void DestroyObject(UnityEngine.Object o)
        {
            if (o == null) return;
            if (Application.isPlaying) UnityEngine.Object.Destroy(o);
            else UnityEngine.Object.DestroyImmediate(o);
        }
    }

    [Serializable]
    public class GTreePrototype
    {
        public GameObject Prefab;
        public bool KeepPrefabLayer;
        public int Layer;
    }

    [Serializable]
    public class GGrassPrototype
    {
        public Texture2D Texture;
        public GameObject Prefab;
        public Vector3 Size = Vector3.one;
        public Color Color = Color.white;
        public int Layer;
    }

    [Serializable]
    public class GSplatPrototype
    {
        public Texture2D Texture;
        public Texture2D NormalMap;
        public Vector2 TileSize = Vector2.one;
        public Vector2 TileOffset;
    }

    public class GTreePrototypeGroup : ScriptableObject
    {
        [SerializeField] private List<GTreePrototype> prototypes = new List<GTreePrototype>();
        public List<GTreePrototype> Prototypes { get => prototypes; set => prototypes = value ?? new List<GTreePrototype>(); }
    }

    public class GGrassPrototypeGroup : ScriptableObject
    {
        [SerializeField] private List<GGrassPrototype> prototypes = new List<GGrassPrototype>();
        public List<GGrassPrototype> Prototypes { get => prototypes; set => prototypes = value ?? new List<GGrassPrototype>(); }
    }

    public class GSplatPrototypeGroup : ScriptableObject
    {
        [SerializeField] private List<GSplatPrototype> prototypes = new List<GSplatPrototype>();
        public List<GSplatPrototype> Prototypes { get => prototypes; set => prototypes = value ?? new List<GSplatPrototype>(); }
    }

    [Serializable]
    public struct GTreeInstance
    {
        public int PrototypeIndex;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
    }

    [Serializable]
    public struct GGrassInstance
    {
        public int PrototypeIndex;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
    }

    /// <summary>Terrain size and height map settings. Dirty regions mark areas waiting for regeneration.</summary>
    [Serializable]
    public class GGeometry
    {
        public enum GStorageMode { InScene, Asset }

        public GStorageMode StorageMode = GStorageMode.InScene;
        public bool AllowTimeSlicedGeneration;
        public float Width = 1000f;
        public float Height = 600f;
        public float Length = 1000f;
        public int HeightMapResolution = 513;
        public int MeshResolution = 100;
        public int ChunkGridSize = 5;
        public int LODCount = 1;

        private readonly List<Rect> dirtyRegions = new List<Rect>();

        public IReadOnlyList<Rect> DirtyRegions => dirtyRegions;
        public void SetRegionDirty(Rect uvRect) { dirtyRegions.Add(uvRect); }
        public void ClearDirtyRegions() { dirtyRegions.Clear(); }
    }

    [Serializable]
    public class GFoliage
    {
        [SerializeField] private int patchGridSize = 16;
        [SerializeField] private GTreePrototypeGroup trees;
        [SerializeField] private GGrassPrototypeGroup grasses;

        public List<GTreeInstance> TreeInstances = new List<GTreeInstance>();
        /// <summary>
        /// Grass is kept here as one flat list, and PatchGridSize only reports a number. Polaris
        /// stores grass instances in patches laid out on a grid of that size.
        /// </summary>
        public List<GGrassInstance> GrassInstances = new List<GGrassInstance>();

        public int PatchGridSize => patchGridSize;
        public GTreePrototypeGroup Trees { get => trees; set => trees = value; }
        public GGrassPrototypeGroup Grasses { get => grasses; set => grasses = value; }
        public int GrassInstanceCount => GrassInstances.Count;
        public int TreeInstanceCount => TreeInstances.Count;
    }

    [Serializable]
    public class GShading
    {
        [SerializeField] private GSplatPrototypeGroup splats;
        public Material CustomMaterial;

        public GSplatPrototypeGroup Splats { get => splats; set => splats = value; }
    }

    /// <summary>Generated (baked) terrain meshes, by chunk name.</summary>
    public class GTerrainGeneratedData : ScriptableObject
    {
        [SerializeField] private List<string> keys = new List<string>();
        [SerializeField] private List<Mesh> meshes = new List<Mesh>();

        public void SetMesh(string key, Mesh mesh)
        {
            int i = keys.IndexOf(key);
            if (i >= 0) meshes[i] = mesh;
            else { keys.Add(key); meshes.Add(mesh); }
        }

        public Mesh GetMesh(string key)
        {
            int i = keys.IndexOf(key);
            return i >= 0 ? meshes[i] : null;
        }

        public void DeleteMesh(string key)
        {
            int i = keys.IndexOf(key);
            if (i < 0) return;
            keys.RemoveAt(i);
            meshes.RemoveAt(i);
        }

        public IReadOnlyList<string> Keys => keys;
    }

    public class GTerrainData : ScriptableObject
    {
        [Flags]
        public enum DirtyFlags { None = 0, Geometry = 1, Rendering = 2, Shading = 4, Foliage = 8, All = ~0 }

        [SerializeField] private GGeometry geometry = new GGeometry();
        [SerializeField] private GFoliage foliage = new GFoliage();
        [SerializeField] private GShading shading = new GShading();
        [SerializeField] private GTerrainGeneratedData geometryData;

        /// <summary>Raised by SetDirty for the terrains using this data.</summary>
        public event Action<DirtyFlags> Dirty;

        public GGeometry Geometry => geometry;
        public GFoliage Foliage => foliage;
        public GShading Shading => shading;
        public GTerrainGeneratedData GeometryData { get => geometryData; set => geometryData = value; }

        public void SetDirty(DirtyFlags flags) { Dirty?.Invoke(flags); }
    }

    /// <summary>A chunk (a piece of the terrain mesh) under a GStylizedTerrain.</summary>
    public class GTerrainChunk : MonoBehaviour
    {
        public GStylizedTerrain Terrain { get; internal set; }
        public Vector2 Index;
    }

    public class GTerrainChunkLOD : MonoBehaviour
    {
    }

    public class GStylizedTerrain : MonoBehaviour
    {
        public static readonly List<GStylizedTerrain> ActiveTerrains = new List<GStylizedTerrain>();

        [SerializeField] private GTerrainData terrainData;
        public bool disableGeneration;
        public float geometryVersion;
        public int GroupId;
        public GStylizedTerrain TopNeighbor, BottomNeighbor, LeftNeighbor, RightNeighbor;
        private readonly List<GTerrainChunk> chunks = new List<GTerrainChunk>();

        public GTerrainData TerrainData
        {
            get => terrainData;
            set
            {
                if (terrainData != null) terrainData.Dirty -= OnTerrainDataDirty;
                terrainData = value;
                if (terrainData != null && isActiveAndEnabled) terrainData.Dirty += OnTerrainDataDirty;
            }
        }

        public IReadOnlyList<GTerrainChunk> Chunks => chunks;
        public Bounds Bounds
        {
            get
            {
                if (terrainData == null) return new Bounds(transform.position, Vector3.zero);
                GGeometry g = terrainData.Geometry;
                var size = new Vector3(g.Width, g.Height, g.Length);
                return new Bounds(transform.position + size * 0.5f, size);
            }
        }

        private void OnEnable()
        {
            if (!ActiveTerrains.Contains(this)) ActiveTerrains.Add(this);
            if (terrainData != null) { terrainData.Dirty -= OnTerrainDataDirty; terrainData.Dirty += OnTerrainDataDirty; }
        }

        private void OnDisable()
        {
            ActiveTerrains.Remove(this);
            if (terrainData != null) terrainData.Dirty -= OnTerrainDataDirty;
        }

        private void OnTerrainDataDirty(GTerrainData.DirtyFlags flags)
        {
            // In this stub a geometry change only re-collects the chunk components and reassigns
            // the custom material, and the dirty regions are cleared only when a custom material
            // is set. Polaris instead rebuilds the chunk meshes of the dirty regions from the
            // height map.
            if ((flags & GTerrainData.DirtyFlags.Geometry) != 0 && !disableGeneration) RefreshChunksAndMaterial();
        }

        /// <summary>Collects the chunk components under the terrain and applies the shading material to their renderers.</summary>
        public void RefreshChunksAndMaterial()
        {
            chunks.Clear();
            foreach (GTerrainChunk c in GetComponentsInChildren<GTerrainChunk>(true))
            {
                c.Terrain = this;
                chunks.Add(c);
            }
            Material mat = terrainData != null ? terrainData.Shading.CustomMaterial : null;
            if (mat == null) return;
            foreach (GTerrainChunk c in chunks)
            {
                MeshRenderer r = c.GetComponent<MeshRenderer>();
                if (r != null) r.sharedMaterial = mat;
            }
            terrainData?.Geometry.ClearDirtyRegions();
        }
    }
}

namespace Pinwheel.Griffin.Rendering
{
    /// <summary>Counters of the last grass render pass.</summary>
    public static class GGrassRenderer
    {
        public static int InstanceCount { get; set; }
        public static int PassCount { get; set; }
    }
}
