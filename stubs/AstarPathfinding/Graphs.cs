// Stand-in for A* Pathfinding Project's graph data: AstarData, NavGraph/RecastGraph, nodes, queries and settings enums.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Pathfinding
{
    public enum PathLog { None, Normal, Heavy, InGame, OnlyErrors }

    public enum ThreadCount
    {
        AutomaticLowLoad = -1,
        AutomaticHighLoad = -2,
        None = 0,
        One = 1,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight
    }

    public struct Progress
    {
        public readonly float progress;
        public readonly string description;

        public Progress(float progress, string description)
        {
            this.progress = progress;
            this.description = description;
        }

        public override string ToString() => progress.ToString("0.0") + " " + description;
    }

    [Serializable]
    public class AstarColor
    {
        public Color _SolidColor = new Color(30 / 255f, 102 / 255f, 201 / 255f, 0.9f);
        public Color _UnwalkableNode = new Color(1, 0, 0, 0.5f);
        public Color _BoundsHandles = new Color(0.29f, 0.454f, 0.741f, 0.9f);
        public Color _ConnectionLowLerp = new Color(0, 1, 0, 0.5f);
        public Color _ConnectionHighLerp = new Color(1, 0, 0, 0.5f);
        public Color _MeshEdgeColor = new Color(0, 0, 0, 0.5f);
        public Color[] _AreaColors = new Color[1];
    }

    /// <summary>Holds the graphs of an AstarPath. Serialized graphs are their settings as JSON, each with its graph type.</summary>
    [Serializable]
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];
        public Type[] graphTypes;
        public byte[] data;

        public RecastGraph recastGraph
        {
            get
            {
                foreach (NavGraph g in graphs) if (g is RecastGraph r) return r;
                return null;
            }
        }

        public void FindGraphTypes()
        {
            graphTypes = new[] { typeof(RecastGraph) };
        }

        public NavGraph AddGraph(Type type)
        {
            if (type == null || !typeof(NavGraph).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("No NavGraph of type '" + type + "' could be found");
                return null;
            }
            var graph = (NavGraph)Activator.CreateInstance(type);
            graph.graphIndex = (uint)graphs.Length;
            var list = new List<NavGraph>(graphs) { graph };
            graphs = list.ToArray();
            return graph;
        }

        public bool RemoveGraph(NavGraph graph)
        {
            var list = new List<NavGraph>(graphs);
            bool removed = list.Remove(graph);
            graphs = list.ToArray();
            for (int i = 0; i < graphs.Length; i++) graphs[i].graphIndex = (uint)i;
            return removed;
        }

        private static readonly JsonSerializerSettings GraphSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        public byte[] SerializeGraphs()
        {
            // The bytes are plain UTF-8 JSON of the graph settings, with no node data. The A*
            // Pathfinding Project stores serialized graphs as a zip archive, so data saved by
            // either cannot be read by the other.
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(graphs, GraphSettings));
        }

        /// <summary>Replaces the graphs with the serialized ones.</summary>
        public void DeserializeGraphs(byte[] bytes)
        {
            data = bytes;
            graphs = JsonConvert.DeserializeObject<NavGraph[]>(Encoding.UTF8.GetString(bytes), GraphSettings) ?? new NavGraph[0];
            for (int i = 0; i < graphs.Length; i++) graphs[i].graphIndex = (uint)i;
        }

        public T FindGraphOfType<T>() where T : NavGraph
        {
            foreach (NavGraph g in graphs) if (g is T t) return t;
            return null;
        }
    }

    public abstract class NavGraph
    {
        public uint graphIndex;
        public string name;
        public bool drawGizmos = true;
        public bool infoScreenOpen;
        public bool isScanned { get; protected set; }

        /// <summary>Scanning builds no nodes here: the ground itself serves as the navmesh.</summary>
        internal virtual void ScanInternal()
        {
            isScanned = true;
        }
    }

    public abstract class NavmeshBase : NavGraph
    {
        public Vector3 forcedBoundsSize = new Vector3(100, 40, 100);
        public bool showMeshOutline = true;
        public bool showNodeConnections;
        public bool showMeshSurface = true;
    }

    public class RecastGraph : NavmeshBase
    {
        public float characterRadius = 1.5f;
        public float contourMaxError = 2f;
        public float cellSize = 0.5f;
        public float walkableHeight = 2f;
        public float walkableClimb = 0.5f;
        public float maxSlope = 30f;
        public float maxEdgeLength = 20f;
        public float minRegionSize = 3f;
        public int editorTileSize = 128;
        public int tileSizeX = 128;
        public int tileSizeZ = 128;
        public bool useTiles = true;
        public bool rasterizeTerrain = true;
        public bool rasterizeTrees = true;
        public bool rasterizeMeshes = true;
        public bool rasterizeColliders;
        public float colliderRasterizeDetail = 10f;
        public int terrainSampleSize = 3;
        public LayerMask mask = -1;
        public List<string> tagMask = new List<string>();
        public Vector3 forcedBoundsCenter;

        /// <summary>Fits the graph bounds around every collider and renderer in the loaded scenes.</summary>
        public void SnapForceBoundsToScene()
        {
            // Every collider and renderer counts here, whatever mask, tagMask and the rasterize
            // flags say. The A* Pathfinding Project fits the bounds only around objects its scan
            // settings would include.
            bool any = false;
            Bounds bounds = default;
            foreach (Collider c in UnityEngine.Object.FindObjectsOfType<Collider>())
            {
                if (!any) { bounds = c.bounds; any = true; }
                else bounds.Encapsulate(c.bounds);
            }
            foreach (Renderer r in UnityEngine.Object.FindObjectsOfType<Renderer>())
            {
                if (!any) { bounds = r.bounds; any = true; }
                else bounds.Encapsulate(r.bounds);
            }
            if (!any) return;
            forcedBoundsCenter = bounds.center;
            forcedBoundsSize = bounds.size;
        }
    }

    public abstract class GraphNode
    {
        public bool Walkable = true;
        public uint Tag;
        public abstract Vector3 Position { get; }
        public static explicit operator Vector3(GraphNode node) => node.Position;
    }

    /// <summary>A node standing for one point of the walkable ground.</summary>
    public class PointNode : GraphNode
    {
        private readonly Vector3 position;
        public PointNode(Vector3 position) { this.position = position; }
        public override Vector3 Position => position;
    }

    public struct NNInfo
    {
        public readonly GraphNode node;
        public readonly Vector3 position;

        public NNInfo(GraphNode node, Vector3 position)
        {
            this.node = node;
            this.position = position;
        }

        public static explicit operator Vector3(NNInfo info) => info.position;
        public static explicit operator GraphNode(NNInfo info) => info.node;
    }

    public class NNConstraint
    {
        public bool constrainWalkability = true;
        public bool walkable = true;
        public bool constrainTags = true;
        public int tags = -1;
        public bool constrainDistance = true;
        public bool distanceXZ;

        public static NNConstraint Default => new NNConstraint();
        public static NNConstraint None => new NNConstraint { constrainWalkability = false, constrainTags = false, constrainDistance = false };

        public virtual bool Suitable(GraphNode node)
        {
            if (constrainWalkability && node.Walkable != walkable) return false;
            if (constrainTags && ((tags >> (int)node.Tag) & 1) == 0) return false;
            return true;
        }
    }

    public class GraphUpdateObject
    {
        public Bounds bounds;
        public bool updatePhysics = true;
        public bool modifyWalkability;
        public bool setWalkability;
        public bool modifyTag;
        public int setTag;
        public int addPenalty;
        public bool resetPenaltyOnPhysics = true;
        public bool updateErosion = true;
        public NNConstraint nnConstraint = NNConstraint.None;

        public GraphUpdateObject() { }
        public GraphUpdateObject(Bounds b) { bounds = b; }
    }
}
