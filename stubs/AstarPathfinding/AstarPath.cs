// Stand-in for A* Pathfinding Project's AstarPath: graph data, scanning, nearest-point queries and the path queue.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// With no real navmesh, the walkable surface is taken to be the ground: GetNearest drops the point
/// onto the first collider below it (within maxNearestNodeDistance), or keeps the point when nothing
/// is hit. Paths are straight lines between the snapped end points; they complete on the next
/// Update, or at once through BlockUntilCalculated.
/// </summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data = new AstarData();
    public AstarColor colorSettings = new AstarColor();
    public bool scanOnStartup = true;
    public PathLog logPathResults = PathLog.Normal;
    public ThreadCount threadCount = ThreadCount.One;
    public float maxNearestNodeDistance = 100f;
    public bool showNavGraphs = true;
    public bool isScanning { get; private set; }
    public float lastScanTime { get; private set; }

    private readonly Queue<Path> pending = new Queue<Path>();
    private readonly List<GraphUpdateObject> graphUpdates = new List<GraphUpdateObject>();
    private string[] tagNames;

    public NavGraph[] graphs => data.graphs;
    public bool IsAnyWorkItemInProgress => graphUpdates.Count > 0;
    public bool IsAnyGraphUpdateQueued => graphUpdates.Count > 0;
    /// <summary>Graph updates applied so far (with no nodes they are only recorded).</summary>
    public List<GraphUpdateObject> AppliedGraphUpdates { get; } = new List<GraphUpdateObject>();

    protected virtual void Awake()
    {
        active = this;
        data.FindGraphTypes();
        if (scanOnStartup && graphs.Length > 0)
        {
            Scan();
        }
    }

    protected virtual void OnDestroy()
    {
        if (active == this)
        {
            active = null;
        }
    }

    protected virtual void Update()
    {
        FlushGraphUpdates();
        while (pending.Count > 0)
        {
            ReturnPath(pending.Dequeue());
        }
    }

    public string[] GetTagNames()
    {
        if (tagNames == null)
        {
            tagNames = new string[32];
            for (int i = 0; i < tagNames.Length; i++) tagNames[i] = i.ToString();
            tagNames[0] = "Basic Ground";
        }
        return tagNames;
    }

    public void Scan(NavGraph graphToScan = null)
    {
        foreach (Progress p in ScanAsync(graphToScan)) { }
    }

    public void Scan(NavGraph[] graphsToScan)
    {
        foreach (NavGraph g in graphsToScan ?? graphs) Scan(g);
    }

    public IEnumerable<Progress> ScanAsync(NavGraph graphToScan = null)
    {
        isScanning = true;
        float start = Time.realtimeSinceStartup;
        GraphModifier.TriggerEvent(GraphModifier.EventType.PreScan);
        yield return new Progress(0f, "Pre processing graphs");
        NavGraph[] toScan = graphToScan != null ? new[] { graphToScan } : graphs;
        for (int i = 0; i < toScan.Length; i++)
        {
            if (toScan[i] == null) continue;
            toScan[i].ScanInternal();
            yield return new Progress((i + 1f) / (toScan.Length + 1f), "Scanning graph " + (i + 1) + " of " + toScan.Length);
        }
        GraphModifier.TriggerEvent(GraphModifier.EventType.PostScan);
        GraphModifier.TriggerEvent(GraphModifier.EventType.LatePostScan);
        lastScanTime = Time.realtimeSinceStartup - start;
        isScanning = false;
        yield return new Progress(1f, "Done");
    }

    public void UpdateGraphs(GraphUpdateObject ob)
    {
        if (ob != null) graphUpdates.Add(ob);
    }

    public void UpdateGraphs(Bounds bounds)
    {
        UpdateGraphs(new GraphUpdateObject(bounds));
    }

    public void FlushGraphUpdates()
    {
        if (graphUpdates.Count == 0) return;
        GraphModifier.TriggerEvent(GraphModifier.EventType.PreUpdate);
        AppliedGraphUpdates.AddRange(graphUpdates);
        graphUpdates.Clear();
        GraphModifier.TriggerEvent(GraphModifier.EventType.PostUpdate);
    }

    public NNInfo GetNearest(Vector3 position)
    {
        return GetNearest(position, NNConstraint.Default);
    }

    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        // The constraint is ignored, and a PointNode is always returned even when nothing is hit.
        // In the A* Pathfinding Project, GetNearest only picks nodes the constraint finds
        // suitable. It also gives no node when none lies within maxNearestNodeDistance.
        Vector3 snapped = position;
        int mask = Physics.DefaultRaycastLayers;
        foreach (NavGraph g in graphs)
        {
            if (g is RecastGraph recast && recast.mask.value != 0)
            {
                mask = recast.mask.value;
                break;
            }
        }
        float climb = 2f;
        if (Physics.Raycast(position + Vector3.up * climb, Vector3.down, out RaycastHit hit, climb + maxNearestNodeDistance, mask, QueryTriggerInteraction.Ignore))
        {
            snapped = hit.point;
        }
        return new NNInfo(new PointNode(snapped), snapped);
    }

    /// <summary>Queues the path; it is completed and returned on the next Update of the active AstarPath.</summary>
    public static void StartPath(Path path, bool pushToFront = false, bool assumeInPlayMode = false)
    {
        if (path == null) throw new ArgumentNullException(nameof(path));
        if (active == null)
        {
            path.FailWithError("No AstarPath object found in the scene. Make sure there is one or do not create paths in Awake");
            path.ReturnPath();
            return;
        }
        if (path.PipelineState != PathState.Created)
        {
            throw new InvalidOperationException("The path has already been started. A path object can only be used once.");
        }
        path.PipelineState = PathState.PathQueue;
        active.Calculate(path);
        active.pending.Enqueue(path);
    }

    /// <summary>Returns the path's callback at once instead of on the next Update.</summary>
    public static void BlockUntilCalculated(Path path)
    {
        if (path == null || active == null || path.PipelineState == PathState.Returned) return;
        var rest = new List<Path>(active.pending);
        active.pending.Clear();
        foreach (Path p in rest)
        {
            if (p == path) active.ReturnPath(p);
            else active.pending.Enqueue(p);
        }
    }

    private void Calculate(Path path)
    {
        path.PipelineState = PathState.Processing;
        if (path is ABPath ab)
        {
            if (float.IsInfinity(ab.originalEndPoint.x) || float.IsNaN(ab.originalEndPoint.x))
            {
                path.FailWithError("The end point is not a valid position");
                return;
            }
            NNInfo start = GetNearest(ab.originalStartPoint, path.nnConstraint);
            NNInfo end = GetNearest(ab.originalEndPoint, path.nnConstraint);
            ab.startPoint = start.position;
            ab.endPoint = end.position;
            ab.startNode = start.node;
            ab.endNode = end.node;
            ab.path.Clear();
            ab.path.Add(start.node);
            ab.path.Add(end.node);
            ab.vectorPath.Clear();
            ab.vectorPath.Add(ab.startPoint);
            ab.vectorPath.Add(ab.endPoint);
            ab.CompleteState = PathCompleteState.Complete;
        }
        else
        {
            // Any path that is not an ABPath fails here, while the A* Pathfinding Project also
            // calculates its other path types.
            path.FailWithError("Only ABPath searches are supported");
        }
        // Only failures are ever logged here, whatever the level. In the A* Pathfinding Project,
        // Normal and Heavy also log the result of each completed path.
        if (logPathResults != PathLog.None && logPathResults != PathLog.OnlyErrors || (path.error && logPathResults == PathLog.OnlyErrors))
        {
            if (path.error) Debug.LogWarning("Path Failed: " + path.errorLog);
        }
    }

    private void ReturnPath(Path path)
    {
        if (path.PipelineState == PathState.Returned) return;
        path.ReturnPath();
    }
}
