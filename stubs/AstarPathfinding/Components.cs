// Stand-in for A* Pathfinding Project's scene components: GraphModifier, navmesh cuts/adds, node links, RVO and debug drawing.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>Enabled modifiers receive the scan, update and cache-load events AstarPath raises.</summary>
    public abstract class GraphModifier : MonoBehaviour
    {
        public enum EventType
        {
            PostScan = 1 << 0,
            PreScan = 1 << 1,
            LatePostScan = 1 << 2,
            PreUpdate = 1 << 3,
            PostUpdate = 1 << 4,
            PostCacheLoad = 1 << 5
        }

        private static readonly List<GraphModifier> enabledModifiers = new List<GraphModifier>();

        protected virtual void OnEnable()
        {
            if (!enabledModifiers.Contains(this)) enabledModifiers.Add(this);
        }

        protected virtual void OnDisable()
        {
            enabledModifiers.Remove(this);
        }

        protected virtual void Awake() { }

        public static void TriggerEvent(EventType type)
        {
            foreach (GraphModifier m in enabledModifiers.ToArray())
            {
                if (m == null) continue;
                switch (type)
                {
                    case EventType.PostScan: m.OnPostScan(); break;
                    case EventType.PreScan: m.OnPreScan(); break;
                    case EventType.LatePostScan: m.OnLatePostScan(); break;
                    case EventType.PreUpdate: m.OnGraphsPreUpdate(); break;
                    case EventType.PostUpdate: m.OnGraphsPostUpdate(); break;
                    case EventType.PostCacheLoad: m.OnPostCacheLoad(); break;
                }
            }
        }

        public virtual void OnPostScan() { }
        public virtual void OnPreScan() { }
        public virtual void OnLatePostScan() { }
        public virtual void OnPostCacheLoad() { }
        public virtual void OnGraphsPreUpdate() { }
        public virtual void OnGraphsPostUpdate() { }
    }

    /// <summary>Cuts a hole in the navmesh where it stands while enabled (the shape is only stored).</summary>
    public class NavmeshCut : MonoBehaviour
    {
        public enum MeshType { Rectangle, Circle, CustomMesh, Box, Sphere, Capsule }

        public MeshType type = MeshType.Box;
        public Vector2 rectangleSize = new Vector2(1, 1);
        public Vector3 center;
        public float height = 1f;
        public float circleRadius = 1f;
        public bool isDual;
        public bool cutsAddedGeom = true;
        public bool useRotationAndScale;
        public float updateDistance = 0.4f;

        public bool Contains(Vector3 worldPoint)
        {
            Vector3 local = transform.InverseTransformPoint(worldPoint) - center;
            if (type == MeshType.Circle || type == MeshType.Sphere || type == MeshType.Capsule)
                return new Vector2(local.x, local.z).magnitude <= circleRadius && Mathf.Abs(local.y) <= height * 0.5f;
            return Mathf.Abs(local.x) <= rectangleSize.x * 0.5f && Mathf.Abs(local.z) <= rectangleSize.y * 0.5f && Mathf.Abs(local.y) <= height * 0.5f;
        }
    }

    /// <summary>Adds a piece of navmesh where it stands (the shape is only stored).</summary>
    public class NavmeshAdd : MonoBehaviour
    {
        public enum MeshType { Rectangle, CustomMesh }

        public MeshType type;
        public Vector2 rectangleSize = new Vector2(1, 1);
        public Vector3 center;
        public bool useRotationAndScale;
        public float updateDistance = 0.4f;
    }

    /// <summary>A link between two points of the navmesh, from this transform to end.</summary>
    public class NodeLink2 : GraphModifier
    {
        /// <summary>
        /// No connection is added to any graph here. In the A* Pathfinding Project, NodeLink2 links
        /// the nodes nearest its two ends after each scan.
        /// </summary>
        public Transform end;
        public float costFactor = 1f;
        public bool oneWay;

        public Transform StartTransform => transform;
        public Transform EndTransform => end;
    }

    /// <summary>Places the saved off-mesh links again when the navigation data is loaded.</summary>
    public class NodeLinkPlacer : MonoBehaviour
    {
        public bool isLoaded { get; private set; }
        public readonly List<NodeLink2> links = new List<NodeLink2>();

        public void LoadState()
        {
            links.Clear();
            links.AddRange(GetComponentsInChildren<NodeLink2>());
            isLoaded = true;
        }
    }
}

namespace Pathfinding.RVO
{
    /// <summary>Local avoidance agent settings (stored; no avoidance is simulated).</summary>
    public class RVOController : MonoBehaviour
    {
        public float radius = 0.5f;
        public float height = 2f;
        public float agentTimeHorizon = 2f;
        public float obstacleTimeHorizon = 2f;
        public int maxNeighbours = 10;
        public float priority = 0.5f;
        public bool locked;
        public bool debug;
    }
}

namespace Pathfinding.Util
{
    /// <summary>A* debug-drawing helpers (draw nothing here).</summary>
    public class Draw
    {
        public static readonly Draw Debug = new Draw();
        public static readonly Draw Gizmos = new Draw();

        public void Line(Vector3 a, Vector3 b, Color color) { }
        public void CircleXZ(Vector3 center, float radius, Color color, float startAngle = 0f, float endAngle = 2 * Mathf.PI) { }
        public void Bezier(Vector3 a, Vector3 b, Color color) { }
        public void Polyline(List<Vector3> points, Color color, bool cycle = false) { }
        public void WireRectangle(Vector3 center, Vector2 size, Color color) { }
    }
}
