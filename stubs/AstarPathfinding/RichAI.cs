// Stand-in for A* Pathfinding Project's RichAI movement script and its off-mesh link data.
using System;
using System.Collections;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>An off-mesh link being traversed: from first to second.</summary>
    public class RichSpecial
    {
        public NodeLink2 nodeLink;
        public Transform first;
        public Transform second;
        public bool reverse;
    }

    public interface IAstarAI
    {
        Vector3 position { get; }
        Vector3 destination { get; set; }
        float maxSpeed { get; set; }
        Vector3 velocity { get; }
        float remainingDistance { get; }
        bool reachedDestination { get; }
        bool reachedEndOfPath { get; }
        bool hasPath { get; }
        bool pathPending { get; }
        bool isStopped { get; set; }
        bool canMove { get; set; }
        void SearchPath();
        void Teleport(Vector3 newPosition, bool clearPath = true);
        void Move(Vector3 deltaPosition);
    }

    /// <summary>
    /// Follows the path its Seeker returns: each Update it moves the transform along the path
    /// waypoints at up to maxSpeed (slowing over the last slowdownTime seconds) and turns toward
    /// the movement at rotationSpeed degrees per second. A changed destination is searched again
    /// every repathRate seconds.
    /// </summary>
    public class RichAI : MonoBehaviour, IAstarAI
    {
        public float radius = 0.5f;
        public float height = 2f;
        public float maxSpeed = 1f;
        public float acceleration = 5f;
        public float rotationSpeed = 360f;
        public float slowdownTime = 0.5f;
        public float endReachedDistance = 0.01f;
        /// <summary>
        /// WallForce and wallDist are never read in this stub, so nothing pushes the agent away
        /// from navmesh walls as the library's RichAI does.
        /// </summary>
        public float wallForce = 3f;
        public float wallDist = 1f;
        public float repathRate = 0.5f;
        public bool canSearch = true;
        public bool canMove = true;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public bool slowWhenNotFacingTarget = true;
        public bool funnelSimplification;
        public bool enableGizmos = true;
        public bool isStopped;
        /// <summary>
        /// Gravity and groundMask are never read here, so the agent neither falls nor checks for
        /// ground; in the library a NaN gravity means Physics.gravity is used, and the ground mask
        /// is used for raycasts.
        /// </summary>
        public Vector3 gravity = new Vector3(float.NaN, float.NaN, float.NaN);
        public LayerMask groundMask = -1;
        /// <summary>
        /// This is never called, and traversingOffMeshLink stays false in this stub, so an off-mesh
        /// link is walked like any other waypoint; the library runs this coroutine while the agent
        /// crosses a link.
        /// </summary>
        public Func<RichSpecial, IEnumerator> onTraverseOffMeshLink;
        public Action onSearchPath;

        private Vector3 dest = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        private Vector3 searchedDestination = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        private Seeker seeker;
        private Path currentPath;
        private int waypoint;
        private bool waitingForPath;
        private float lastRepath = float.NegativeInfinity;
        private Vector3 accumulatedMovement;
        private float verticalVelocity;
        private float currentSpeed;

        public Vector3 destination
        {
            get => dest;
            set => dest = value;
        }

        public Vector3 position => updatePosition ? transform.position : simulatedPosition;
        public Quaternion rotation => transform.rotation;
        private Vector3 simulatedPosition;

        public Vector3 velocity { get; private set; }
        public Vector3 desiredVelocity { get; private set; }
        public bool traversingOffMeshLink { get; private set; }
        public bool pathPending => waitingForPath;
        public bool hasPath => currentPath != null && !currentPath.error && currentPath.vectorPath.Count > 0;
        public Vector3 steeringTarget => hasPath ? currentPath.vectorPath[Mathf.Min(waypoint, currentPath.vectorPath.Count - 1)] : position;
        public Vector3 endOfPath => hasPath ? currentPath.vectorPath[currentPath.vectorPath.Count - 1] : dest;

        public float remainingDistance
        {
            get
            {
                if (!hasPath) return float.PositiveInfinity;
                var vs = currentPath.vectorPath;
                int next = Mathf.Min(waypoint, vs.Count - 1);
                float d = Vector3.Distance(position, vs[next]);
                for (int i = next + 1; i < vs.Count; i++) d += Vector3.Distance(vs[i - 1], vs[i]);
                return d;
            }
        }

        public bool reachedEndOfPath => hasPath && !waitingForPath && remainingDistance <= Mathf.Max(endReachedDistance, 0.01f);

        public bool reachedDestination
        {
            get
            {
                if (!reachedEndOfPath) return false;
                return Vector3.Distance(position, dest) <= Mathf.Max(endReachedDistance, 0.01f) + Vector3.Distance(endOfPath, dest);
            }
        }

        float IAstarAI.maxSpeed { get => maxSpeed; set => maxSpeed = value; }
        bool IAstarAI.isStopped { get => isStopped; set => isStopped = value; }
        bool IAstarAI.canMove { get => canMove; set => canMove = value; }

        protected virtual void Awake()
        {
            seeker = GetComponent<Seeker>();
            simulatedPosition = transform.position;
        }

        protected virtual void OnEnable()
        {
            lastRepath = float.NegativeInfinity;
            waitingForPath = false;
        }

        protected virtual void OnDisable()
        {
            ClearPath();
            velocity = Vector3.zero;
        }

        public void SearchPath()
        {
            if (float.IsPositiveInfinity(dest.x)) return;
            onSearchPath?.Invoke();
            lastRepath = Time.time;
            searchedDestination = dest;
            waitingForPath = true;
            if (seeker == null) seeker = GetComponent<Seeker>();
            if (seeker != null)
            {
                seeker.StartPath(position, dest, OnPathComplete);
            }
            else
            {
                ABPath p = ABPath.Construct(position, dest, OnPathComplete);
                AstarPath.StartPath(p);
            }
        }

        private void OnPathComplete(Path p)
        {
            waitingForPath = false;
            if (p.error) return;
            currentPath = p;
            waypoint = p.vectorPath.Count > 1 ? 1 : 0;
        }

        public void Teleport(Vector3 newPosition, bool clearPath = true)
        {
            if (clearPath) ClearPath();
            if (AstarPath.active != null) newPosition = AstarPath.active.GetNearest(newPosition).position;
            simulatedPosition = newPosition;
            transform.position = newPosition;
            velocity = Vector3.zero;
            accumulatedMovement = Vector3.zero;
        }

        public void SetVerticalVelocity(float value)
        {
            verticalVelocity = value;
            velocity = new Vector3(velocity.x, value, velocity.z);
        }

        public void Move(Vector3 deltaPosition)
        {
            accumulatedMovement += deltaPosition;
        }

        public void SetPath(Path path)
        {
            if (path == null) { ClearPath(); return; }
            if (path.PipelineState == PathState.Created)
            {
                waitingForPath = true;
                path.callback += OnPathComplete;
                AstarPath.StartPath(path);
            }
            else if (path.IsDone())
            {
                OnPathComplete(path);
            }
        }

        private void ClearPath()
        {
            if (seeker != null) seeker.CancelCurrentPathRequest();
            currentPath = null;
            waitingForPath = false;
            waypoint = 0;
        }

        protected virtual void Update()
        {
            float dt = Time.deltaTime;
            if (canSearch && !waitingForPath && !float.IsPositiveInfinity(dest.x)
                && (dest != searchedDestination || !hasPath) && Time.time - lastRepath >= repathRate)
            {
                SearchPath();
            }
            if (dt <= 0f) return;

            Vector3 start = position;
            Vector3 step = Vector3.zero;
            desiredVelocity = Vector3.zero;
            if (canMove && !isStopped && hasPath)
            {
                var vs = currentPath.vectorPath;
                float remaining = remainingDistance;
                float targetSpeed = maxSpeed;
                if (slowdownTime > 0f && remaining < maxSpeed * slowdownTime)
                {
                    targetSpeed = Mathf.Max(remaining / slowdownTime, Mathf.Min(maxSpeed, 0.05f));
                }
                currentSpeed = acceleration > 0f ? Mathf.MoveTowards(currentSpeed, targetSpeed, acceleration * dt) : targetSpeed;
                float budget = currentSpeed * dt;
                Vector3 p = start;
                // The agent moves in straight lines from waypoint to waypoint, where the library's
                // RichAI steers along the navmesh corridor.
                while (budget > 0f && waypoint < vs.Count)
                {
                    Vector3 target = vs[waypoint];
                    float d = Vector3.Distance(p, target);
                    if (d <= budget)
                    {
                        p = target;
                        budget -= d;
                        if (waypoint < vs.Count - 1) waypoint++;
                        else break;
                    }
                    else
                    {
                        p += (target - p) * (budget / d);
                        budget = 0f;
                    }
                }
                step = p - start;
                desiredVelocity = step / dt;
            }
            else
            {
                currentSpeed = 0f;
            }

            step += accumulatedMovement;
            accumulatedMovement = Vector3.zero;
            Vector3 newPosition = start + step;
            simulatedPosition = newPosition;
            if (updatePosition) transform.position = newPosition;

            Vector3 flat = new Vector3(step.x, 0f, step.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), rotationSpeed * dt);
            }
            velocity = step / dt;
        }
    }
}
