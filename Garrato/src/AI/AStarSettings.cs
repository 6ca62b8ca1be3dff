/*
 * Holds the pathfinding configuration as an asset and writes it into an AstarPath: logging, thread
 * count, area tag names and colours, and one recast graph per agent entry. ApplyToGraph clears the
 * existing graphs and adds them back in agent order, so graph i and nickname i both belong to
 * agents[i]. The file also defines StaticOffMeshLink, a hand-placed link from the object to a
 * stored end point. It also defines TagModifier, which stamps a tag onto the graph nodes inside
 * its bounds after each scan.
 */
using Garrato.Utility;
using Pathfinding;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/Single/AStarSettings")]
    public class AStarSettings : ScriptableObject
    {
        public static AStarSettings Instance
        {
            get
            {
                return null;
            }
        }

        public PathLog loggingMode;
        public ThreadCount threadCount;
        public List<AStarRecastAgentSettings> agents;

        [System.Serializable]
        public struct Tag
        {
            public string name;
            public int defaultAvoidanceValue;
            public Color color;
        }
        public List<Tag> areaTags = new List<Tag>();

        public string GetNickname(int index)
        {
            // "%index%" is replaced by the position, so the default "Agent %index%" at index 2
            // becomes "Agent 2". An index outside agents throws.
            return agents[index].agentNickname.Replace("%index%", index.ToString());
        }
        public string[] GetNicknames()
        {
            string[] names = new string[agents.Count];

            for (int i = 0; i < names.Length; i++)
            {
                names[i] = GetNickname(i);
            }

            return names;
        }

        public void ApplyToGraph(AStarPathManager pathManager)
        {
            // Names are written, position by position, into the array returned by GetTagNames.
            string[] tagNames = pathManager.graph.GetTagNames();

            List<Color> areaColors = new List<Color>();

            // Only indices below both tagNames.Length and areaTags.Count are touched, so the
            // colour array is as long as the smaller count. Extra areaTags entries are ignored.
            for (int i = 0; i < tagNames.Length; i++)
            {
                if (areaTags.Count > i)
                {
                    tagNames[i] = areaTags[i].name;
                    areaColors.Add(areaTags[i].color);
                }
            }

            pathManager.graph.colorSettings._AreaColors = areaColors.ToArray();
            pathManager.graph.logPathResults = loggingMode;
            pathManager.graph.threadCount = threadCount;

            // The logging, thread count and tag settings above are already applied even when these
            // checks return early.
            if (pathManager.graph.data == null)
            {
                UnityEngine.Debug.LogWarning("Could not find graph data");
                return;
            }
            if (pathManager.graph.data.graphs == null)
            {
                UnityEngine.Debug.LogWarning("Could not find graphs array");
                return;
            }

            foreach (NavGraph graph in pathManager.graph.data.graphs)
            {
                pathManager.graph.data.RemoveGraph(graph);
            }

            // FindGraphTypes runs before each AddGraph so that RecastGraph is a known graph type;
            // the cast relies on AddGraph returning that type.
            for (int i = 0; i < agents.Count; i++)
            {
                pathManager.graph.data.FindGraphTypes();
                RecastGraph graph = (RecastGraph)pathManager.graph.data.AddGraph(typeof(RecastGraph));
                agents[i].ApplyGraph(graph);
            }
        }
    }

    /// <summary>
    /// Settings for one recast graph. Some field names differ from the graph's: tileSize goes to
    /// editorTileSize, maxBorderEdgeLength to maxEdgeLength, maxEdgeError to contourMaxError,
    /// agentRadius to characterRadius and agentHeight to walkableHeight.
    /// </summary>
    [System.Serializable]
    public class AStarRecastAgentSettings
    {
        public string agentNickname = "Agent %index%";


        [Header("Graph")]
        public float cellSize = 0.5f;
        public int tileSize = 500;
        public float minRegionSize = 3;
        public float maxBorderEdgeLength = 20f;
        public float maxEdgeError = 2f;

        public bool rasterizeColliders = true;
        public float colliderDetail = 10f;
        public bool rasterizeMeshes = false;
        public ThreadCount threadCount;
        public LayerMask layerMask;
        public int terrainSampleSize = 3;
        public List<string> addTags;

        [Header("Agent")]
        public float agentRadius = 0.5f;
        public float agentHeight = 2f;
        public float walkableClimb = 0.5f;
        public float maxSlope = 30f;

        /// <summary>
        /// True when two cells are wider than the agent radius. For example, cellSize 0.5 with
        /// agentRadius 0.5 gives 1.0 &gt; 0.5, while cellSize 0.2 gives 0.4, which passes.
        /// </summary>
        private bool ShowCellSizeError()
        {
            return cellSize * 2 > agentRadius;
        }

        public RecastGraph ApplyGraph(RecastGraph graph)
        {
            graph.tagMask = addTags;
            graph.cellSize = cellSize;
            graph.editorTileSize = tileSize;
            graph.minRegionSize = minRegionSize;
            graph.maxEdgeLength = maxBorderEdgeLength;
            graph.contourMaxError = maxEdgeError;
            graph.mask = layerMask;
            graph.rasterizeMeshes = rasterizeMeshes;
            graph.rasterizeColliders = rasterizeColliders;
            graph.colliderRasterizeDetail = colliderDetail;
            graph.terrainSampleSize = terrainSampleSize;


            graph.characterRadius = agentRadius;
            graph.walkableHeight = agentHeight;
            graph.walkableClimb = walkableClimb;
            graph.maxSlope = maxSlope;


            // Bounds are snapped after the mask and rasterization settings have been copied.
            graph.SnapForceBoundsToScene();
            graph.showMeshSurface = true;

            // Returns the same graph instance it was given, after changing it.
            return graph;
        }
    }

    /// <summary>
    /// The end point is stored in local space, so it moves and rotates with the transform;
    /// WorldEndPoint converts in both directions.
    /// </summary>
    [ScriptHierarchyIcon]
    public class StaticOffMeshLink : MonoBehaviour
    {
        [SerializeField]
        private float costFactor = 1;

        [SerializeField]
        private bool oneWay = true;

        [SerializeField]
        private Vector3 endPoint = new Vector3(2, -2, 2);

        public Vector3 WorldEndPoint
        {
            get
            {
                return transform.TransformPoint(endPoint);
            }
            set
            {
                endPoint = transform.InverseTransformPoint(value);
            }
        }
        public bool OneWay
        {
            get
            {
                return oneWay;
            }
        }
        public float CostFactor
        {
            get
            {
                return costFactor;
            }
        }

        /// <summary>
        /// Drops both ends onto static geometry found by a downward ray that starts 0.2 above each
        /// point, reaches 10 units and ignores triggers. A point with nothing below it stays where
        /// it is.
        /// </summary>
        public void AlignToFloor()
        {
            RaycastHit hitInfo;
            if (Physics.Raycast(new Ray(transform.position + new Vector3(0, 0.2f, 0), Vector3.down), out hitInfo, 10, GarratoGame.GetStaticLayers(), QueryTriggerInteraction.Ignore))
            {
                // The end is cached in world space, because moving the transform would otherwise
                // carry the local end point along with it.
                Vector3 cache = WorldEndPoint;

                transform.position = hitInfo.point;

                WorldEndPoint = cache;
            }

            RaycastHit hitInfo2;
            // This uses the end point as restored above, so it was not shifted by moving the
            // start.
            if (Physics.Raycast(new Ray(WorldEndPoint + new Vector3(0, 0.2f, 0), Vector3.down), out hitInfo2, 10, GarratoGame.GetStaticLayers(), QueryTriggerInteraction.Ignore))
            {
                WorldEndPoint = hitInfo2.point;
            }
        }

        private static readonly Color GizmosColor = new Color(206 / 255f, 136 / 255f, 48 / 255f, 0.5f);
        private static readonly Color GizmosColorSelected = new Color(235 / 255f, 123 / 255f, 32 / 255f, 1.0f);

        public virtual void OnDrawGizmosSelected()
        {
            OnDrawGizmos(true);
        }
        public void OnDrawGizmos()
        {
            OnDrawGizmos(false);
        }
        public void OnDrawGizmos(bool selected)
        {
            Color color = selected ? GizmosColorSelected : GizmosColor;

            // A two-way link shows a double ring at its start; a one-way link shows a single small
            // ring.
            if (!oneWay)
            {
                Pathfinding.Util.Draw.Gizmos.CircleXZ(transform.position, 0.4f, color);
                Pathfinding.Util.Draw.Gizmos.CircleXZ(transform.position, 0.3f, color);
            }
            else
            {
                Pathfinding.Util.Draw.Gizmos.CircleXZ(transform.position, 0.1f, color);
            }

            Pathfinding.Util.Draw.Gizmos.CircleXZ(WorldEndPoint, 0.4f, color);
            Pathfinding.Util.Draw.Gizmos.CircleXZ(WorldEndPoint, 0.3f, color);


            // The nearly transparent spheres (alpha 0.01) give both ends a barely visible filled
            // volume.
            Gizmos.color = new Color(color.r, color.g, color.b, 0.01f);
            Gizmos.DrawSphere(WorldEndPoint, 0.4f);
            Gizmos.DrawSphere(transform.position, 0.4f);


            Pathfinding.Util.Draw.Gizmos.Bezier(transform.position, WorldEndPoint, color);

            if (selected)
            {
                // Sideways unit vector in the horizontal plane; the two extra curves sit 0.1 on
                // either side to thicken the selected link.
                Vector3 normal = Vector3.Cross(Vector3.up, (WorldEndPoint - transform.position).normalized);
                Pathfinding.Util.Draw.Gizmos.Bezier(transform.position + normal * 0.1f, WorldEndPoint + normal * 0.1f, color);
                Pathfinding.Util.Draw.Gizmos.Bezier(transform.position - normal * 0.1f, WorldEndPoint - normal * 0.1f, color);
            }
        }
    }

    [AddComponentMenu("Pathfinding/TagModifier")]
    public class TagModifier : GraphModifier
    {
        public int tagValue;

        /// <summary>
        /// Runs after each graph scan, so the tag is applied again to freshly built nodes.
        /// </summary>
        public override void OnPostScan()
        {
            Apply();
        }

        public void Apply()
        {
            if (AstarPath.active == null)
            {
                UnityEngine.Debug.LogError("There is no AstarPath object in the scene", this);
                return;
            }
            Bounds b = GetBounds();
            // Zero centre with zero size is the value GetBounds returns when no collider or
            // renderer is found.
            if (b.center == Vector3.zero && b.size == Vector3.zero)
            {
                UnityEngine.Debug.LogError(
                    "Cannot apply GraphUpdateScene, no points defined and no renderer or collider attached",
                    this
                );
                return;
            }
            // Sets the tag on the nodes inside the bounds; modifyTag must be true for setTag to
            // take effect.
            GraphUpdateObject guo = new GraphUpdateObject(b);
            guo.modifyTag = true;
            guo.setTag = tagValue;
            AstarPath.active.UpdateGraphs(guo);
        }

        /// <summary>
        /// Checks Collider first, then Collider2D, then Renderer, and takes the first one present.
        /// </summary>
        private Bounds GetBounds()
        {
            Collider col = GetComponent<Collider>();
            Collider2D col2 = GetComponent<Collider2D>();
            Renderer rend = GetComponent<Renderer>();

            if (col != null) return col.bounds;
            if (col2 != null)
            {
                Bounds retB = col2.bounds;
                // 2D bounds can be flat in z, so the depth is raised to at least 1; for example,
                // size (4, 2, 0) becomes (4, 2, 1).
                retB.size = new Vector3(retB.size.x, retB.size.y, Mathf.Max(retB.size.z, 1));
                return retB;
            }
            if (rend != null) return rend.bounds;
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }
}
