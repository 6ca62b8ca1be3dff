// Stand-in for Unity's Physics queries, computed against the live colliders; RaycastHit, Collision, ContactPoint.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;
        internal Vector3 m_Barycentric;

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Vector3 barycentricCoordinate { get => m_Barycentric; set => m_Barycentric = value; }
        public Collider collider => m_Collider;
        public int colliderInstanceID => m_Collider != null ? m_Collider.GetInstanceID() : 0;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                if (rb != null) return rb.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
        /// <summary>No triangle data: colliders are primitive shapes here.</summary>
        public int triangleIndex => -1;
        /// <summary>
        /// Always zero in this stub, as are textureCoord2 and lightmapCoord, while Unity fills
        /// these coordinates for hits on mesh colliders.
        /// </summary>
        public Vector2 textureCoord => Vector2.zero;
        public Vector2 textureCoord2 => Vector2.zero;
        public Vector2 lightmapCoord => Vector2.zero;
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal, m_Impulse;
        internal Collider m_This, m_Other;
        internal float m_Separation;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public Vector3 impulse => m_Impulse;
        public Collider thisCollider => m_This;
        public Collider otherCollider => m_Other;
        public float separation => m_Separation;
    }

    /// <summary>Describes a contact: sent with the collision messages of a body that hits a collider.</summary>
    public class Collision
    {
        internal Collider m_Collider;
        internal Rigidbody m_Rigidbody;
        internal Vector3 m_RelativeVelocity, m_Impulse;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Collision() { }
        public Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts)
        {
            m_Collider = collider; m_Rigidbody = collider != null ? collider.attachedRigidbody : null;
            m_RelativeVelocity = relativeVelocity; m_Contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Rigidbody;
        public Component body => (Component)m_Rigidbody ?? m_Collider;
        public Transform transform => m_Rigidbody != null ? m_Rigidbody.transform : m_Collider != null ? m_Collider.transform : null;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;
        public Vector3 relativeVelocity => m_RelativeVelocity;
        public Vector3 impulse => m_Impulse;
        public int contactCount => m_Contacts.Length;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public ContactPoint GetContact(int index) => m_Contacts[index];
        public int GetContacts(ContactPoint[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
        public int GetContacts(List<ContactPoint> contacts)
        {
            contacts.Clear();
            contacts.AddRange(m_Contacts);
            return m_Contacts.Length;
        }
    }

    /// <summary>
    /// Queries look at every enabled collider on an active object, honouring layer masks, trigger
    /// handling and ignored pairs. Shapes follow the transforms at query time (no sync needed).
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSyncTransforms { get; set; }
        public static bool autoSimulation { get; set; } = true;
        public static bool reuseCollisionCallbacks { get; set; } = true;
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static float bounceThreshold { get; set; } = 2f;
        public static float sleepThreshold { get; set; } = 0.005f;
        public static float defaultMaxDepenetrationVelocity { get; set; } = 10f;
        public static int defaultSolverIterations { get; set; } = 6;
        public static int defaultSolverVelocityIterations { get; set; } = 1;

        static readonly bool[,] ignoredLayers = new bool[32, 32];
        static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            StandIn.PlayerLoop.OnReset += () =>
            {
                Array.Clear(ignoredLayers, 0, ignoredLayers.Length); ignoredPairs.Clear();
                gravity = new Vector3(0f, -9.81f, 0f); queriesHitTriggers = true;
            };
            // The fixed step's simulation: the bodies move, then the overlaps send their trigger messages.
            StandIn.PlayerLoop.AfterFixedUpdate += () => { Rigidbody.Simulate(); PhysicsMessages.SendTriggers(); };
        }

        /// <summary>Colliders and bodies call this on first use so the simulation above is hooked.</summary>
        internal static void Hook() { }

        /// <summary>Queries read the transforms directly, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }
        /// <summary>
        /// Does nothing in this stub and ignores step, while Unity's Physics.Simulate advances the
        /// physics world by step; the stub's simulation runs only from the AfterFixedUpdate hook.
        /// </summary>
        public static void Simulate(float step) { }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { ignoredPairs.Add((collider1, collider2)); ignoredPairs.Add((collider2, collider1)); }
            else { ignoredPairs.Remove((collider1, collider2)); ignoredPairs.Remove((collider2, collider1)); }
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => ignoredPairs.Contains((collider1, collider2));
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentException("Layer numbers must be between 0 and 31");
            ignoredLayers[layer1, layer2] = ignore; ignoredLayers[layer2, layer1] = ignore;
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayers[layer1 & 31, layer2 & 31];

        // ---- collider selection ----

        internal static IEnumerable<Collider> LiveColliders()
        {
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c != null && c.IsLive) yield return c;
        }

        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction qti)
        {
            bool triggers = qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var list = new List<Collider>();
            foreach (Collider c in LiveColliders())
            {
                if (c.isTrigger && !triggers) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c is CharacterController cc && !cc.detectCollisions) continue;
                list.Add(c);
            }
            return list;
        }

        // ---- core casts ----

        static List<RaycastHit> RayAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask, qti))
                if (c.GetShape().Raycast(origin, dir, maxDistance, out float d, out Vector3 n))
                    hits.Add(new RaycastHit { m_Point = origin + dir * d, m_Normal = n, m_Distance = d, m_Collider = c });
            // Hits come sorted by distance here, so RaycastAll and RaycastNonAlloc return them
            // nearest first, while Unity gives the results of its All and NonAlloc queries in no
            // set order.
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        static List<RaycastHit> SweepAll(PhysicsShape shape, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti, bool keepInitial)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0) return hits;
            Vector3 dir = direction.normalized;
            if (float.IsInfinity(maxDistance)) maxDistance = 1e7f;
            foreach (Collider c in Candidates(layerMask, qti))
            {
                if (!c.GetShape().Sweep(shape, dir, maxDistance, out float d, out Vector3 p, out Vector3 n, out bool initial)) continue;
                if (initial && !keepInitial) continue;
                hits.Add(new RaycastHit { m_Point = p, m_Normal = n, m_Distance = d, m_Collider = c });
            }
            // Sweep results are likewise sorted by distance in this stub, while Unity's
            // SphereCastAll, CapsuleCastAll, BoxCastAll and their NonAlloc forms give no set
            // order.
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static Collider[] Overlap(PhysicsShape shape, int layerMask, QueryTriggerInteraction qti)
        {
            var list = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, qti))
                if (PhysicsShape.Overlaps(shape, c.GetShape())) list.Add(c);
            return list.ToArray();
        }

        static int Fill(Collider[] found, Collider[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        // ---- Raycast ----

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RayAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(RayAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RayAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(RayAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(start, end - start, (end - start).magnitude, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        // ---- SphereCast ----

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(SweepAll(PhysicsShape.Sphere(origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SweepAll(PhysicsShape.Sphere(origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(SweepAll(PhysicsShape.Sphere(origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true), results);
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastNonAlloc(ray.origin, radius, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        // ---- CapsuleCast / BoxCast ----

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CapsuleCast(point1, point2, radius, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(SweepAll(PhysicsShape.Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SweepAll(PhysicsShape.Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(SweepAll(PhysicsShape.Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true), results);

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => BoxCast(center, halfExtents, direction, out _, orientation, maxDistance, layerMask, queryTriggerInteraction);
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction)
            => BoxCast(center, halfExtents, direction, out _, Quaternion.identity);
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo)
            => BoxCast(center, halfExtents, direction, out hitInfo, Quaternion.identity);
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(SweepAll(PhysicsShape.Box(center, halfExtents, orientation), direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction)
            => BoxCastAll(center, halfExtents, direction, Quaternion.identity);
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SweepAll(PhysicsShape.Box(center, halfExtents, orientation), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results)
            => BoxCastNonAlloc(center, halfExtents, direction, results, Quaternion.identity);
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(SweepAll(PhysicsShape.Box(center, halfExtents, orientation), direction, maxDistance, layerMask, queryTriggerInteraction, true), results);

        // ---- Overlap / Check ----

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(PhysicsShape.Sphere(position, radius), layerMask, queryTriggerInteraction);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
            => OverlapBox(center, halfExtents, Quaternion.identity);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(PhysicsShape.Box(center, halfExtents, orientation), layerMask, queryTriggerInteraction);
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results)
            => OverlapBoxNonAlloc(center, halfExtents, results, Quaternion.identity);
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapBox(center, halfExtents, orientation, mask, queryTriggerInteraction), results);
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(PhysicsShape.Capsule(point0, point1, radius), layerMask, queryTriggerInteraction);
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapCapsule(point0, point1, radius, layerMask, queryTriggerInteraction), results);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        public static bool CheckBox(Vector3 center, Vector3 halfExtents)
            => CheckBox(center, halfExtents, Quaternion.identity);
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapBox(center, halfExtents, orientation, layermask, queryTriggerInteraction).Length > 0;
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCapsule(start, end, radius, layerMask, queryTriggerInteraction).Length > 0;

        /// <summary>Closest point on the collider as if its transform were at position/rotation.</summary>
        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation)
        {
            // The query point is measured against the collider where its transform stands now, and
            // only the found point is carried into the frame of position and rotation, while Unity
            // measures the point against the collider placed at that pose.
            Transform t = collider.transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (point - t.position);
            Vector3 onShape = collider.ClosestPoint(t.position + t.rotation * local);
            Vector3 back = Quaternion.Inverse(t.rotation) * (onShape - t.position);
            return position + rotation * back;
        }
    }
}

namespace UnityEngine
{
    /// <summary>A ray for a batched query; the batch runs at once on the calling thread.</summary>
    public struct RaycastCommand
    {
        public Vector3 from;
        public Vector3 direction;
        public float distance;
        public int layerMask;
        public int maxHits;

        public RaycastCommand(Vector3 from, Vector3 direction, float distance = float.MaxValue, int layerMask = Physics.DefaultRaycastLayers, int maxHits = 1)
        {
            this.from = from;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
            this.maxHits = maxHits;
        }

        /// <summary>results[i] gets the nearest hit of commands[i], or a hit with a null collider.</summary>
        public static Unity.Jobs.JobHandle ScheduleBatch(Unity.Collections.NativeArray<RaycastCommand> commands, Unity.Collections.NativeArray<RaycastHit> results, int minCommandsPerJob, Unity.Jobs.JobHandle dependsOn = default)
        {
            for (int i = 0; i < commands.Length; i++)
            {
                RaycastCommand c = commands[i];
                // Only the nearest hit is written, and maxHits is ignored in this stub, while
                // Unity writes up to maxHits hits per command starting at results[i * maxHits].
                Physics.Raycast(c.from, c.direction, out RaycastHit hit, c.distance, c.layerMask);
                results[i] = hit;
            }
            // A default handle is returned, the work is already done, and dependsOn and
            // minCommandsPerJob are ignored, while Unity schedules a job that runs after dependsOn
            // and must be completed before results are read.
            return default;
        }
    }
}
