// Stand-in for UnityEngine.Transform: the parent/child hierarchy and local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using M = UnityEngine.CoreMath;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
        [NonSerialized] internal Vector3 m_LocalPosition;
        [NonSerialized] internal Quaternion m_LocalRotation = M.Identity;
        [NonSerialized] internal Vector3 m_LocalScale = M.V(1, 1, 1);

        protected Transform() { }

        public bool hasChanged { get; set; } = true;
        /// <summary>
        /// hierarchyCapacity in this stub is a stored number that starts at 1, does not grow as
        /// children are added and resizes nothing when set; in Unity it is the capacity of the
        /// hierarchy's internal storage.
        /// </summary>
        public int hierarchyCapacity { get; set; } = 1;
        public int hierarchyCount { get { int n = 1; foreach (var c in m_Children) n += c.hierarchyCount; return n; } }

        void Changed()
        {
            hasChanged = true;
            OnTransformChanged();
        }
        // Subclasses (RectTransform) may react to changes.
        internal virtual void OnTransformChanged() { }

        // --- local
        public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; Changed(); } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = M.Normalize(value); Changed(); } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; Changed(); } }
        public Vector3 localEulerAngles { get => M.ToEuler(m_LocalRotation); set => localRotation = M.Euler(value); }

        // --- world
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : M.Mul(m_Parent.rotation, m_LocalRotation);
            set => localRotation = m_Parent == null ? value : M.Mul(M.Inverse(m_Parent.rotation), value);
        }
        public Vector3 eulerAngles { get => M.ToEuler(rotation); set => rotation = M.Euler(value); }
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : M.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward { get => M.Rotate(rotation, M.V(0, 0, 1)); set => rotation = M.LookRotation(value, M.V(0, 1, 0)); }
        public Vector3 right { get => M.Rotate(rotation, M.V(1, 0, 0)); set => rotation = FromToRotation(M.V(1, 0, 0), value); }
        public Vector3 up { get => M.Rotate(rotation, M.V(0, 1, 0)); set => rotation = FromToRotation(M.V(0, 1, 0), value); }

        static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            from = M.Normalize(from); to = M.Normalize(to);
            float d = M.Dot(from, to);
            if (d > 0.999999f) return M.Identity;
            if (d < -0.999999f)
            {
                var axis = M.Cross(M.V(1, 0, 0), from);
                if (M.Length(axis) < 1e-5f) axis = M.Cross(M.V(0, 1, 0), from);
                return M.AngleAxis(180f, axis);
            }
            var c = M.Cross(from, to);
            return M.Normalize(M.Q(c.x, c.y, c.z, 1 + d));
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.rotation = rotation; this.position = position; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { m_LocalPosition = localPosition; this.localRotation = localRotation; }
        public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation) { position = this.position; rotation = this.rotation; }
        public void GetLocalPositionAndRotation(out Vector3 localPosition, out Quaternion localRotation) { localPosition = m_LocalPosition; localRotation = m_LocalRotation; }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        // --- conversions (exact through the chain of parents)
        public Vector3 TransformPoint(Vector3 p)
        {
            var local = M.Add(m_LocalPosition, M.Rotate(m_LocalRotation, M.Scale(m_LocalScale, p)));
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(M.V(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            return M.InvScale(M.Rotate(M.Inverse(m_LocalRotation), M.Sub(p, m_LocalPosition)), m_LocalScale);
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(M.V(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => M.Rotate(rotation, d);
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(M.V(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => M.Rotate(M.Inverse(rotation), d);
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(M.V(x, y, z));
        public Vector3 TransformVector(Vector3 v)
        {
            var local = M.Rotate(m_LocalRotation, M.Scale(m_LocalScale, v));
            return m_Parent == null ? local : m_Parent.TransformVector(local);
        }
        public Vector3 TransformVector(float x, float y, float z) => TransformVector(M.V(x, y, z));
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (m_Parent != null) v = m_Parent.InverseTransformVector(v);
            return M.InvScale(M.Rotate(M.Inverse(m_LocalRotation), v), m_LocalScale);
        }
        public Vector3 InverseTransformVector(float x, float y, float z) => InverseTransformVector(M.V(x, y, z));

        // --- movement
        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = M.Add(position, relativeTo == Space.World ? translation : TransformDirection(translation));
        }
        public void Translate(float x, float y, float z) => Translate(M.V(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(M.V(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position = M.Add(position, relativeTo != null ? relativeTo.TransformDirection(translation) : translation);
        }
        public void Translate(float x, float y, float z, Transform relativeTo) => Translate(M.V(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = M.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = M.Mul(m_LocalRotation, q);
            else rotation = M.Mul(q, rotation);
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(M.V(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(M.V(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = M.Mul(m_LocalRotation, M.AngleAxis(angle, axis));
            else rotation = M.Mul(M.AngleAxis(angle, axis), rotation);
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = M.AngleAxis(angle, axis);
            position = M.Add(point, M.Rotate(q, M.Sub(position, point)));
            rotation = M.Mul(q, rotation);
        }
        public void RotateAroundLocal(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void LookAt(Transform target) { if (target != null) LookAt(target.position, M.V(0, 1, 0)); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, M.V(0, 1, 0));
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = M.Sub(worldPosition, position);
            if (M.Length(dir) < 1e-6f) return;
            rotation = M.LookRotation(dir, worldUp);
        }

        // --- hierarchy
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        public IEnumerator GetEnumerator() => new List<Transform>(m_Children).GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform a child of itself or its descendant."); return; }
            Vector3 wp = default, ws = default; Quaternion wr = default;
            if (worldPositionStays) { wp = position; wr = rotation; ws = lossyScale; }
            Lifecycle.ChangeActive(gameObject, () =>
            {
                var oldParent = m_Parent;
                if (m_Parent != null) m_Parent.m_Children.Remove(this);
                else SceneRegistry.RemoveRoot(gameObject);
                m_Parent = p;
                if (p != null)
                {
                    p.m_Children.Add(this);
                    SceneRegistry.MoveToScene(gameObject, p.gameObject.m_Scene);
                }
                else SceneRegistry.AddRoot(gameObject, gameObject.m_Scene);
                OnParentChanged(oldParent);
            });
            if (worldPositionStays)
            {
                var ps = p == null ? M.V(1, 1, 1) : p.lossyScale;
                m_LocalScale = M.InvScale(ws, ps);
                rotation = wr;
                position = wp;
            }
            Changed();
        }
        // Subclasses and other components may react to reparenting (e.g. UI canvases).
        internal virtual void OnParentChanged(Transform oldParent) { }

        public bool IsChildOf(Transform p)
        {
            if (p == null) return false;
            for (var t = this; t != null; t = t.m_Parent) if (ReferenceEquals(t, p)) return true;
            return false;
        }
        public void DetachChildren()
        {
            foreach (var c in new List<Transform>(m_Children)) c.SetParent(null, true);
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.m_Parent; if (t == null) return null; continue; }
                Transform found = null;
                foreach (var c in t.m_Children) if (!c.m_Destroyed && c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);

        List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : SceneRegistry.RootList(gameObject);
        public int GetSiblingIndex() { var s = Siblings; return s == null ? 0 : s.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            var s = Siblings;
            if (s == null) return;
            s.Remove(this);
            index = Math.Max(0, Math.Min(index, s.Count));
            s.Insert(index, this);
            OnTransformChanged();
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() { var s = Siblings; SetSiblingIndex(s == null ? 0 : s.Count); }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }
}
