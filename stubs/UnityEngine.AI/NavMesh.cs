// Stand-in for Unity's navigation (UnityEngine.AI): everywhere is walkable, paths are straight lines.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }
    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int areaMask { get; set; }
        public int agentTypeID { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public int GetCornersNonAlloc(Vector3[] results)
        {
            int n = Math.Min(results.Length, m_Corners.Length);
            Array.Copy(m_Corners, results, n);
            return n;
        }
        public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
    }

    /// <summary>The whole world counts as navmesh (while NavMesh.enabled); nothing blocks a straight path.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>Stand-in switch: when false, every query fails as if no navmesh were loaded.</summary>
        public static bool enabled { get; set; } = true;
        public static float avoidancePredictionTime { get; set; } = 2f;
        public static int pathfindingIterationsPerFrame { get; set; } = 100;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // maxDistance and the area mask play no part: an enabled navmesh gives back the source
            // point itself at distance 0, where Unity snaps to the nearest navmesh point within
            // maxDistance.
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = areaMask, hit = enabled };
            if (!enabled) hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
            return enabled;
        }
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
            => SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (!enabled) { path.ClearCorners(); return false; }
            // areaMask is ignored, so area restrictions never shorten or reroute the path.
            path.m_Corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
            => CalculatePath(sourcePosition, targetPosition, filter.areaMask, path);

        /// <summary>Nothing blocks on an open navmesh: no hit, ending at targetPosition.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, normal = Vector3.zero, distance = (targetPosition - sourcePosition).magnitude, mask = areaMask, hit = false };
            return false;
        }

        /// <summary>
        /// This always reports that no edge was found, while Unity returns true with the nearest
        /// navmesh boundary point.
        /// </summary>
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = float.PositiveInfinity, mask = areaMask, hit = false };
            return false;
        }

        /// <summary>
        /// Only three fixed names are known here; Unity reads the project's navigation areas,
        /// custom ones included.
        /// </summary>
        public static int GetAreaFromName(string areaName) => areaName == "Walkable" ? 0 : areaName == "Not Walkable" ? 1 : areaName == "Jump" ? 2 : -1;
        public static float GetAreaCost(int areaIndex) => areaIndex == 2 ? 2f : 1f;
        /// <summary>
        /// The cost is not stored, so GetAreaCost still gives its fixed 2 for area 2 and 1
        /// elsewhere; Unity keeps the new cost.
        /// </summary>
        public static void SetAreaCost(int areaIndex, float cost) { }
        public static void RemoveAllNavMeshData() { }
    }

    /// <summary>
    /// Walks its transform straight towards the destination at speed (turning to face it when
    /// updateRotation) each frame of the core's player loop.
    /// </summary>
    public sealed class NavMeshAgent : Behaviour
    {
        Vector3 _destination;
        bool _hasPath;
        NavMeshPath _path = new NavMeshPath();

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool autoRepath { get; set; } = true;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public int agentTypeID { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public Vector3 velocity { get; set; }
        public Vector3 desiredVelocity => hasPath && !isStopped ? (steeringTarget - transform.position).normalized * speed : Vector3.zero;
        public Vector3 nextPosition { get; set; }
        public Vector3 steeringTarget => _hasPath ? _destination : transform.position;
        public bool hasPath => _hasPath;
        /// <summary>
        /// Paths are built at once inside SetDestination, so nothing is ever pending; in Unity a
        /// path may still be computing after SetDestination returns.
        /// </summary>
        public bool pathPending => false;
        public bool isPathStale => false;
        public bool isOnNavMesh => NavMesh.enabled;
        public bool isOnOffMeshLink => false;
        public NavMeshPathStatus pathStatus => _path.status;
        public NavMeshPath path { get => _path; set { if (value != null) SetPath(value); } }

        public Vector3 destination
        {
            get => _hasPath ? _destination : transform.position;
            set => SetDestination(value);
        }

        public float remainingDistance => _hasPath ? Flat(_destination - transform.position).magnitude : 0f;

        Vector3 Flat(Vector3 v) => updateUpAxis ? new Vector3(v.x, 0f, v.z) : v;

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            _destination = target;
            _hasPath = NavMesh.CalculatePath(transform.position, target, areaMask, _path);
            return _hasPath;
        }
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);
        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.m_Corners.Length == 0) return false;
            _path = path;
            _destination = path.m_Corners[path.m_Corners.Length - 1];
            _hasPath = true;
            return true;
        }
        public void ResetPath() { _hasPath = false; _path.ClearCorners(); velocity = Vector3.zero; }
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            nextPosition = newPosition;
            ResetPath();
            return true;
        }
        public void Move(Vector3 offset) { transform.position += offset; nextPosition = transform.position; }
        public void Stop() { isStopped = true; }
        public void Resume() { isStopped = false; }
        public bool SamplePathPosition(int areaMask, float maxDistance, out NavMeshHit hit) => NavMesh.SamplePosition(transform.position, out hit, maxDistance, areaMask);
        public bool Raycast(Vector3 targetPosition, out NavMeshHit hit) => NavMesh.Raycast(transform.position, targetPosition, out hit, areaMask);
        public bool FindClosestEdge(out NavMeshHit hit) => NavMesh.FindClosestEdge(transform.position, out hit, areaMask);
        public void CompleteOffMeshLink() { }
        public void ActivateCurrentOffMeshLink(bool activated) { }
        /// <summary>
        /// Per-agent costs are ignored and GetAreaCost below reads the shared fixed table, unlike
        /// Unity, where agent costs override the area defaults.
        /// </summary>
        public void SetAreaCost(int areaIndex, float areaCost) { }
        public float GetAreaCost(int areaIndex) => NavMesh.GetAreaCost(areaIndex);

        // Called by the core's player loop each frame: one step over Time.deltaTime, stopping within stoppingDistance.
        void Update()
        {
            // Full speed is taken at once: acceleration, autoBraking, radius and obstacle
            // avoidance play no part in this movement, unlike Unity.
            if (!enabled || !_hasPath || isStopped) { velocity = Vector3.zero; return; }
            Vector3 pos = transform.position;
            Vector3 to = _destination - pos;
            float dist = Flat(to).magnitude;
            float dt = Time.deltaTime;
            if (dist <= Math.Max(stoppingDistance, 1e-4f) || dt <= 0f) { velocity = Vector3.zero; return; }
            float step = Math.Min(speed * dt, dist - stoppingDistance);
            Vector3 dir = to.normalized;
            if (updateUpAxis) { Vector3 f = Flat(to); dir = f / dist; }
            Vector3 move = dir * step;
            if (updateUpAxis) move.y = dist > 0 ? to.y * (step / dist) : 0f;
            velocity = move / dt;
            nextPosition = pos + move;
            if (updatePosition) transform.position = nextPosition;
            if (updateRotation && Flat(dir).sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(Flat(dir)), angularSpeed * dt);
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        public float height { get; set; } = 1f;
        public float radius { get; set; } = 0.5f;
        public Vector3 velocity { get; set; }
        public bool carving { get; set; }
        public bool carveOnlyStationary { get; set; } = true;
        public float carvingMoveThreshold { get; set; } = 0.1f;
        public float carvingTimeToStationary { get; set; } = 0.5f;
        public NavMeshObstacleShape shape { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
}
