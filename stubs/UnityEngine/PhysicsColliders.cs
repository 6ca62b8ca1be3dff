// Stand-in for Unity's colliders: Collider and its kinds, PhysicMaterial; shapes follow the transform.
using System;

namespace UnityEngine
{
    public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness;
        public PhysicMaterialCombine frictionCombine, bounceCombine;
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public class Collider : Component
    {
        bool _enabled = true;
        PhysicMaterial _material;

        static Collider() { Physics.Hook(); }

        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public bool hasModifiableContacts { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        /// <summary>Like Unity, reading material gives this collider its own copy of the shared one.</summary>
        public PhysicMaterial material
        {
            get
            {
                if (_material == null)
                {
                    PhysicMaterial s = sharedMaterial;
                    _material = new PhysicMaterial((s != null ? s.name : "Default") + " (Instance)");
                    if (s != null)
                    {
                        _material.dynamicFriction = s.dynamicFriction; _material.staticFriction = s.staticFriction; _material.bounciness = s.bounciness;
                        _material.frictionCombine = s.frictionCombine; _material.bounceCombine = s.bounceCombine;
                    }
                    sharedMaterial = _material;
                }
                return _material;
            }
            set { _material = value; sharedMaterial = value; }
        }

        public Rigidbody attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody>() : null;
        /// <summary>
        /// The bounds here come from the shape even when the collider is disabled or its object is
        /// inactive, whereas Unity returns empty bounds in that case.
        /// </summary>
        public Bounds bounds => GetShape().GetBounds();

        /// <summary>True when this collider takes part in queries: enabled and on an active object.</summary>
        internal bool IsLive => _enabled && gameObject != null && gameObject.activeInHierarchy;

        internal virtual PhysicsShape GetShape() => PhysicsShape.Box(transform.position, Vector3.zero, transform.rotation);

        public Vector3 ClosestPoint(Vector3 position) => GetShape().ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 dir = ray.direction.normalized;
            if (!GetShape().Raycast(ray.origin, dir, maxDistance, out float d, out Vector3 n)) return false;
            hitInfo = new RaycastHit { point = ray.origin + dir * d, normal = n, distance = d, m_Collider = this };
            return true;
        }

        // Scale helpers shared by the kinds.
        internal Vector3 WorldPoint(Vector3 local) => transform.position + transform.rotation * Vector3.Scale(transform.lossyScale, local);
        internal Vector3 AbsScale => PhysicsShape.Abs(transform.lossyScale);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override PhysicsShape GetShape() => PhysicsShape.Box(WorldPoint(center), Vector3.Scale(size * 0.5f, AbsScale), transform.rotation);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override PhysicsShape GetShape()
        {
            Vector3 s = AbsScale;
            return PhysicsShape.Sphere(WorldPoint(center), Math.Abs(radius) * Math.Max(s.x, Math.Max(s.y, s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;
        internal override PhysicsShape GetShape() => CapsuleShape(this, center, radius, height, direction);

        internal static PhysicsShape CapsuleShape(Collider c, Vector3 center, float radius, float height, int direction)
        {
            Vector3 s = c.AbsScale;
            int a = Mathf.Clamp(direction, 0, 2);
            float axisScale = s[a], radScale = 0f;
            for (int i = 0; i < 3; i++) if (i != a) radScale = Math.Max(radScale, s[i]);
            float r = Math.Abs(radius) * radScale;
            float halfLine = Math.Max(0f, Math.Abs(height) * axisScale * 0.5f - r);
            Vector3 axis = Vector3.zero; axis[a] = 1f;
            Vector3 worldCenter = c.WorldPoint(center);
            Vector3 worldAxis = c.transform.rotation * axis;
            return PhysicsShape.Capsule(worldCenter - worldAxis * halfLine, worldCenter + worldAxis * halfLine, r);
        }
    }

    /// <summary>2D colliders exist for lookups only; the 3D queries never see them.</summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        /// <summary>A point box at the transform plus offset (no 2D shapes here).</summary>
        public Bounds bounds => new Bounds(transform.position + (Vector3)offset, Vector3.zero);
    }
}
