// Stand-in for Bezier Solution: BezierSpline made of BezierPoint children, with real cubic Bezier evaluation.
using System.Collections.Generic;
using UnityEngine;

namespace BezierSolution
{
    /// <summary>An end point of a spline with its two control points, kept in the point's local space.</summary>
    public class BezierPoint : MonoBehaviour
    {
        public enum HandleMode { Free, Aligned, Mirrored }

        public HandleMode handleMode = HandleMode.Mirrored;
        [SerializeField] private Vector3 m_precedingControlPointLocalPosition = Vector3.left;
        [SerializeField] private Vector3 m_followingControlPointLocalPosition = Vector3.right;

        public BezierSpline spline => transform.parent != null ? transform.parent.GetComponent<BezierSpline>() : null;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Vector3 localPosition
        {
            get => transform.localPosition;
            set => transform.localPosition = value;
        }

        public Vector3 precedingControlPointLocalPosition
        {
            get => m_precedingControlPointLocalPosition;
            set
            {
                m_precedingControlPointLocalPosition = value;
                m_followingControlPointLocalPosition = Opposite(value, m_followingControlPointLocalPosition);
            }
        }

        public Vector3 followingControlPointLocalPosition
        {
            get => m_followingControlPointLocalPosition;
            set
            {
                m_followingControlPointLocalPosition = value;
                m_precedingControlPointLocalPosition = Opposite(value, m_precedingControlPointLocalPosition);
            }
        }

        public Vector3 precedingControlPointPosition
        {
            get => transform.TransformPoint(m_precedingControlPointLocalPosition);
            set => precedingControlPointLocalPosition = transform.InverseTransformPoint(value);
        }

        public Vector3 followingControlPointPosition
        {
            get => transform.TransformPoint(m_followingControlPointLocalPosition);
            set => followingControlPointLocalPosition = transform.InverseTransformPoint(value);
        }

        // Keeps the other handle aligned or mirrored through the point, as handleMode asks.
        private Vector3 Opposite(Vector3 changed, Vector3 other)
        {
            if (handleMode == HandleMode.Mirrored) return -changed;
            if (handleMode == HandleMode.Aligned) return -changed.normalized * other.magnitude;
            return other;
        }
    }

    /// <summary>
    /// A chain of cubic Bezier segments: segment i runs from point i to point i+1 with control points
    /// point[i].following and point[i+1].preceding. Normalized t spreads evenly over segments.
    /// </summary>
    public class BezierSpline : MonoBehaviour
    {
        public bool loop;
        /// <summary>
        /// No gizmos are drawn in this stub, unlike Bezier Solution, which draws the spline in the
        /// editor when this is set.
        /// </summary>
        public bool drawGizmos;
        public Color gizmoColor = Color.white;

        private readonly List<BezierPoint> endPoints = new List<BezierPoint>();

        public int Count { get { Refresh(); return endPoints.Count; } }

        public BezierPoint this[int index] { get { Refresh(); return endPoints[index]; } }

        public float length => GetLengthApproximately(0f, 1f);

        /// <summary>Picks up the BezierPoint children, in sibling order.</summary>
        public void Refresh()
        {
            endPoints.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                BezierPoint p = transform.GetChild(i).GetComponent<BezierPoint>();
                if (p != null) endPoints.Add(p);
            }
        }

        public void Initialize(int endPointsCount)
        {
            Refresh();
            for (int i = endPoints.Count; i < endPointsCount; i++) InsertNewPointAt(i);
        }

        public BezierPoint InsertNewPointAt(int index)
        {
            var go = new GameObject("Point");
            go.transform.SetParent(transform, false);
            go.transform.SetSiblingIndex(index);
            BezierPoint p = go.AddComponent<BezierPoint>();
            Refresh();
            return p;
        }

        public int IndexOf(BezierPoint point) { Refresh(); return endPoints.IndexOf(point); }

        private int SegmentCount => endPoints.Count < 2 ? 0 : (loop ? endPoints.Count : endPoints.Count - 1);

        // Maps normalized t to a segment index and the local t inside it.
        private void Locate(float normalizedT, out int segment, out float localT)
        {
            int segments = SegmentCount;
            if (loop)
            {
                normalizedT -= Mathf.Floor(normalizedT);
            }
            else
            {
                normalizedT = Mathf.Clamp01(normalizedT);
            }
            float scaled = normalizedT * segments;
            segment = Mathf.Min((int)scaled, segments - 1);
            localT = scaled - segment;
        }

