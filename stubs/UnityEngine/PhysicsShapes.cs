// Stand-in for Unity's physics geometry: the convex shapes the Physics queries are computed on.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A convex world-space shape: a capsule core (segment p0-p1 swept by radius; a sphere when
    /// p0 == p1) or an oriented box (center, rotation, half extents).
    /// </summary>
    internal struct PhysicsShape
    {
        public bool isBox;
        public Vector3 p0, p1;
        public float radius;
        public Vector3 center, half;
        public Quaternion rotation;

        public static PhysicsShape Sphere(Vector3 c, float r) => new PhysicsShape { p0 = c, p1 = c, radius = r, center = c, rotation = Quaternion.identity };
        public static PhysicsShape Capsule(Vector3 a, Vector3 b, float r) => new PhysicsShape { p0 = a, p1 = b, radius = r, center = (a + b) * 0.5f, rotation = Quaternion.identity };
        public static PhysicsShape Box(Vector3 c, Vector3 halfExtents, Quaternion rot) => new PhysicsShape { isBox = true, center = c, half = Abs(halfExtents), rotation = rot, p0 = c, p1 = c };

        public PhysicsShape Moved(Vector3 d)
        {
            PhysicsShape s = this;
            s.p0 += d; s.p1 += d; s.center += d;
            return s;
        }

        public static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        /// <summary>World axis-aligned bounds of the shape.</summary>
        public Bounds GetBounds()
        {
            if (!isBox)
            {
                Vector3 r = new Vector3(radius, radius, radius);
                Bounds b = new Bounds();
                b.SetMinMax(Vector3.Min(p0, p1) - r, Vector3.Max(p0, p1) + r);
                return b;
            }
            Vector3 ax = rotation * new Vector3(half.x, 0, 0), ay = rotation * new Vector3(0, half.y, 0), az = rotation * new Vector3(0, 0, half.z);
            Vector3 e = Abs(ax) + Abs(ay) + Abs(az);
            return new Bounds(center, e * 2f);
        }

        /// <summary>Closest point on the core (segment or box solid) to p.</summary>
        public Vector3 CoreClosest(Vector3 p)
        {
            if (!isBox) return ClosestOnSegment(p0, p1, p);
            Vector3 l = Quaternion.Inverse(rotation) * (p - center);
            l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
            return center + rotation * l;
        }

        /// <summary>Closest point on or in the solid shape to p (p itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = CoreClosest(p);
            if (isBox || radius <= 0f) return c;
            Vector3 d = p - c;
            float m = d.magnitude;
            return m <= radius ? p : c + d * (radius / m);
        }

        public bool Contains(Vector3 p) => (CoreClosest(p) - p).sqrMagnitude <= radius * radius + 1e-10f;

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        /// <summary>Closest points between two segments.</summary>
        public static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1e-12f && e < 1e-12f) { c1 = p1; c2 = p2; return; }
            if (a < 1e-12f) { s = 0; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1) { t = 1; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s; c2 = p2 + d2 * t;
        }

        /// <summary>
        /// Distance between the cores of two shapes (closest points pa on a, pb on b); exact for two
        /// capsules, by alternating projection (convex sets) when a box is involved.
        /// </summary>
        public static float CoreDistance(in PhysicsShape a, in PhysicsShape b, out Vector3 pa, out Vector3 pb)
        {
            if (!a.isBox && !b.isBox)
            {
                SegmentSegment(a.p0, a.p1, b.p0, b.p1, out pa, out pb);
                return (pa - pb).magnitude;
            }
            pa = a.isBox ? a.CoreClosest(b.center) : a.CoreClosest(b.CoreClosest(a.center));
            pb = b.CoreClosest(pa);
            for (int i = 0; i < 32; i++)
            {
                Vector3 na = a.CoreClosest(pb);
                Vector3 nb = b.CoreClosest(na);
                bool done = (na - pa).sqrMagnitude < 1e-12f && (nb - pb).sqrMagnitude < 1e-12f;
                pa = na; pb = nb;
                if (done) break;
            }
            return (pa - pb).magnitude;
        }

        /// <summary>Signed gap between the two solids (negative or zero when they overlap).</summary>
        public static float Gap(in PhysicsShape a, in PhysicsShape b, out Vector3 pa, out Vector3 pb)
        {
            return CoreDistance(a, b, out pa, out pb) - a.radius - b.radius;
        }

        public static bool Overlaps(in PhysicsShape a, in PhysicsShape b) => Gap(a, b, out _, out _) <= 1e-5f;

        /// <summary>Ray against the solid; false when the origin is inside or nothing is hit within maxDistance.</summary>
        public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float dist, out Vector3 normal)
        {
            dist = 0; normal = Vector3.zero;
            if (Contains(origin)) return false;
            if (isBox)
            {
                Quaternion inv = Quaternion.Inverse(rotation);
                Vector3 o = inv * (origin - center), d = inv * dir;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                int axis = -1; float sign = 0;
                for (int i = 0; i < 3; i++)
                {
                    float oi = o[i], di = d[i], h = half[i];
                    if (Math.Abs(di) < 1e-12f) { if (oi < -h || oi > h) return false; continue; }
                    float t1 = (-h - oi) / di, t2 = (h - oi) / di;
                    float s = -1f;
                    if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; s = 1f; }
                    if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) return false;
                }
                if (axis < 0 || tmin < 0 || tmin > maxDistance) return false;
                Vector3 n = Vector3.zero; n[axis] = sign;
                dist = tmin; normal = rotation * n;
                return true;
            }
            float best = float.PositiveInfinity;
            if (RaySphere(origin, dir, p0, radius, out float ts)) best = ts;
            if (RaySphere(origin, dir, p1, radius, out ts) && ts < best) best = ts;
            Vector3 axisV = p1 - p0;
            float len2 = axisV.sqrMagnitude;
            if (len2 > 1e-12f)
            {
                // Infinite cylinder around the axis, limited to the segment.
                Vector3 ax = axisV / Mathf.Sqrt(len2);
                Vector3 oc = origin - p0;
                Vector3 dPerp = dir - ax * Vector3.Dot(dir, ax), oPerp = oc - ax * Vector3.Dot(oc, ax);
                float a = dPerp.sqrMagnitude, b = 2f * Vector3.Dot(dPerp, oPerp), c = oPerp.sqrMagnitude - radius * radius;
                float disc = b * b - 4 * a * c;
                if (a > 1e-12f && disc >= 0)
                {
                    float t = (-b - Mathf.Sqrt(disc)) / (2 * a);
                    if (t >= 0)
                    {
                        float along = Vector3.Dot(oc + dir * t, ax);
                        if (along >= 0 && along * along <= len2 && t < best) best = t;
                    }
                }
            }
            if (best > maxDistance || float.IsInfinity(best)) return false;
            dist = best;
            Vector3 hp = origin + dir * best;
            normal = (hp - ClosestOnSegment(p0, p1, hp)).normalized;
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            t = 0;
            if (cc > 0 && b > 0) return false;
            float disc = b * b - cc;
            if (disc < 0) return false;
            t = -b - Mathf.Sqrt(disc);
            if (t < 0) t = 0;
            return true;
        }

        /// <summary>
        /// Sweeps the query shape along dir (unit) up to maxDistance against this shape by
        /// conservative advancement. An initial overlap reports distance 0.
        /// </summary>
        public bool Sweep(in PhysicsShape query, Vector3 dir, float maxDistance, out float dist, out Vector3 point, out Vector3 normal, out bool initialOverlap)
        {
            dist = 0; point = Vector3.zero; normal = -dir; initialOverlap = false;
            float t = 0;
            for (int i = 0; i < 96; i++)
            {
                PhysicsShape q = query.Moved(dir * t);
                float gap = Gap(q, this, out Vector3 pq, out Vector3 ps);
                if (gap <= 1e-4f)
                {
                    if (t == 0f) { initialOverlap = true; return true; }
                    Vector3 n = pq - ps;
                    if (n.sqrMagnitude < 1e-12f) n = -dir;
                    n = n.normalized;
                    dist = t; normal = n; point = ps + n * radius;
                    return true;
                }
                t += gap;
                if (t > maxDistance) return false;
            }
            return false;
        }
    }
}
