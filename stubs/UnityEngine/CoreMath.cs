// Stand-in helper: the few vector/quaternion sums the Transform hierarchy needs, on raw fields.
using System;

namespace UnityEngine
{
    internal static class CoreMath
    {
        public static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);
        public static Vector3 Add(Vector3 a, Vector3 b) => V(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 Sub(Vector3 a, Vector3 b) => V(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 Mul(Vector3 a, float s) => V(a.x * s, a.y * s, a.z * s);
        public static Vector3 Scale(Vector3 a, Vector3 b) => V(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 InvScale(Vector3 a, Vector3 b) => V(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => V(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Length(Vector3 a) => (float)Math.Sqrt(Dot(a, a));
        public static Vector3 Normalize(Vector3 a) { float l = Length(a); return l > 1e-5f ? Mul(a, 1f / l) : V(0, 0, 0); }

        public static Quaternion Q(float x, float y, float z, float w) { var q = new Quaternion(); q.x = x; q.y = y; q.z = z; q.w = w; return q; }
        public static Quaternion Identity => Q(0, 0, 0, 1);

        public static Quaternion Mul(Quaternion a, Quaternion b) => Q(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n < 1e-12f) return Identity;
            return Q(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (n < 1e-12f) return Identity;
            return Q(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        public static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            float x2 = q.x * 2, y2 = q.y * 2, z2 = q.z * 2;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            return V((1 - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                     (xy + wz) * v.x + (1 - (xx + zz)) * v.y + (yz - wx) * v.z,
                     (xz - wy) * v.x + (yz + wx) * v.y + (1 - (xx + yy)) * v.z);
        }

        public static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            axis = Normalize(axis);
            double h = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(h);
            return Q(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
        }

        // Unity's Euler convention: rotate about Z, then X, then Y (q = qy * qx * qz).
        public static Quaternion Euler(Vector3 e)
        {
            double k = Math.PI / 360.0;
            var qx = Q((float)Math.Sin(e.x * k), 0, 0, (float)Math.Cos(e.x * k));
            var qy = Q(0, (float)Math.Sin(e.y * k), 0, (float)Math.Cos(e.y * k));
            var qz = Q(0, 0, (float)Math.Sin(e.z * k), (float)Math.Cos(e.z * k));
            return Mul(Mul(qy, qx), qz);
        }

        public static Vector3 ToEuler(Quaternion q)
        {
            q = Normalize(q);
            float m12 = 2 * (q.y * q.z - q.w * q.x);
            float m02 = 2 * (q.x * q.z + q.w * q.y), m22 = 1 - 2 * (q.x * q.x + q.y * q.y);
            float m10 = 2 * (q.x * q.y + q.w * q.z), m11 = 1 - 2 * (q.x * q.x + q.z * q.z);
            float m00 = 1 - 2 * (q.y * q.y + q.z * q.z), m20 = 2 * (q.x * q.z - q.w * q.y);
            double sx = Math.Max(-1.0, Math.Min(1.0, -m12));
            double x = Math.Asin(sx), y, z;
            if (Math.Abs(sx) < 0.99999)
            {
                y = Math.Atan2(m02, m22);
                z = Math.Atan2(m10, m11);
            }
            else
            {
                y = Math.Atan2(-m20, m00);
                z = 0;
            }
            return V(Deg(x), Deg(y), Deg(z));
        }

        static float Deg(double r)
        {
            float d = (float)(r * 180.0 / Math.PI) % 360f;
            if (d < 0) d += 360f;
            if (d >= 360f - 1e-4f) d = 0f;
            return d;
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            forward = Normalize(forward);
            // A zero forward vector gives identity without any log message. Unity's LookRotation
            // logs that the viewing vector is zero.
            if (Length(forward) < 1e-5f) return Identity;
            Vector3 right = Normalize(Cross(up, forward));
            if (Length(right) < 1e-5f) right = Normalize(Cross(V(1, 0, 0), forward));
            if (Length(right) < 1e-5f) right = Normalize(Cross(V(0, 0, 1), forward));
            Vector3 u = Cross(forward, right);
            // columns: right, u, forward
            float m00 = right.x, m01 = u.x, m02 = forward.x;
            float m10 = right.y, m11 = u.y, m12 = forward.y;
            float m20 = right.z, m21 = u.z, m22 = forward.z;
            float tr = m00 + m11 + m22;
            Quaternion q;
            if (tr > 0)
            {
                float s = (float)Math.Sqrt(tr + 1) * 2;
                q = Q((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2;
                q = Q(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2;
                q = Q((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2;
                q = Q((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }
    }
}
