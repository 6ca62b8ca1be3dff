// Stand-in for Unity.Mathematics vector types (float2..4, int2..4, bool2..4); component-wise operators, comparisons give boolN.
// Generated shape: keep edits consistent across the types.
using System;
using Newtonsoft.Json;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool2 : IEquatable<bool2>, IFormattable
    {
        public bool x, y;
        public bool2(bool x, bool y) { this.x = x; this.y = y; }
        public bool2(bool v) { x = v; y = v; }
        /// <summary>
        /// Applies to the indexer of every type here: an index outside the component range always
        /// throws IndexOutOfRangeException in this stub, whereas Unity.Mathematics throws
        /// ArgumentException only when its safety checks are compiled in and otherwise does not
        /// check the index.
        /// </summary>
        public bool this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        /// <summary>
        /// Only a few swizzles are defined in this stub, for example xy, yx, xz, zw and xyz.
        /// Unity.Mathematics defines every combination, including repeated ones such as xx or wzyx.
        /// Code that uses those other swizzles builds against the library but not against this
        /// stub.
        /// </summary>
        [JsonIgnore] public bool2 xy { get => new bool2(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public bool2 yx { get => new bool2(y, x); set { y = value.x; x = value.y; } }
        public static bool2 operator &(bool2 a, bool2 b) => new bool2(a.x & b.x, a.y & b.y);
        public static bool2 operator |(bool2 a, bool2 b) => new bool2(a.x | b.x, a.y | b.y);
        public static bool2 operator ^(bool2 a, bool2 b) => new bool2(a.x ^ b.x, a.y ^ b.y);
        public static bool2 operator ==(bool2 a, bool2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(bool2 a, bool2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !(bool2 a) => new bool2(!a.x, !a.y);
        public static implicit operator bool2(bool v) => new bool2(v);
        public bool Equals(bool2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is bool2 v && Equals(v);
        /// <summary>
        /// HashCode.Combine is seeded per process, so this hash changes from run to run and differs
        /// from the hash-based GetHashCode of Unity.Mathematics. The same holds for every vector
        /// type here, so hash values must not be stored or compared across runs.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => "bool2(" + x + ", " + y + ")";
        public string ToString(string format, IFormatProvider formatProvider) => ToString();
    }

    [Serializable]
    public struct bool3 : IEquatable<bool3>, IFormattable
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
        public bool3(bool v) { x = v; y = v; z = v; }
        public bool3(bool2 xy, bool z) { x = xy.x; y = xy.y; this.z = z; }
        public bool this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        [JsonIgnore] public bool2 xy { get => new bool2(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public bool2 yx { get => new bool2(y, x); set { y = value.x; x = value.y; } }
        [JsonIgnore] public bool2 xz { get => new bool2(x, z); set { x = value.x; z = value.y; } }
        [JsonIgnore] public bool2 yz { get => new bool2(y, z); set { y = value.x; z = value.y; } }
        [JsonIgnore] public bool2 zx { get => new bool2(z, x); set { z = value.x; x = value.y; } }
        [JsonIgnore] public bool3 xyz { get => new bool3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        [JsonIgnore] public bool3 xzy { get => new bool3(x, z, y); set { x = value.x; z = value.y; y = value.z; } }
        [JsonIgnore] public bool3 zyx { get => new bool3(z, y, x); set { z = value.x; y = value.y; x = value.z; } }
        public static bool3 operator &(bool3 a, bool3 b) => new bool3(a.x & b.x, a.y & b.y, a.z & b.z);
        public static bool3 operator |(bool3 a, bool3 b) => new bool3(a.x | b.x, a.y | b.y, a.z | b.z);
        public static bool3 operator ^(bool3 a, bool3 b) => new bool3(a.x ^ b.x, a.y ^ b.y, a.z ^ b.z);
        public static bool3 operator ==(bool3 a, bool3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(bool3 a, bool3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static bool3 operator !(bool3 a) => new bool3(!a.x, !a.y, !a.z);
        public static implicit operator bool3(bool v) => new bool3(v);
        public bool Equals(bool3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is bool3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => "bool3(" + x + ", " + y + ", " + z + ")";
        public string ToString(string format, IFormatProvider formatProvider) => ToString();
    }

    [Serializable]
    public struct bool4 : IEquatable<bool4>, IFormattable
    {
        public bool x, y, z, w;
        public bool4(bool x, bool y, bool z, bool w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public bool4(bool v) { x = v; y = v; z = v; w = v; }
        public bool4(bool3 xyz, bool w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
        public bool4(bool2 xy, bool2 zw) { x = xy.x; y = xy.y; z = zw.x; w = zw.y; }
        public bool this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; case 3: return w; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; case 3: w = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        [JsonIgnore] public bool2 xy { get => new bool2(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public bool2 yx { get => new bool2(y, x); set { y = value.x; x = value.y; } }
        [JsonIgnore] public bool2 xz { get => new bool2(x, z); set { x = value.x; z = value.y; } }
        [JsonIgnore] public bool2 yz { get => new bool2(y, z); set { y = value.x; z = value.y; } }
        [JsonIgnore] public bool2 zx { get => new bool2(z, x); set { z = value.x; x = value.y; } }
        [JsonIgnore] public bool3 xyz { get => new bool3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        [JsonIgnore] public bool3 xzy { get => new bool3(x, z, y); set { x = value.x; z = value.y; y = value.z; } }
        [JsonIgnore] public bool3 zyx { get => new bool3(z, y, x); set { z = value.x; y = value.y; x = value.z; } }
        [JsonIgnore] public bool2 zw { get => new bool2(z, w); set { z = value.x; w = value.y; } }
        [JsonIgnore] public bool2 xw { get => new bool2(x, w); set { x = value.x; w = value.y; } }
        [JsonIgnore] public bool3 xyw { get => new bool3(x, y, w); set { x = value.x; y = value.y; w = value.z; } }
        [JsonIgnore] public bool3 xzw { get => new bool3(x, z, w); set { x = value.x; z = value.y; w = value.z; } }
        [JsonIgnore] public bool3 yzw { get => new bool3(y, z, w); set { y = value.x; z = value.y; w = value.z; } }
        public static bool4 operator &(bool4 a, bool4 b) => new bool4(a.x & b.x, a.y & b.y, a.z & b.z, a.w & b.w);
        public static bool4 operator |(bool4 a, bool4 b) => new bool4(a.x | b.x, a.y | b.y, a.z | b.z, a.w | b.w);
        public static bool4 operator ^(bool4 a, bool4 b) => new bool4(a.x ^ b.x, a.y ^ b.y, a.z ^ b.z, a.w ^ b.w);
        public static bool4 operator ==(bool4 a, bool4 b) => new bool4(a.x == b.x, a.y == b.y, a.z == b.z, a.w == b.w);
        public static bool4 operator !=(bool4 a, bool4 b) => new bool4(a.x != b.x, a.y != b.y, a.z != b.z, a.w != b.w);
        public static bool4 operator !(bool4 a) => new bool4(!a.x, !a.y, !a.z, !a.w);
        public static implicit operator bool4(bool v) => new bool4(v);
        public bool Equals(bool4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is bool4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => "bool4(" + x + ", " + y + ", " + z + ", " + w + ")";
        public string ToString(string format, IFormatProvider formatProvider) => ToString();
    }

    [Serializable]
    public struct float2 : IEquatable<float2>, IFormattable
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public float2(float v) { x = v; y = v; }
        public static readonly float2 zero = default;
        public float this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        [JsonIgnore] public float2 xy { get => new float2(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public float2 yx { get => new float2(y, x); set { y = value.x; x = value.y; } }
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator +(float2 a, float b) => new float2(a.x + b, a.y + b);
        public static float2 operator +(float a, float2 b) => new float2(a + b.x, a + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator -(float2 a, float b) => new float2(a.x - b, a.y - b);
        public static float2 operator -(float a, float2 b) => new float2(a - b.x, a - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);
        public static float2 operator /(float a, float2 b) => new float2(a / b.x, a / b.y);
        public static float2 operator %(float2 a, float2 b) => new float2(a.x % b.x, a.y % b.y);
        public static float2 operator %(float2 a, float b) => new float2(a.x % b, a.y % b);
        public static float2 operator %(float a, float2 b) => new float2(a % b.x, a % b.y);
        public static bool2 operator <(float2 a, float2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator <(float2 a, float b) => new bool2(a.x < b, a.y < b);
        public static bool2 operator <(float a, float2 b) => new bool2(a < b.x, a < b.y);
        public static bool2 operator <=(float2 a, float2 b) => new bool2(a.x <= b.x, a.y <= b.y);
        public static bool2 operator <=(float2 a, float b) => new bool2(a.x <= b, a.y <= b);
        public static bool2 operator <=(float a, float2 b) => new bool2(a <= b.x, a <= b.y);
        public static bool2 operator >(float2 a, float2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator >(float2 a, float b) => new bool2(a.x > b, a.y > b);
        public static bool2 operator >(float a, float2 b) => new bool2(a > b.x, a > b.y);
        public static bool2 operator >=(float2 a, float2 b) => new bool2(a.x >= b.x, a.y >= b.y);
        public static bool2 operator >=(float2 a, float b) => new bool2(a.x >= b, a.y >= b);
        public static bool2 operator >=(float a, float2 b) => new bool2(a >= b.x, a >= b.y);
        /// <summary>
        /// Only vector == vector and vector == scalar forms exist here; the scalar == vector and
        /// scalar != vector forms that Unity.Mathematics also provides are absent in every type, so
        /// `1f == v` does not compile against this stub.
        /// </summary>
        public static bool2 operator ==(float2 a, float2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator ==(float2 a, float b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator !=(float2 a, float2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !=(float2 a, float b) => new bool2(a.x != b, a.y != b);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);
        public static float2 operator +(float2 a) => a;
        public static float2 operator ++(float2 a) => new float2(a.x + 1, a.y + 1);
        public static float2 operator --(float2 a) => new float2(a.x - 1, a.y - 1);
        public static implicit operator float2(float v) => new float2(v);
        public static implicit operator float2(int2 v) => new float2(v.x, v.y);
        public static implicit operator float2(int v) => new float2(v);
        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);
        public bool Equals(float2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is float2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        /// <summary>
        /// Formats with the invariant culture, so 1.5 always prints as "1.5f". Unity.Mathematics
        /// formats with the current culture here, which can give "1,5f" under a comma-decimal
        /// culture. The float3 and float4 ToString overloads, and the int types, follow the same
        /// pattern.
        /// </summary>
        public override string ToString() => ToString(null, System.Globalization.CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider formatProvider) => "float2(" + x.ToString(format, formatProvider) + "f, " + y.ToString(format, formatProvider) + "f)";
    }

    [Serializable]
    public struct float3 : IEquatable<float3>, IFormattable
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = v; y = v; z = v; }
        public float3(float2 xy, float z) { x = xy.x; y = xy.y; this.z = z; }
        public static readonly float3 zero = default;
        public float this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        [JsonIgnore] public float2 xy { get => new float2(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public float2 yx { get => new float2(y, x); set { y = value.x; x = value.y; } }
        [JsonIgnore] public float2 xz { get => new float2(x, z); set { x = value.x; z = value.y; } }
        [JsonIgnore] public float2 yz { get => new float2(y, z); set { y = value.x; z = value.y; } }
        [JsonIgnore] public float2 zx { get => new float2(z, x); set { z = value.x; x = value.y; } }
        [JsonIgnore] public float3 xyz { get => new float3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        [JsonIgnore] public float3 xzy { get => new float3(x, z, y); set { x = value.x; z = value.y; y = value.z; } }
        [JsonIgnore] public float3 zyx { get => new float3(z, y, x); set { z = value.x; y = value.y; x = value.z; } }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);
        public static float3 operator +(float a, float3 b) => new float3(a + b.x, a + b.y, a + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a, float b) => new float3(a.x - b, a.y - b, a.z - b);
        public static float3 operator -(float a, float3 b) => new float3(a - b.x, a - b.y, a - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator /(float a, float3 b) => new float3(a / b.x, a / b.y, a / b.z);
        public static float3 operator %(float3 a, float3 b) => new float3(a.x % b.x, a.y % b.y, a.z % b.z);
        public static float3 operator %(float3 a, float b) => new float3(a.x % b, a.y % b, a.z % b);
        public static float3 operator %(float a, float3 b) => new float3(a % b.x, a % b.y, a % b.z);
        public static bool3 operator <(float3 a, float3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator <(float3 a, float b) => new bool3(a.x < b, a.y < b, a.z < b);
        public static bool3 operator <(float a, float3 b) => new bool3(a < b.x, a < b.y, a < b.z);
        public static bool3 operator <=(float3 a, float3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator <=(float3 a, float b) => new bool3(a.x <= b, a.y <= b, a.z <= b);
        public static bool3 operator <=(float a, float3 b) => new bool3(a <= b.x, a <= b.y, a <= b.z);
        public static bool3 operator >(float3 a, float3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator >(float3 a, float b) => new bool3(a.x > b, a.y > b, a.z > b);
        public static bool3 operator >(float a, float3 b) => new bool3(a > b.x, a > b.y, a > b.z);
        public static bool3 operator >=(float3 a, float3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static bool3 operator >=(float3 a, float b) => new bool3(a.x >= b, a.y >= b, a.z >= b);
        public static bool3 operator >=(float a, float3 b) => new bool3(a >= b.x, a >= b.y, a >= b.z);
        public static bool3 operator ==(float3 a, float3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator ==(float3 a, float b) => new bool3(a.x == b, a.y == b, a.z == b);
        public static bool3 operator !=(float3 a, float3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static bool3 operator !=(float3 a, float b) => new bool3(a.x != b, a.y != b, a.z != b);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator +(float3 a) => a;
        public static float3 operator ++(float3 a) => new float3(a.x + 1, a.y + 1, a.z + 1);
        public static float3 operator --(float3 a) => new float3(a.x - 1, a.y - 1, a.z - 1);
        public static implicit operator float3(float v) => new float3(v);
        public static implicit operator float3(int3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator float3(int v) => new float3(v);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => ToString(null, System.Globalization.CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider formatProvider) => "float3(" + x.ToString(format, formatProvider) + "f, " + y.ToString(format, formatProvider) + "f, " + z.ToString(format, formatProvider) + "f)";
    }

    [Serializable]
    public struct float4 : IEquatable<float4>, IFormattable
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float v) { x = v; y = v; z = v; w = v; }
        public float4(float3 xyz, float w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
        public float4(float2 xy, float2 zw) { x = xy.x; y = xy.y; z = zw.x; w = zw.y; }
        public static readonly float4 zero = default;
        public float this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; case 3: return w; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; case 3: w = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        [JsonIgnore] public float2 xy { get => new float2(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public float2 yx { get => new float2(y, x); set { y = value.x; x = value.y; } }
        [JsonIgnore] public float2 xz { get => new float2(x, z); set { x = value.x; z = value.y; } }
        [JsonIgnore] public float2 yz { get => new float2(y, z); set { y = value.x; z = value.y; } }
        [JsonIgnore] public float2 zx { get => new float2(z, x); set { z = value.x; x = value.y; } }
        [JsonIgnore] public float3 xyz { get => new float3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        [JsonIgnore] public float3 xzy { get => new float3(x, z, y); set { x = value.x; z = value.y; y = value.z; } }
        [JsonIgnore] public float3 zyx { get => new float3(z, y, x); set { z = value.x; y = value.y; x = value.z; } }
        [JsonIgnore] public float2 zw { get => new float2(z, w); set { z = value.x; w = value.y; } }
        [JsonIgnore] public float2 xw { get => new float2(x, w); set { x = value.x; w = value.y; } }
        [JsonIgnore] public float3 xyw { get => new float3(x, y, w); set { x = value.x; y = value.y; w = value.z; } }
        [JsonIgnore] public float3 xzw { get => new float3(x, z, w); set { x = value.x; z = value.y; w = value.z; } }
        [JsonIgnore] public float3 yzw { get => new float3(y, z, w); set { y = value.x; z = value.y; w = value.z; } }
        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator +(float4 a, float b) => new float4(a.x + b, a.y + b, a.z + b, a.w + b);
        public static float4 operator +(float a, float4 b) => new float4(a + b.x, a + b.y, a + b.z, a + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator -(float4 a, float b) => new float4(a.x - b, a.y - b, a.z - b, a.w - b);
        public static float4 operator -(float a, float4 b) => new float4(a - b.x, a - b.y, a - b.z, a - b.w);
        public static float4 operator *(float4 a, float4 b) => new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
        public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
        public static float4 operator *(float a, float4 b) => new float4(a * b.x, a * b.y, a * b.z, a * b.w);
        public static float4 operator /(float4 a, float4 b) => new float4(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w);
        public static float4 operator /(float4 a, float b) => new float4(a.x / b, a.y / b, a.z / b, a.w / b);
        public static float4 operator /(float a, float4 b) => new float4(a / b.x, a / b.y, a / b.z, a / b.w);
        public static float4 operator %(float4 a, float4 b) => new float4(a.x % b.x, a.y % b.y, a.z % b.z, a.w % b.w);
        public static float4 operator %(float4 a, float b) => new float4(a.x % b, a.y % b, a.z % b, a.w % b);
        public static float4 operator %(float a, float4 b) => new float4(a % b.x, a % b.y, a % b.z, a % b.w);
        public static bool4 operator <(float4 a, float4 b) => new bool4(a.x < b.x, a.y < b.y, a.z < b.z, a.w < b.w);
        public static bool4 operator <(float4 a, float b) => new bool4(a.x < b, a.y < b, a.z < b, a.w < b);
        public static bool4 operator <(float a, float4 b) => new bool4(a < b.x, a < b.y, a < b.z, a < b.w);
        public static bool4 operator <=(float4 a, float4 b) => new bool4(a.x <= b.x, a.y <= b.y, a.z <= b.z, a.w <= b.w);
        public static bool4 operator <=(float4 a, float b) => new bool4(a.x <= b, a.y <= b, a.z <= b, a.w <= b);
        public static bool4 operator <=(float a, float4 b) => new bool4(a <= b.x, a <= b.y, a <= b.z, a <= b.w);
        public static bool4 operator >(float4 a, float4 b) => new bool4(a.x > b.x, a.y > b.y, a.z > b.z, a.w > b.w);
        public static bool4 operator >(float4 a, float b) => new bool4(a.x > b, a.y > b, a.z > b, a.w > b);
        public static bool4 operator >(float a, float4 b) => new bool4(a > b.x, a > b.y, a > b.z, a > b.w);
        public static bool4 operator >=(float4 a, float4 b) => new bool4(a.x >= b.x, a.y >= b.y, a.z >= b.z, a.w >= b.w);
        public static bool4 operator >=(float4 a, float b) => new bool4(a.x >= b, a.y >= b, a.z >= b, a.w >= b);
        public static bool4 operator >=(float a, float4 b) => new bool4(a >= b.x, a >= b.y, a >= b.z, a >= b.w);
        public static bool4 operator ==(float4 a, float4 b) => new bool4(a.x == b.x, a.y == b.y, a.z == b.z, a.w == b.w);
        public static bool4 operator ==(float4 a, float b) => new bool4(a.x == b, a.y == b, a.z == b, a.w == b);
        public static bool4 operator !=(float4 a, float4 b) => new bool4(a.x != b.x, a.y != b.y, a.z != b.z, a.w != b.w);
        public static bool4 operator !=(float4 a, float b) => new bool4(a.x != b, a.y != b, a.z != b, a.w != b);
        public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);
        public static float4 operator +(float4 a) => a;
        public static float4 operator ++(float4 a) => new float4(a.x + 1, a.y + 1, a.z + 1, a.w + 1);
        public static float4 operator --(float4 a) => new float4(a.x - 1, a.y - 1, a.z - 1, a.w - 1);
        public static implicit operator float4(float v) => new float4(v);
        public static implicit operator float4(int4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator float4(int v) => new float4(v);
        public static implicit operator float4(UnityEngine.Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator UnityEngine.Vector4(float4 v) => new UnityEngine.Vector4(v.x, v.y, v.z, v.w);
        public bool Equals(float4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is float4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => ToString(null, System.Globalization.CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider formatProvider) => "float4(" + x.ToString(format, formatProvider) + "f, " + y.ToString(format, formatProvider) + "f, " + z.ToString(format, formatProvider) + "f, " + w.ToString(format, formatProvider) + "f)";
    }

    [Serializable]
    public struct int2 : IEquatable<int2>, IFormattable
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
        public int2(int v) { x = v; y = v; }
        public static readonly int2 zero = default;
        public int this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        [JsonIgnore] public int2 xy { get => new int2(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public int2 yx { get => new int2(y, x); set { y = value.x; x = value.y; } }
        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator +(int2 a, int b) => new int2(a.x + b, a.y + b);
        public static int2 operator +(int a, int2 b) => new int2(a + b.x, a + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static int2 operator -(int2 a, int b) => new int2(a.x - b, a.y - b);
        public static int2 operator -(int a, int2 b) => new int2(a - b.x, a - b.y);
        public static int2 operator *(int2 a, int2 b) => new int2(a.x * b.x, a.y * b.y);
        public static int2 operator *(int2 a, int b) => new int2(a.x * b, a.y * b);
        public static int2 operator *(int a, int2 b) => new int2(a * b.x, a * b.y);
        public static int2 operator /(int2 a, int2 b) => new int2(a.x / b.x, a.y / b.y);
        public static int2 operator /(int2 a, int b) => new int2(a.x / b, a.y / b);
        public static int2 operator /(int a, int2 b) => new int2(a / b.x, a / b.y);
        public static int2 operator %(int2 a, int2 b) => new int2(a.x % b.x, a.y % b.y);
        public static int2 operator %(int2 a, int b) => new int2(a.x % b, a.y % b);
        public static int2 operator %(int a, int2 b) => new int2(a % b.x, a % b.y);
        public static bool2 operator <(int2 a, int2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator <(int2 a, int b) => new bool2(a.x < b, a.y < b);
        public static bool2 operator <(int a, int2 b) => new bool2(a < b.x, a < b.y);
        public static bool2 operator <=(int2 a, int2 b) => new bool2(a.x <= b.x, a.y <= b.y);
        public static bool2 operator <=(int2 a, int b) => new bool2(a.x <= b, a.y <= b);
        public static bool2 operator <=(int a, int2 b) => new bool2(a <= b.x, a <= b.y);
        public static bool2 operator >(int2 a, int2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator >(int2 a, int b) => new bool2(a.x > b, a.y > b);
        public static bool2 operator >(int a, int2 b) => new bool2(a > b.x, a > b.y);
        public static bool2 operator >=(int2 a, int2 b) => new bool2(a.x >= b.x, a.y >= b.y);
        public static bool2 operator >=(int2 a, int b) => new bool2(a.x >= b, a.y >= b);
        public static bool2 operator >=(int a, int2 b) => new bool2(a >= b.x, a >= b.y);
        public static bool2 operator ==(int2 a, int2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator ==(int2 a, int b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator !=(int2 a, int2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !=(int2 a, int b) => new bool2(a.x != b, a.y != b);
        public static int2 operator -(int2 a) => new int2(-a.x, -a.y);
        public static int2 operator +(int2 a) => a;
        public static int2 operator ++(int2 a) => new int2(a.x + 1, a.y + 1);
        public static int2 operator --(int2 a) => new int2(a.x - 1, a.y - 1);
        public static implicit operator int2(int v) => new int2(v);
        public static explicit operator int2(float2 v) => new int2((int)v.x, (int)v.y);
        public static explicit operator int2(float v) => new int2((int)v);
        public static implicit operator int2(UnityEngine.Vector2Int v) => new int2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2Int(int2 v) => new UnityEngine.Vector2Int(v.x, v.y);
        public bool Equals(int2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is int2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => ToString(null, System.Globalization.CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider formatProvider) => "int2(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ")";
    }

    [Serializable]
    public struct int3 : IEquatable<int3>, IFormattable
    {
        public int x, y, z;
        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public int3(int v) { x = v; y = v; z = v; }
        public int3(int2 xy, int z) { x = xy.x; y = xy.y; this.z = z; }
        public static readonly int3 zero = default;
        public int this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        [JsonIgnore] public int2 xy { get => new int2(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public int2 yx { get => new int2(y, x); set { y = value.x; x = value.y; } }
        [JsonIgnore] public int2 xz { get => new int2(x, z); set { x = value.x; z = value.y; } }
        [JsonIgnore] public int2 yz { get => new int2(y, z); set { y = value.x; z = value.y; } }
        [JsonIgnore] public int2 zx { get => new int2(z, x); set { z = value.x; x = value.y; } }
        [JsonIgnore] public int3 xyz { get => new int3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        [JsonIgnore] public int3 xzy { get => new int3(x, z, y); set { x = value.x; z = value.y; y = value.z; } }
        [JsonIgnore] public int3 zyx { get => new int3(z, y, x); set { z = value.x; y = value.y; x = value.z; } }
        public static int3 operator +(int3 a, int3 b) => new int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static int3 operator +(int3 a, int b) => new int3(a.x + b, a.y + b, a.z + b);
        public static int3 operator +(int a, int3 b) => new int3(a + b.x, a + b.y, a + b.z);
        public static int3 operator -(int3 a, int3 b) => new int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static int3 operator -(int3 a, int b) => new int3(a.x - b, a.y - b, a.z - b);
        public static int3 operator -(int a, int3 b) => new int3(a - b.x, a - b.y, a - b.z);
        public static int3 operator *(int3 a, int3 b) => new int3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static int3 operator *(int3 a, int b) => new int3(a.x * b, a.y * b, a.z * b);
        public static int3 operator *(int a, int3 b) => new int3(a * b.x, a * b.y, a * b.z);
        public static int3 operator /(int3 a, int3 b) => new int3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static int3 operator /(int3 a, int b) => new int3(a.x / b, a.y / b, a.z / b);
        public static int3 operator /(int a, int3 b) => new int3(a / b.x, a / b.y, a / b.z);
        public static int3 operator %(int3 a, int3 b) => new int3(a.x % b.x, a.y % b.y, a.z % b.z);
        public static int3 operator %(int3 a, int b) => new int3(a.x % b, a.y % b, a.z % b);
        public static int3 operator %(int a, int3 b) => new int3(a % b.x, a % b.y, a % b.z);
        public static bool3 operator <(int3 a, int3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator <(int3 a, int b) => new bool3(a.x < b, a.y < b, a.z < b);
        public static bool3 operator <(int a, int3 b) => new bool3(a < b.x, a < b.y, a < b.z);
        public static bool3 operator <=(int3 a, int3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator <=(int3 a, int b) => new bool3(a.x <= b, a.y <= b, a.z <= b);
        public static bool3 operator <=(int a, int3 b) => new bool3(a <= b.x, a <= b.y, a <= b.z);
        public static bool3 operator >(int3 a, int3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator >(int3 a, int b) => new bool3(a.x > b, a.y > b, a.z > b);
        public static bool3 operator >(int a, int3 b) => new bool3(a > b.x, a > b.y, a > b.z);
        public static bool3 operator >=(int3 a, int3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static bool3 operator >=(int3 a, int b) => new bool3(a.x >= b, a.y >= b, a.z >= b);
        public static bool3 operator >=(int a, int3 b) => new bool3(a >= b.x, a >= b.y, a >= b.z);
        public static bool3 operator ==(int3 a, int3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator ==(int3 a, int b) => new bool3(a.x == b, a.y == b, a.z == b);
        public static bool3 operator !=(int3 a, int3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static bool3 operator !=(int3 a, int b) => new bool3(a.x != b, a.y != b, a.z != b);
        public static int3 operator -(int3 a) => new int3(-a.x, -a.y, -a.z);
        public static int3 operator +(int3 a) => a;
        public static int3 operator ++(int3 a) => new int3(a.x + 1, a.y + 1, a.z + 1);
        public static int3 operator --(int3 a) => new int3(a.x - 1, a.y - 1, a.z - 1);
        public static implicit operator int3(int v) => new int3(v);
        public static explicit operator int3(float3 v) => new int3((int)v.x, (int)v.y, (int)v.z);
        public static explicit operator int3(float v) => new int3((int)v);
        public static implicit operator int3(UnityEngine.Vector3Int v) => new int3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3Int(int3 v) => new UnityEngine.Vector3Int(v.x, v.y, v.z);
        public bool Equals(int3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is int3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => ToString(null, System.Globalization.CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider formatProvider) => "int3(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ", " + z.ToString(format, formatProvider) + ")";
    }

    [Serializable]
    public struct int4 : IEquatable<int4>, IFormattable
    {
        public int x, y, z, w;
        public int4(int x, int y, int z, int w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public int4(int v) { x = v; y = v; z = v; w = v; }
        public int4(int3 xyz, int w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
        public int4(int2 xy, int2 zw) { x = xy.x; y = xy.y; z = zw.x; w = zw.y; }
        public static readonly int4 zero = default;
        public int this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; case 3: return w; default: throw new IndexOutOfRangeException(); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; case 3: w = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        [JsonIgnore] public int2 xy { get => new int2(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public int2 yx { get => new int2(y, x); set { y = value.x; x = value.y; } }
        [JsonIgnore] public int2 xz { get => new int2(x, z); set { x = value.x; z = value.y; } }
        [JsonIgnore] public int2 yz { get => new int2(y, z); set { y = value.x; z = value.y; } }
        [JsonIgnore] public int2 zx { get => new int2(z, x); set { z = value.x; x = value.y; } }
        [JsonIgnore] public int3 xyz { get => new int3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        [JsonIgnore] public int3 xzy { get => new int3(x, z, y); set { x = value.x; z = value.y; y = value.z; } }
        [JsonIgnore] public int3 zyx { get => new int3(z, y, x); set { z = value.x; y = value.y; x = value.z; } }
        [JsonIgnore] public int2 zw { get => new int2(z, w); set { z = value.x; w = value.y; } }
        [JsonIgnore] public int2 xw { get => new int2(x, w); set { x = value.x; w = value.y; } }
        [JsonIgnore] public int3 xyw { get => new int3(x, y, w); set { x = value.x; y = value.y; w = value.z; } }
        [JsonIgnore] public int3 xzw { get => new int3(x, z, w); set { x = value.x; z = value.y; w = value.z; } }
        [JsonIgnore] public int3 yzw { get => new int3(y, z, w); set { y = value.x; z = value.y; w = value.z; } }
        public static int4 operator +(int4 a, int4 b) => new int4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static int4 operator +(int4 a, int b) => new int4(a.x + b, a.y + b, a.z + b, a.w + b);
        public static int4 operator +(int a, int4 b) => new int4(a + b.x, a + b.y, a + b.z, a + b.w);
        public static int4 operator -(int4 a, int4 b) => new int4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static int4 operator -(int4 a, int b) => new int4(a.x - b, a.y - b, a.z - b, a.w - b);
        public static int4 operator -(int a, int4 b) => new int4(a - b.x, a - b.y, a - b.z, a - b.w);
        public static int4 operator *(int4 a, int4 b) => new int4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
        public static int4 operator *(int4 a, int b) => new int4(a.x * b, a.y * b, a.z * b, a.w * b);
        public static int4 operator *(int a, int4 b) => new int4(a * b.x, a * b.y, a * b.z, a * b.w);
        public static int4 operator /(int4 a, int4 b) => new int4(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w);
        public static int4 operator /(int4 a, int b) => new int4(a.x / b, a.y / b, a.z / b, a.w / b);
        public static int4 operator /(int a, int4 b) => new int4(a / b.x, a / b.y, a / b.z, a / b.w);
        public static int4 operator %(int4 a, int4 b) => new int4(a.x % b.x, a.y % b.y, a.z % b.z, a.w % b.w);
        public static int4 operator %(int4 a, int b) => new int4(a.x % b, a.y % b, a.z % b, a.w % b);
        public static int4 operator %(int a, int4 b) => new int4(a % b.x, a % b.y, a % b.z, a % b.w);
        public static bool4 operator <(int4 a, int4 b) => new bool4(a.x < b.x, a.y < b.y, a.z < b.z, a.w < b.w);
        public static bool4 operator <(int4 a, int b) => new bool4(a.x < b, a.y < b, a.z < b, a.w < b);
        public static bool4 operator <(int a, int4 b) => new bool4(a < b.x, a < b.y, a < b.z, a < b.w);
        public static bool4 operator <=(int4 a, int4 b) => new bool4(a.x <= b.x, a.y <= b.y, a.z <= b.z, a.w <= b.w);
        public static bool4 operator <=(int4 a, int b) => new bool4(a.x <= b, a.y <= b, a.z <= b, a.w <= b);
        public static bool4 operator <=(int a, int4 b) => new bool4(a <= b.x, a <= b.y, a <= b.z, a <= b.w);
        public static bool4 operator >(int4 a, int4 b) => new bool4(a.x > b.x, a.y > b.y, a.z > b.z, a.w > b.w);
        public static bool4 operator >(int4 a, int b) => new bool4(a.x > b, a.y > b, a.z > b, a.w > b);
        public static bool4 operator >(int a, int4 b) => new bool4(a > b.x, a > b.y, a > b.z, a > b.w);
        public static bool4 operator >=(int4 a, int4 b) => new bool4(a.x >= b.x, a.y >= b.y, a.z >= b.z, a.w >= b.w);
        public static bool4 operator >=(int4 a, int b) => new bool4(a.x >= b, a.y >= b, a.z >= b, a.w >= b);
        public static bool4 operator >=(int a, int4 b) => new bool4(a >= b.x, a >= b.y, a >= b.z, a >= b.w);
        public static bool4 operator ==(int4 a, int4 b) => new bool4(a.x == b.x, a.y == b.y, a.z == b.z, a.w == b.w);
        public static bool4 operator ==(int4 a, int b) => new bool4(a.x == b, a.y == b, a.z == b, a.w == b);
        public static bool4 operator !=(int4 a, int4 b) => new bool4(a.x != b.x, a.y != b.y, a.z != b.z, a.w != b.w);
        public static bool4 operator !=(int4 a, int b) => new bool4(a.x != b, a.y != b, a.z != b, a.w != b);
        public static int4 operator -(int4 a) => new int4(-a.x, -a.y, -a.z, -a.w);
        public static int4 operator +(int4 a) => a;
        public static int4 operator ++(int4 a) => new int4(a.x + 1, a.y + 1, a.z + 1, a.w + 1);
        public static int4 operator --(int4 a) => new int4(a.x - 1, a.y - 1, a.z - 1, a.w - 1);
        public static implicit operator int4(int v) => new int4(v);
        public static explicit operator int4(float4 v) => new int4((int)v.x, (int)v.y, (int)v.z, (int)v.w);
        public static explicit operator int4(float v) => new int4((int)v);
        public bool Equals(int4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is int4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => ToString(null, System.Globalization.CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider formatProvider) => "int4(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ", " + z.ToString(format, formatProvider) + ", " + w.ToString(format, formatProvider) + ")";
    }
}