        private static Vector3 Cubic(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        private static Vector3 CubicDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }

        private void Segment(int i, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            BezierPoint a = endPoints[i];
            BezierPoint b = endPoints[(i + 1) % endPoints.Count];
            p0 = a.position;
            p1 = a.followingControlPointPosition;
            p2 = b.precedingControlPointPosition;
            p3 = b.position;
        }

        public Vector3 GetPoint(float normalizedT)
        {
            Refresh();
            if (endPoints.Count == 0) return transform.position;
            if (endPoints.Count == 1) return endPoints[0].position;
            Locate(normalizedT, out int seg, out float t);
            Segment(seg, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            return Cubic(p0, p1, p2, p3, t);
        }

        public Vector3 GetTangent(float normalizedT)
        {
            Refresh();
            if (endPoints.Count < 2) return transform.forward;
            Locate(normalizedT, out int seg, out float t);
            Segment(seg, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            return CubicDerivative(p0, p1, p2, p3, t);
        }

        public Vector3 GetNormal(float normalizedT)
        {
            Vector3 tangent = GetTangent(normalizedT).normalized;
            Vector3 side = Vector3.Cross(Vector3.up, tangent);
            return side.sqrMagnitude < 1e-8f ? Vector3.up : Vector3.Cross(tangent, side.normalized).normalized;
        }

        /// <summary>Sums the chords of the curve sampled accuracy times per unit of normalized t.</summary>
        public float GetLengthApproximately(float startNormalizedT, float endNormalizedT, float accuracy = 50f)
        {
            Refresh();
            if (endPoints.Count < 2) return 0f;
            if (endNormalizedT < startNormalizedT)
            {
                float tmp = startNormalizedT; startNormalizedT = endNormalizedT; endNormalizedT = tmp;
            }
            int steps = Mathf.Max(1, Mathf.CeilToInt((endNormalizedT - startNormalizedT) * accuracy * SegmentCount));
            float total = 0f;
            Vector3 prev = GetPoint(startNormalizedT);
            for (int i = 1; i <= steps; i++)
            {
                Vector3 p = GetPoint(Mathf.Lerp(startNormalizedT, endNormalizedT, (float)i / steps));
                total += Vector3.Distance(prev, p);
                prev = p;
            }
            return total;
        }

        public Vector3 FindNearestPointTo(Vector3 worldPos, float accuracy = 100f)
        {
            return FindNearestPointTo(worldPos, out _, accuracy);
        }

        /// <summary>Samples the curve accuracy times per segment, then refines around the best sample.</summary>
        public Vector3 FindNearestPointTo(Vector3 worldPos, out float normalizedT, float accuracy = 100f)
        {
            Refresh();
            normalizedT = 0f;
            if (endPoints.Count == 0) return transform.position;
            if (endPoints.Count == 1) return endPoints[0].position;
            int samples = Mathf.Max(2, Mathf.CeilToInt(accuracy * SegmentCount));
            float step = 1f / samples;
            float bestT = 0f;
            float bestDist = float.PositiveInfinity;
            for (int i = 0; i <= samples; i++)
            {
                float t = i * step;
                float d = (GetPoint(t) - worldPos).sqrMagnitude;
                if (d < bestDist) { bestDist = d; bestT = t; }
            }
            float lo = Mathf.Max(0f, bestT - step), hi = Mathf.Min(1f, bestT + step);
            for (int i = 0; i < 20; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if ((GetPoint(m1) - worldPos).sqrMagnitude < (GetPoint(m2) - worldPos).sqrMagnitude) hi = m2;
                else lo = m1;
            }
            float refined = (lo + hi) * 0.5f;
            if ((GetPoint(refined) - worldPos).sqrMagnitude < bestDist) bestT = refined;
            normalizedT = bestT;
            return GetPoint(bestT);
        }

        /// <summary>Moves t forward along the curve by about deltaMovement world units.</summary>
        public Vector3 MoveAlongSpline(ref float normalizedT, float deltaMovement, int accuracy = 3)
        {
            for (int i = 0; i < accuracy; i++)
            {
                float speed = GetTangent(normalizedT).magnitude * Mathf.Max(1, SegmentCount);
                if (speed > 1e-6f) normalizedT += deltaMovement / accuracy / speed;
            }
            if (!loop) normalizedT = Mathf.Clamp01(normalizedT);
            return GetPoint(normalizedT);
        }
    }
}
