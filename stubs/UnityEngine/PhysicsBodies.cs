// Stand-in for Unity's physics bodies: Rigidbody, CharacterController (moves against the colliders), Joint.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

    /// <summary>
    /// Forces change the velocities at once (as over one fixed step). After each FixedUpdate of the
    /// core's player loop, awake non-kinematic bodies fall with gravity, lose speed to drag and move
    /// by their velocity, sliding (no bounce, simple friction) along the non-trigger colliders they
    /// sweep into, sending OnCollisionEnter/OnCollisionExit as they begin and end pressing on one.
    /// No contact forces between bodies.
    /// </summary>
    public class Rigidbody : Component
    {
        Vector3 _velocity, _angularVelocity;
        bool _sleeping;
        int _quietSteps;
        // The colliders this body pressed against in its last step, and the own collider that met each.
        readonly Dictionary<Collider, Collider> _touching = new Dictionary<Collider, Collider>();

        static Rigidbody() { Physics.Hook(); }

        internal static void Simulate()
        {
            if (!Physics.autoSimulation) return;
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
                if (rb != null && !rb.isKinematic && !rb._sleeping && rb.gameObject.activeInHierarchy) rb.Integrate(dt);
        }

        void Integrate(float dt)
        {
            Vector3 v = _velocity;
            if (useGravity) v += Physics.gravity * dt;
            v *= 1f / (1f + Math.Max(0f, drag) * dt);
            v = ConstrainLinear(v);
            Vector3 move = v * dt, moved = Vector3.zero;
            var own = new List<Collider>();
            var shapes = new List<PhysicsShape>();
            var hits = new Dictionary<Collider, Collision>();
            if (detectCollisions)
                foreach (Collider c in GetComponentsInChildren<Collider>())
                    if (c.IsLive && !c.isTrigger && c.attachedRigidbody == this) { own.Add(c); shapes.Add(c.GetShape()); }
            // Up to three sweeps: stop at the first contact, then slide the rest along its surface.
            for (int pass = 0; pass < 3 && move.sqrMagnitude > 1e-12f; pass++)
            {
                float len = move.magnitude;
                Vector3 dir = move / len;
                float best = float.PositiveInfinity; Vector3 normal = Vector3.zero, point = Vector3.zero;
                Collider hit = null, mine = null;
                foreach (Collider other in own.Count > 0 ? Physics.LiveColliders() : new Collider[0])
                {
                    if (other.isTrigger || other.attachedRigidbody == this) continue;
                    if (Physics.GetIgnoreLayerCollision(gameObject.layer, other.gameObject.layer)) continue;
                    PhysicsShape shape = other.GetShape();
                    for (int i = 0; i < own.Count; i++)
                        if (shape.Sweep(shapes[i].Moved(moved), dir, len + Physics.defaultContactOffset, out float d, out Vector3 p, out Vector3 n, out bool initial) && !initial && d < best)
                        { best = d; normal = n; point = p; hit = other; mine = own[i]; }
                }
                if (float.IsPositiveInfinity(best)) { moved += move; break; }
                if (!hits.ContainsKey(hit))
                    hits[hit] = new Collision(hit, v, new ContactPoint { m_Point = point, m_Normal = normal, m_This = mine, m_Other = hit });
                float step = Math.Max(0f, Math.Min(len, best - Physics.defaultContactOffset));
                moved += dir * step;
                Vector3 rest = move - dir * step;
                move = rest - normal * Vector3.Dot(rest, normal);
                float into = Vector3.Dot(v, normal);
                if (into < 0f)
                {
                    v -= normal * into;
                    // Sliding friction (default material): the pressing speed slows the tangential speed.
                    float tangential = v.magnitude, slow = 0.6f * -into;
                    v = tangential > slow ? v * ((tangential - slow) / tangential) : Vector3.zero;
                }
            }
            move = moved;
            transform.position += move;
            Vector3 w = ConstrainAngular(_angularVelocity * (1f / (1f + Math.Max(0f, angularDrag) * dt)));
            float angle = w.magnitude * dt * Mathf.Rad2Deg;
            // The body turns about its transform position, not about centerOfMass as it does in
            // Unity.
            if (angle > 1e-6f) transform.rotation = Quaternion.AngleAxis(angle, w.normalized) * transform.rotation;
            _velocity = v; _angularVelocity = w;
            // Bodies that stay still for a while go to sleep until a force or velocity wakes them.
            bool quiet = move.sqrMagnitude < 1e-8f && w.sqrMagnitude < sleepThreshold;
            // In this stub, sleepThreshold is compared only with the squared angular speed, and
            // linear motion uses a fixed small distance. Unity compares sleepThreshold with the
            // mass-normalized kinetic energy of the body's linear and angular motion together.
            _quietSteps = quiet ? _quietSteps + 1 : 0;
            if (_quietSteps > 10) Sleep();
            Touch(hits);
        }

        // OnCollisionEnter to both sides for a collider first met this step, OnCollisionExit for one no longer met.
        void Touch(Dictionary<Collider, Collision> hits)
        {
            foreach (var hit in hits)
            {
                if (_touching.ContainsKey(hit.Key)) continue;
                ContactPoint c = hit.Value.m_Contacts[0];
                _touching[hit.Key] = c.m_This;
                PhysicsMessages.Send("OnCollisionEnter", c.m_This, hit.Value);
                PhysicsMessages.Send("OnCollisionEnter", hit.Key, new Collision(c.m_This, -hit.Value.relativeVelocity,
                    new ContactPoint { m_Point = c.m_Point, m_Normal = -c.m_Normal, m_This = hit.Key, m_Other = c.m_This }));
            }
            foreach (var gone in new List<KeyValuePair<Collider, Collider>>(_touching))
            {
                if (hits.ContainsKey(gone.Key)) continue;
                _touching.Remove(gone.Key);
                PhysicsMessages.Send("OnCollisionExit", gone.Value, new Collision(gone.Key, Vector3.zero));
                PhysicsMessages.Send("OnCollisionExit", gone.Key, new Collision(gone.Value, Vector3.zero));
            }
        }

        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }
        public RigidbodyConstraints constraints { get; set; }
        /// <summary>
        /// This stub stores interpolation, collisionDetectionMode, inertiaTensor,
        /// inertiaTensorRotation, maxDepenetrationVelocity and the solver iteration counts but
        /// never reads them when stepping a body, whereas Unity uses them in its simulation.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e32f;
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public int solverVelocityIterations { get; set; } = 1;

        public Vector3 velocity { get => _velocity; set { _velocity = ConstrainLinear(value); if (value != Vector3.zero) WakeUp(); } }
        public Vector3 angularVelocity { get => _angularVelocity; set { _angularVelocity = ConstrainAngular(value); if (value != Vector3.zero) WakeUp(); } }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        Vector3 ConstrainLinear(Vector3 v)
        {
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            return v;
        }

        Vector3 ConstrainAngular(Vector3 v)
        {
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) v.z = 0;
            float m = v.magnitude;
            return m > maxAngularVelocity && m > 0 ? v * (maxAngularVelocity / m) : v;
        }

        Vector3 VelocityChange(Vector3 f, ForceMode mode)
        {
            float m = mass > 0 ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: return f * (Time.fixedDeltaTime / m);
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / m;
                default: return f;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity = _velocity + VelocityChange(force, mode);
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);
        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeForce(new Vector3(x, y, z), mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            // Torque here is scaled by mass and the step time like a linear force, and the inertia
            // tensor is ignored. In Unity, torque changes angular velocity through the body's
            // inertia tensor.
            angularVelocity = _angularVelocity + VelocityChange(torque, mode);
        }
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        /// <summary>Pushes away from the explosion, falling off linearly to zero at radius.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 center = worldCenterOfMass;
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = center - from;
            float dist = (center - explosionPosition).magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float scale = explosionRadius > 0 ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up;
            AddForce(dir * (explosionForce * scale), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => _velocity + Vector3.Cross(_angularVelocity, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.position + transform.rotation * relativePoint);
        /// <summary>
        /// Unlike Unity, which applies MovePosition and MoveRotation during the next physics step,
        /// this stub sets the transform at once.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; WakeUp(); }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; WakeUp(); }
        public void Sleep() { _sleeping = true; _quietSteps = 0; _velocity = Vector3.zero; _angularVelocity = Vector3.zero; }
        public void WakeUp() { _sleeping = false; _quietSteps = 0; }
        public bool IsSleeping() => _sleeping;
        /// <summary>
        /// In this stub the center of mass resets to zero and the inertia tensor to a fixed one and
        /// identity rotation. Unity instead recomputes both from the attached colliders.
        /// </summary>
        public void ResetCenterOfMass() { centerOfMass = Vector3.zero; }
        public void ResetInertiaTensor() { inertiaTensor = Vector3.one; inertiaTensorRotation = Quaternion.identity; }
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Collider[] cols = GetComponentsInChildren<Collider>();
            Vector3 best = transform.position; float bestD = float.PositiveInfinity;
            foreach (Collider c in cols)
            {
                if (!c.IsLive || c.attachedRigidbody != this) continue;
                Vector3 p = c.ClosestPointOnBounds(position);
                float d = (p - position).sqrMagnitude;
                if (d < bestD) { bestD = d; best = p; }
            }
            return best;
        }
    }

    /// <summary>
    /// A Y capsule that Move() sweeps against the enabled, non-trigger colliders of other objects:
    /// it slides along walls, steps up to stepOffset and reports Below/Sides/Above contacts.
    /// </summary>
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>
        /// Move never reads slopeLimit in this stub, so steep slopes do not stop the controller as
        /// they do in Unity.
        /// </summary>
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool detectCollisions { get; set; } = true;
        /// <summary>
        /// This flag is only stored. Move never pushes the capsule out of colliders it already
        /// overlaps, whereas Unity does when the flag is on.
        /// </summary>
        public bool enableOverlapRecovery { get; set; } = true;
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        public bool isGrounded => (collisionFlags & CollisionFlags.Below) != 0;

        internal override PhysicsShape GetShape() => CapsuleCollider.CapsuleShape(this, center, radius, height, 1);

        public bool SimpleMove(Vector3 speed)
        {
            float dt = Time.deltaTime;
            Vector3 v = new Vector3(speed.x, 0, speed.z);
            float fall = isGrounded ? 0f : velocity.y;
            v.y = fall + Physics.gravity.y * dt;
            Move(v * dt);
            return isGrounded;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            if (!enabled || motion.sqrMagnitude < minMoveDistance * minMoveDistance && motion.y == 0f)
            {
                velocity = Vector3.zero;
                collisionFlags = flags;
                return flags;
            }
            List<Collider> others = new List<Collider>();
            int myLayer = gameObject.layer;
            foreach (Collider c in Physics.LiveColliders())
            {
                if (c == this || c.isTrigger || c.transform.IsChildOf(transform)) continue;
                if (Physics.GetIgnoreLayerCollision(myLayer, c.gameObject.layer) || Physics.GetIgnoreCollision(this, c)) continue;
                others.Add(c);
            }
            var hits = new List<ControllerColliderHit>();
            Vector3 pos = start;
            float skin = Math.Max(0.0001f, skinWidth);

            // Horizontal: the capsule above the step height slides along what it meets (two passes).
            Vector3 horizontal = new Vector3(motion.x, 0, motion.z);
            for (int pass = 0; pass < 3 && horizontal.sqrMagnitude > 1e-12f; pass++)
            {
                PhysicsShape body = StepShape(pos);
                float len = horizontal.magnitude;
                Vector3 dir = horizontal / len;
                if (!SweepNearest(others, body, dir, len + skin, out float d, out Vector3 n, out Vector3 p, out Collider hitCol))
                {
                    pos += horizontal;
                    break;
                }
                float moved = Math.Max(0f, d - skin);
                pos += dir * moved;
                flags |= CollisionFlags.Sides;
                hits.Add(MakeHit(hitCol, p, n, dir, len));
                Vector3 rest = horizontal - dir * moved;
                Vector3 nh = new Vector3(n.x, 0, n.z);
                if (nh.sqrMagnitude < 1e-12f) break;
                nh = nh.normalized;
                horizontal = rest - nh * Vector3.Dot(rest, nh);
            }

            // Vertical: down (with step-up from stepOffset above) or up, landing on what is met.
            bool moved_h = (pos - start).sqrMagnitude > 1e-12f;
            float rise = motion.y <= 0f && moved_h ? stepOffset : 0f;
            float down = rise - motion.y;
            if (down > 0f)
            {
                Vector3 from = pos + Vector3.up * rise;
                if (SweepNearest(others, ShapeAt(from), Vector3.down, down + skin, out float d, out Vector3 n, out Vector3 p, out Collider hitCol))
                {
                    pos = from + Vector3.down * Math.Max(0f, Math.Min(down, d - skin));
                    flags |= CollisionFlags.Below;
                    hits.Add(MakeHit(hitCol, p, n, Vector3.down, down));
                }
                else pos = from + Vector3.down * down;
            }
            else if (down < 0f)
            {
                float up = -down;
                if (SweepNearest(others, ShapeAt(pos), Vector3.up, up + skin, out float d, out Vector3 n, out Vector3 p, out Collider hitCol))
                {
                    pos += Vector3.up * Math.Max(0f, Math.Min(up, d - skin));
                    flags |= CollisionFlags.Above;
                    hits.Add(MakeHit(hitCol, p, n, Vector3.up, up));
                }
                else pos += Vector3.up * up;
            }

            transform.position = pos;
            float dt = Time.deltaTime;
            velocity = dt > 0 ? (pos - start) / dt : Vector3.zero;
            collisionFlags = flags;
            foreach (ControllerColliderHit h in hits) gameObject.SendMessage("OnControllerColliderHit", h, SendMessageOptions.DontRequireReceiver);
            return flags;
        }

        ControllerColliderHit MakeHit(Collider c, Vector3 point, Vector3 normal, Vector3 dir, float length)
            => new ControllerColliderHit { m_Controller = this, m_Collider = c, m_Point = point, m_Normal = normal, m_MoveDirection = dir, m_MoveLength = length };

        PhysicsShape ShapeAt(Vector3 pos) => GetShape().Moved(pos - transform.position);

        PhysicsShape StepShape(Vector3 pos)
        {
            PhysicsShape s = ShapeAt(pos);
            float lift = Math.Min(stepOffset, Math.Max(0f, s.p1.y - s.p0.y));
            s.p0 += Vector3.up * lift;
            return s;
        }

        static bool SweepNearest(List<Collider> others, PhysicsShape body, Vector3 dir, float dist, out float best, out Vector3 normal, out Vector3 point, out Collider hit)
        {
            best = float.PositiveInfinity; normal = Vector3.zero; point = Vector3.zero; hit = null;
            foreach (Collider c in others)
            {
                PhysicsShape s = c.GetShape();
                // Colliders already overlapped at the start do not block (no depenetration here).
                if (s.Sweep(body, dir, dist, out float d, out Vector3 p, out Vector3 n, out bool initial) && !initial && d < best)
                {
                    best = d; normal = n; point = p; hit = c;
                }
            }
            return hit != null;
        }
    }

    public class ControllerColliderHit
    {
        internal CharacterController m_Controller;
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal, m_MoveDirection;
        internal float m_MoveLength;

        public CharacterController controller => m_Controller;
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public Vector3 moveDirection => m_MoveDirection;
        public float moveLength => m_MoveLength;
    }

    /// <summary>
    /// A joint here only holds its settings. It never constrains either body and never breaks at
    /// breakForce or breakTorque, unlike Unity's joints.
    /// </summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public bool enableCollision { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        public float massScale { get; set; } = 1f;
        public float connectedMassScale { get; set; } = 1f;
    }
}
