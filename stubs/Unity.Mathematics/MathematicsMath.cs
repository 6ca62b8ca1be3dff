// Stand-in for Unity.Mathematics: quaternion, float3x3/float4x4, the math function library and the Random struct.
using System;
using Newtonsoft.Json;

namespace Unity.Mathematics
{
    [Serializable]
    public struct quaternion : IEquatable<quaternion>, IFormattable
    {
        public float4 value;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }
        // From an orthonormal rotation matrix.
        public quaternion(float3x3 m)
        {
            UnityEngine.Quaternion q = UnityEngine.Quaternion.FromBasis(m.c0, m.c1, m.c2);
            value = new float4(q.x, q.y, q.z, q.w);
        }

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        // Angles in radians; default order Z, X, Y like UnityEngine.Quaternion.Euler.
        public static quaternion Euler(float3 xyz) => EulerZXY(xyz);
        public static quaternion Euler(float x, float y, float z) => EulerZXY(new float3(x, y, z));
        public static quaternion EulerZXY(float3 xyz) => UnityEngine.Quaternion.Euler(math.degrees(xyz.x), math.degrees(xyz.y), math.degrees(xyz.z));
        public static quaternion EulerZXY(float x, float y, float z) => EulerZXY(new float3(x, y, z));
        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = (float)Math.Sin(angle * 0.5f), c = (float)Math.Cos(angle * 0.5f);
            return new quaternion(new float4(axis * s, c));
        }
        public static quaternion RotateX(float angle) => AxisAngle(new float3(1f, 0f, 0f), angle);
        public static quaternion RotateY(float angle) => AxisAngle(new float3(0f, 1f, 0f), angle);
        public static quaternion RotateZ(float angle) => AxisAngle(new float3(0f, 0f, 1f), angle);
        public static quaternion LookRotation(float3 forward, float3 up) => UnityEngine.Quaternion.LookRotation(forward, up);
        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            // The thresholds apply to the raw vectors, whereas Unity.Mathematics normalizes
            // forward and up first and would return a rotation for short vectors. For example,
            // forward (0,0,1e-4) and up (0,1e-4,0) pass the first test, but their cross product
            // (-1e-8,0,0) has length squared 1e-16, so this stub returns identity.
            if (math.lengthsq(forward) < 1e-12f || math.lengthsq(math.cross(forward, up)) < 1e-12f) return identity;
            return LookRotation(forward, up);
        }

        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => ToString(null, System.Globalization.CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider formatProvider)
            => "quaternion(" + value.x.ToString(format, formatProvider) + "f, " + value.y.ToString(format, formatProvider) + "f, " + value.z.ToString(format, formatProvider) + "f, " + value.w.ToString(format, formatProvider) + "f)";
    }

    [Serializable]
    public struct float3x3 : IEquatable<float3x3>
    {
        public float3 c0, c1, c2;
        public static readonly float3x3 identity = new float3x3(new float3(1f, 0f, 0f), new float3(0f, 1f, 0f), new float3(0f, 0f, 1f));
        public static readonly float3x3 zero = default;

        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public float3x3(quaternion q)
        {
            UnityEngine.Matrix4x4 m = UnityEngine.Matrix4x4.Rotate(q);
            c0 = new float3(m.m00, m.m10, m.m20); c1 = new float3(m.m01, m.m11, m.m21); c2 = new float3(m.m02, m.m12, m.m22);
        }
        public float3 this[int index]
        {
            get { switch (index) { case 0: return c0; case 1: return c1; case 2: return c2; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: c0 = value; break; case 1: c1 = value; break; case 2: c2 = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static float3x3 operator *(float3x3 a, float b) => new float3x3(a.c0 * b, a.c1 * b, a.c2 * b);
        public static float3x3 operator +(float3x3 a, float3x3 b) => new float3x3(a.c0 + b.c0, a.c1 + b.c1, a.c2 + b.c2);
        public bool Equals(float3x3 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2);
        public override bool Equals(object o) => o is float3x3 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2);
    }

    [Serializable]
    public struct float4x4 : IEquatable<float4x4>
    {
        public float4 c0, c1, c2, c3;
        public static readonly float4x4 identity = new float4x4(new float4(1f, 0f, 0f, 0f), new float4(0f, 1f, 0f, 0f), new float4(0f, 0f, 1f, 0f), new float4(0f, 0f, 0f, 1f));
        public static readonly float4x4 zero = default;

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        public float4x4(quaternion rotation, float3 translation)
        {
            float3x3 r = new float3x3(rotation);
            c0 = new float4(r.c0, 0f); c1 = new float4(r.c1, 0f); c2 = new float4(r.c2, 0f); c3 = new float4(translation, 1f);
        }
        public float4 this[int index]
        {
            get { switch (index) { case 0: return c0; case 1: return c1; case 2: return c2; case 3: return c3; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: c0 = value; break; case 1: c1 = value; break; case 2: c2 = value; break; case 3: c3 = value; break; default: throw new IndexOutOfRangeException(); } }
        }

        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale) => UnityEngine.Matrix4x4.TRS(translation, rotation, scale);
        public static float4x4 Translate(float3 vector) => UnityEngine.Matrix4x4.Translate(vector);
        public static float4x4 Scale(float3 scales) => UnityEngine.Matrix4x4.Scale(scales);
        public static float4x4 Scale(float s) => UnityEngine.Matrix4x4.Scale(new UnityEngine.Vector3(s, s, s));

        public static implicit operator float4x4(UnityEngine.Matrix4x4 m) => new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3));
        public static implicit operator UnityEngine.Matrix4x4(float4x4 m) => new UnityEngine.Matrix4x4(m.c0, m.c1, m.c2, m.c3);

        public bool Equals(float4x4 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2) && c3.Equals(o.c3);
        public override bool Equals(object o) => o is float4x4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);
    }

    public static partial class math
    {
        public const float PI = 3.14159265358979323846f;
        public const double PI_DBL = Math.PI;
        public const float E = 2.71828182845904523536f;
        public const float EPSILON = 1.1920928955078125e-7f;
        public const float INFINITY = float.PositiveInfinity;
        public const float FLT_MIN_NORMAL = 1.175494351e-38f;
        public const float TODEGREES = 57.29577951308232f;
        public const float TORADIANS = 0.017453292519943296f;

        public static float3 up() => new float3(0f, 1f, 0f);
        public static float3 down() => new float3(0f, -1f, 0f);
        public static float3 forward() => new float3(0f, 0f, 1f);
        public static float3 back() => new float3(0f, 0f, -1f);
        public static float3 left() => new float3(-1f, 0f, 0f);
        public static float3 right() => new float3(1f, 0f, 0f);

        public static float2 float2(float x, float y) => new float2(x, y);
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
        public static float3 float3(float v) => new float3(v);
        public static float3 float3(float2 xy, float z) => new float3(xy, z);
        public static float4 float4(float x, float y, float z, float w) => new float4(x, y, z, w);
        public static float4 float4(float3 xyz, float w) => new float4(xyz, w);
        public static int2 int2(int x, int y) => new int2(x, y);
        public static int3 int3(int x, int y, int z) => new int3(x, y, z);
        public static quaternion quaternion(float x, float y, float z, float w) => new quaternion(x, y, z, w);

        public static float abs(float x) => Math.Abs(x);
        public static int abs(int x) => Math.Abs(x);
        public static float2 abs(float2 v) => new float2(Math.Abs(v.x), Math.Abs(v.y));
        public static float3 abs(float3 v) => new float3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        public static float4 abs(float4 v) => new float4(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z), Math.Abs(v.w));
        public static int2 abs(int2 v) => new int2(Math.Abs(v.x), Math.Abs(v.y));
        public static int3 abs(int3 v) => new int3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        public static float min(float a, float b) => a < b ? a : b;
        public static int min(int a, int b) => a < b ? a : b;
        public static float2 min(float2 a, float2 b) => new float2(min(a.x, b.x), min(a.y, b.y));
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static float4 min(float4 a, float4 b) => new float4(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z), min(a.w, b.w));
        public static int2 min(int2 a, int2 b) => new int2(min(a.x, b.x), min(a.y, b.y));
        public static int3 min(int3 a, int3 b) => new int3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static float max(float a, float b) => a > b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static float2 max(float2 a, float2 b) => new float2(max(a.x, b.x), max(a.y, b.y));
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
        public static float4 max(float4 a, float4 b) => new float4(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z), max(a.w, b.w));
        public static int2 max(int2 a, int2 b) => new int2(max(a.x, b.x), max(a.y, b.y));
        public static int3 max(int3 a, int3 b) => new int3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
        public static float cmin(float3 v) => min(min(v.x, v.y), v.z);
        public static float cmax(float3 v) => max(max(v.x, v.y), v.z);
        public static float cmin(float2 v) => min(v.x, v.y);
        public static float cmax(float2 v) => max(v.x, v.y);
        public static float csum(float3 v) => v.x + v.y + v.z;
        public static float csum(float2 v) => v.x + v.y;
        public static int csum(int3 v) => v.x + v.y + v.z;

        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
        public static float4 clamp(float4 x, float4 a, float4 b) => max(a, min(b, x));
        public static int2 clamp(int2 x, int2 a, int2 b) => max(a, min(b, x));
        public static int3 clamp(int3 x, int3 a, int3 b) => max(a, min(b, x));
        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float2 saturate(float2 x) => clamp(x, 0f, 1f);
        public static float3 saturate(float3 x) => clamp(x, 0f, 1f);
        public static float4 saturate(float4 x) => clamp(x, 0f, 1f);

        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float2 lerp(float2 a, float2 b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);
        public static float4 lerp(float4 a, float4 b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float3 t) => a + t * (b - a);
        public static float unlerp(float a, float b, float x) => (x - a) / (b - a);
        public static float remap(float a, float b, float c, float d, float x) => lerp(c, d, unlerp(a, b, x));
        public static float smoothstep(float a, float b, float x) { float t = saturate((x - a) / (b - a)); return t * t * (3f - 2f * t); }
        public static float step(float y, float x) => x >= y ? 1f : 0f;
        public static float select(float a, float b, bool c) => c ? b : a;
        public static int select(int a, int b, bool c) => c ? b : a;
        public static float3 select(float3 a, float3 b, bool c) => c ? b : a;
        public static float3 select(float3 a, float3 b, bool3 c) => new float3(c.x ? b.x : a.x, c.y ? b.y : a.y, c.z ? b.z : a.z);
        public static float mad(float a, float b, float c) => a * b + c;
        public static float3 mad(float3 a, float3 b, float3 c) => a * b + c;

        public static bool any(bool2 v) => v.x || v.y;
        public static bool any(bool3 v) => v.x || v.y || v.z;
        public static bool any(bool4 v) => v.x || v.y || v.z || v.w;
        public static bool all(bool2 v) => v.x && v.y;
        public static bool all(bool3 v) => v.x && v.y && v.z;
        public static bool all(bool4 v) => v.x && v.y && v.z && v.w;
        public static bool isnan(float x) => float.IsNaN(x);
        public static bool3 isnan(float3 v) => new bool3(float.IsNaN(v.x), float.IsNaN(v.y), float.IsNaN(v.z));
        public static bool isfinite(float x) => !float.IsNaN(x) && !float.IsInfinity(x);
        public static bool3 isfinite(float3 v) => new bool3(isfinite(v.x), isfinite(v.y), isfinite(v.z));

        public static float sqrt(float x) => (float)Math.Sqrt(x);
        public static float3 sqrt(float3 v) => new float3(sqrt(v.x), sqrt(v.y), sqrt(v.z));
        public static float rsqrt(float x) => 1f / sqrt(x);
        public static float rcp(float x) => 1f / x;
        public static float3 rcp(float3 x) => 1f / x;
        public static float pow(float x, float y) => (float)Math.Pow(x, y);
        public static float exp(float x) => (float)Math.Exp(x);
        public static float exp2(float x) => (float)Math.Pow(2.0, x);
        public static float log(float x) => (float)Math.Log(x);
        public static float log2(float x) => (float)Math.Log(x, 2.0);
        public static float log10(float x) => (float)Math.Log10(x);
        public static float sin(float x) => (float)Math.Sin(x);
        public static float cos(float x) => (float)Math.Cos(x);
        public static float tan(float x) => (float)Math.Tan(x);
        public static float asin(float x) => (float)Math.Asin(x);
        public static float acos(float x) => (float)Math.Acos(x);
        public static float atan(float x) => (float)Math.Atan(x);
        public static float atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static void sincos(float x, out float s, out float c) { s = sin(x); c = cos(x); }
        public static float floor(float x) => (float)Math.Floor(x);
        public static float ceil(float x) => (float)Math.Ceiling(x);
        public static float round(float x) => (float)Math.Round(x);
        public static float trunc(float x) => (float)Math.Truncate(x);
        public static float frac(float x) => x - floor(x);
        public static float2 floor(float2 v) => new float2(floor(v.x), floor(v.y));
        public static float3 floor(float3 v) => new float3(floor(v.x), floor(v.y), floor(v.z));
        public static float3 ceil(float3 v) => new float3(ceil(v.x), ceil(v.y), ceil(v.z));
        public static float3 round(float3 v) => new float3(round(v.x), round(v.y), round(v.z));
        public static float3 frac(float3 v) => new float3(frac(v.x), frac(v.y), frac(v.z));
        public static float sign(float x) => x > 0f ? 1f : x < 0f ? -1f : 0f;
        public static float3 sign(float3 v) => new float3(sign(v.x), sign(v.y), sign(v.z));
        public static float fmod(float x, float y) => x % y;
        public static float radians(float x) => x * TORADIANS;
        public static float3 radians(float3 v) => v * TORADIANS;
        public static float degrees(float x) => x * TODEGREES;
        public static float3 degrees(float3 v) => v * TODEGREES;

        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float dot(quaternion a, quaternion b) => dot(a.value, b.value);
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float length(float2 v) => sqrt(dot(v, v));
        public static float length(float3 v) => sqrt(dot(v, v));
        public static float length(float4 v) => sqrt(dot(v, v));
        public static float lengthsq(float2 v) => dot(v, v);
        public static float lengthsq(float3 v) => dot(v, v);
        public static float lengthsq(float4 v) => dot(v, v);
        public static float distance(float2 a, float2 b) => length(b - a);
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float distancesq(float2 a, float2 b) => lengthsq(b - a);
        public static float distancesq(float3 a, float3 b) => lengthsq(b - a);
        public static float2 normalize(float2 v) => v * rsqrt(dot(v, v));
        public static float3 normalize(float3 v) => v * rsqrt(dot(v, v));
        public static float4 normalize(float4 v) => v * rsqrt(dot(v, v));
        public static float2 normalizesafe(float2 v, float2 defaultvalue = default) { float l = dot(v, v); return l > FLT_MIN_NORMAL ? v * rsqrt(l) : defaultvalue; }
        public static float3 normalizesafe(float3 v, float3 defaultvalue = default) { float l = dot(v, v); return l > FLT_MIN_NORMAL ? v * rsqrt(l) : defaultvalue; }
        public static float3 project(float3 a, float3 ontoB) => dot(a, ontoB) / dot(ontoB, ontoB) * ontoB;
        public static float3 reflect(float3 i, float3 n) => i - 2f * n * dot(i, n);
        public static float angle(quaternion a, quaternion b) { float d = abs(dot(a, b)); return d >= 1f ? 0f : 2f * acos(d); }

        public static quaternion mul(quaternion a, quaternion b) => (UnityEngine.Quaternion)a * (UnityEngine.Quaternion)b;
        public static float3 mul(quaternion q, float3 v) => (UnityEngine.Quaternion)q * (UnityEngine.Vector3)v;
        public static float3 rotate(quaternion q, float3 v) => mul(q, v);
        public static float3 mul(float3x3 m, float3 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z;
        public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => (UnityEngine.Matrix4x4)a * (UnityEngine.Matrix4x4)b;
        public static float3 transform(float4x4 m, float3 p) => (m.c0 * p.x + m.c1 * p.y + m.c2 * p.z + m.c3).xyz;
        public static float3 rotate(float4x4 m, float3 v) => (m.c0 * v.x + m.c1 * v.y + m.c2 * v.z).xyz;
        public static float4x4 inverse(float4x4 m) => UnityEngine.Matrix4x4.Inverse(m);
        /// <summary>
        /// Uses the full general inverse, so the result is correct for any invertible matrix.
        /// Unity.Mathematics' fastinverse assumes a rotation plus translation and gives a different
        /// result for matrices with scale or shear.
        /// </summary>
        public static float4x4 fastinverse(float4x4 m) => UnityEngine.Matrix4x4.Inverse(m);
        public static float4x4 transpose(float4x4 m) => UnityEngine.Matrix4x4.Transpose(m);
        public static quaternion inverse(quaternion q) => UnityEngine.Quaternion.Inverse(q);
        public static quaternion conjugate(quaternion q) => new quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);
        public static quaternion normalize(quaternion q) => new quaternion(normalize(q.value));
        public static quaternion normalizesafe(quaternion q) { float l = dot(q.value, q.value); return l > FLT_MIN_NORMAL ? new quaternion(q.value * rsqrt(l)) : Mathematics.quaternion.identity; }
        public static quaternion nlerp(quaternion a, quaternion b, float t) => UnityEngine.Quaternion.LerpUnclamped(a, b, t);
        public static quaternion slerp(quaternion a, quaternion b, float t) => UnityEngine.Quaternion.SlerpUnclamped(a, b, t);
        public static float3 forward(quaternion q) => mul(q, new float3(0f, 0f, 1f));
        public static float3 up(quaternion q) => mul(q, new float3(0f, 1f, 0f));
        public static float3 right(quaternion q) => mul(q, new float3(1f, 0f, 0f));

        /// <summary>
        /// These hashes use different constants and mixing from Unity.Mathematics' hash functions,
        /// so the same input gives different numbers than in Unity.
        /// </summary>
        public static uint hash(float3 v) { unchecked { return (uint)(v.x.GetHashCode() * 0x9E3779B1 ^ v.y.GetHashCode() * 0x85EBCA77 ^ v.z.GetHashCode() * 0xC2B2AE3D); } }
        public static uint hash(int2 v) { unchecked { return (uint)(v.x * 0x9E3779B1 ^ v.y * 0x85EBCA77); } }
        public static uint hash(int3 v) { unchecked { return (uint)(v.x * 0x9E3779B1 ^ v.y * 0x85EBCA77 ^ v.z * 0xC2B2AE3D); } }
        public static float asfloat(int x) => BitConverter.Int32BitsToSingle(x);
        public static float asfloat(uint x) => BitConverter.Int32BitsToSingle((int)x);
        public static int asint(float x) => BitConverter.SingleToInt32Bits(x);
        public static uint asuint(float x) => (uint)BitConverter.SingleToInt32Bits(x);
        public static int floorlog2(int x) => 31 - System.Numerics.BitOperations.LeadingZeroCount((uint)x);
        public static int ceilpow2(int x) { x -= 1; x |= x >> 1; x |= x >> 2; x |= x >> 4; x |= x >> 8; x |= x >> 16; return x + 1; }
        public static bool ispow2(int x) => x > 0 && (x & (x - 1)) == 0;
    }

    // xorshift32 generator; the seed must not be zero.
    [Serializable]
    public struct Random
    {
        public uint state;

        public Random(uint seed)
        {
            state = seed;
            if (state == 0) throw new ArgumentException("Seed must be non-zero");
            NextState();
        }
        public static Random CreateFromIndex(uint index)
        {
            // The index is mixed differently from Unity.Mathematics, which runs index + 62 through
            // a Wang hash, so the same index seeds a different sequence than in Unity. A hash of
            // zero is replaced by 1 so the constructor does not throw.
            uint h = unchecked((index + 62u) * 0x9E3779B9u);
            h ^= h >> 16; h = unchecked(h * 0x85EBCA6Bu); h ^= h >> 13;
            return new Random(h == 0 ? 1u : h);
        }
        public void InitState(uint seed = 0x6E624EB7u) { this = new Random(seed); }

        uint NextState()
        {
            uint t = state;
            state ^= state << 13; state ^= state >> 17; state ^= state << 5;
            return t;
        }

        public bool NextBool() => (NextState() & 1) == 1;
        public uint NextUInt() => NextState() - 1u;
        public uint NextUInt(uint max) => (uint)((NextState() * (ulong)max) >> 32);
        public uint NextUInt(uint min, uint max) => min + (uint)((NextState() * (ulong)(max - min)) >> 32);
        public int NextInt() => (int)NextState() ^ -2147483648;
        public int NextInt(int max) => (int)((NextState() * (ulong)max) >> 32);
        public int NextInt(int min, int max) => min + (int)((NextState() * (ulong)(uint)(max - min)) >> 32);
        // [0, 1)
        public float NextFloat() => math.asfloat(0x3f800000 | (NextState() >> 9)) - 1f;
        public float NextFloat(float max) => NextFloat() * max;
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;
        public float2 NextFloat2() => new float2(NextFloat(), NextFloat());
        public float2 NextFloat2(float2 min, float2 max) => NextFloat2() * (max - min) + min;
        public float3 NextFloat3() => new float3(NextFloat(), NextFloat(), NextFloat());
        public float3 NextFloat3(float3 max) => NextFloat3() * max;
        public float3 NextFloat3(float3 min, float3 max) => NextFloat3() * (max - min) + min;
        public float2 NextFloat2Direction() { float a = NextFloat() * math.PI * 2f; return new float2(math.cos(a), math.sin(a)); }
        public float3 NextFloat3Direction()
        {
            float z = NextFloat() * 2f - 1f, r = math.sqrt(math.max(1f - z * z, 0f)), a = NextFloat() * math.PI * 2f;
            return new float3(math.cos(a) * r, math.sin(a) * r, z);
        }
        public quaternion NextQuaternionRotation()
        {
            // Here u1 is drawn first and the result keeps whatever sign w has. Unity.Mathematics
            // draws the two angles before u1 and negates the quaternion when w is negative, so the
            // same seed yields a different rotation than in Unity.
            float u1 = NextFloat(), u2 = NextFloat() * math.PI * 2f, u3 = NextFloat() * math.PI * 2f;
            float a = math.sqrt(1f - u1), b = math.sqrt(u1);
            return new quaternion(a * math.sin(u2), a * math.cos(u2), b * math.sin(u3), b * math.cos(u3));
        }
    }
}
