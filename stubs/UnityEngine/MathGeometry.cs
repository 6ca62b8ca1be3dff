// Stand-in for Unity's geometry value types: Rect, RectInt, Bounds, BoundsInt, Ray, Ray2D, Plane, GeometryUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>, IFormattable
    {
        // Stored as position + size like Unity; properties below derive min/max/center.
        [JsonProperty("x")] float m_XMin;
        [JsonProperty("y")] float m_YMin;
        [JsonProperty("width")] float m_Width;
        [JsonProperty("height")] float m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
        public Rect(Vector2 position, Vector2 size) { m_XMin = position.x; m_YMin = position.y; m_Width = size.x; m_Height = size.y; }
        public Rect(Rect source) { this = source; }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        public void Set(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

        [JsonIgnore] public float x { get => m_XMin; set => m_XMin = value; }
        [JsonIgnore] public float y { get => m_YMin; set => m_YMin = value; }
        [JsonIgnore] public float width { get => m_Width; set => m_Width = value; }
        [JsonIgnore] public float height { get => m_Height; set => m_Height = value; }
        [JsonIgnore] public Vector2 position { get => new Vector2(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }
        [JsonIgnore] public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
        [JsonIgnore] public Vector2 center { get => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; } }
        [JsonIgnore] public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        [JsonIgnore] public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
        /// <summary>
        /// Here xMin and yMin give the smaller edge and xMax and yMax the larger one, so a rect
        /// with negative width or height reads as normalized. In Unity, xMin returns x as stored
        /// and xMax returns x + width. So min, max, Contains and Overlaps differ from Unity for
        /// such rects.
        /// </summary>
        [JsonIgnore] public float xMin { get => Math.Min(m_XMin, m_XMin + m_Width); set { float oldxmax = xMax; m_XMin = value; m_Width = oldxmax - m_XMin; } }
        [JsonIgnore] public float yMin { get => Math.Min(m_YMin, m_YMin + m_Height); set { float oldymax = yMax; m_YMin = value; m_Height = oldymax - m_YMin; } }
        [JsonIgnore] public float xMax { get => Math.Max(m_XMin, m_XMin + m_Width); set => m_Width = value - m_XMin; }
        [JsonIgnore] public float yMax { get => Math.Max(m_YMin, m_YMin + m_Height); set => m_Height = value - m_YMin; }

        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point) => Contains((Vector2)point);
        /// <summary>
        /// allowInverse is ignored in this stub. Unity swaps the edges of a rect with negative size
        /// only when allowInverse is true. Here the normalized xMin and xMax getters make every
        /// call act as if it were true.
        /// </summary>
        public bool Contains(Vector3 point, bool allowInverse) => Contains((Vector2)point);
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        /// <summary>
        /// allowInverse is ignored here as well, and the test always runs on the normalized edges,
        /// unlike Unity, which orders the edges only when it is true.
        /// </summary>
        public bool Overlaps(Rect other, bool allowInverse) => Overlaps(other);
        public static Vector2 NormalizedToPoint(Rect r, Vector2 n) => new Vector2(Mathf.Lerp(r.x, r.xMax, n.x), Mathf.Lerp(r.y, r.yMax, n.y));
        public static Vector2 PointToNormalized(Rect r, Vector2 p) => new Vector2(Mathf.InverseLerp(r.x, r.xMax, p.x), Mathf.InverseLerp(r.y, r.yMax, p.y));

        public static bool operator ==(Rect a, Rect b) => a.m_XMin == b.m_XMin && a.m_YMin == b.m_YMin && a.m_Width == b.m_Width && a.m_Height == b.m_Height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public bool Equals(Rect other) => this == other;
        public override int GetHashCode() => m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);
        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            formatProvider = formatProvider ?? System.Globalization.CultureInfo.InvariantCulture;
            return "(x:" + x.ToString(format, formatProvider) + ", y:" + y.ToString(format, formatProvider) + ", width:" + width.ToString(format, formatProvider) + ", height:" + height.ToString(format, formatProvider) + ")";
        }
    }

    [Serializable]
    public struct RectInt : IEquatable<RectInt>
    {
        public int x, y, width, height;
        public RectInt(int xMin, int yMin, int width, int height) { x = xMin; y = yMin; this.width = width; this.height = height; }
        public RectInt(Vector2Int position, Vector2Int size) { x = position.x; y = position.y; width = size.x; height = size.y; }

        [JsonIgnore] public int xMin { get => Math.Min(x, x + width); set { int oldxmax = xMax; x = value; width = oldxmax - x; } }
        [JsonIgnore] public int yMin { get => Math.Min(y, y + height); set { int oldymax = yMax; y = value; height = oldymax - y; } }
        [JsonIgnore] public int xMax { get => Math.Max(x, x + width); set => width = value - x; }
        [JsonIgnore] public int yMax { get => Math.Max(y, y + height); set => height = value - y; }
        [JsonIgnore] public Vector2Int position { get => new Vector2Int(x, y); set { x = value.x; y = value.y; } }
        [JsonIgnore] public Vector2Int size { get => new Vector2Int(width, height); set { width = value.x; height = value.y; } }
        [JsonIgnore] public Vector2Int min { get => new Vector2Int(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        [JsonIgnore] public Vector2Int max { get => new Vector2Int(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
        [JsonIgnore] public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        public bool Contains(Vector2Int p) => p.x >= xMin && p.y >= yMin && p.x < xMax && p.y < yMax;
        public bool Overlaps(RectInt other) => other.xMin < xMax && other.xMax > xMin && other.yMin < yMax && other.yMax > yMin;
        public void SetMinMax(Vector2Int minPosition, Vector2Int maxPosition) { min = minPosition; max = maxPosition; }
        public void ClampToBounds(RectInt bounds)
        {
            int nx = Math.Max(Math.Min(bounds.xMax, x), bounds.xMin), ny = Math.Max(Math.Min(bounds.yMax, y), bounds.yMin);
            width = Math.Min(bounds.xMax - nx, width); height = Math.Min(bounds.yMax - ny, height);
            x = nx; y = ny;
        }
        // Enumerates every integer point inside (min inclusive, max exclusive).
        [JsonIgnore]
        public IEnumerable<Vector2Int> allPositionsWithin
        {
            get { for (int yy = yMin; yy < yMax; yy++) for (int xx = xMin; xx < xMax; xx++) yield return new Vector2Int(xx, yy); }
        }

        public bool Equals(RectInt other) => x == other.x && y == other.y && width == other.width && height == other.height;
        public override bool Equals(object other) => other is RectInt r && Equals(r);
        public override int GetHashCode() => x ^ (y << 8) ^ (width << 16) ^ (height << 24);
        public override string ToString() => "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")";
    }

    [Serializable]
    public struct Bounds : IEquatable<Bounds>, IFormattable
    {
        [JsonProperty("center")] Vector3 m_Center;
        [JsonProperty("extents")] Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        [JsonIgnore] public Vector3 center { get => m_Center; set => m_Center = value; }
        [JsonIgnore] public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        [JsonIgnore] public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        [JsonIgnore] public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
        [JsonIgnore] public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds bounds) { Encapsulate(bounds.center - bounds.extents); Encapsulate(bounds.center + bounds.extents); }
        public void Expand(float amount) { amount *= 0.5f; m_Extents += new Vector3(amount, amount, amount); }
        public void Expand(Vector3 amount) { m_Extents += amount * 0.5f; }
        public bool Intersects(Bounds b)
        {
            Vector3 amin = min, amax = max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }
        public bool Contains(Vector3 point)
        {
            Vector3 mn = min, mx = max;
            return point.x >= mn.x && point.x <= mx.x && point.y >= mn.y && point.y <= mx.y && point.z >= mn.z && point.z <= mx.z;
        }
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 mn = min, mx = max;
            return new Vector3(Mathf.Clamp(point.x, mn.x, mx.x), Mathf.Clamp(point.y, mn.y, mx.y), Mathf.Clamp(point.z, mn.z, mx.z));
        }
        public float SqrDistance(Vector3 point) => (ClosestPoint(point) - point).sqrMagnitude;

        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);
        // Slab test; distance is 0 when the ray starts inside.
        public bool IntersectRay(Ray ray, out float distance)
        {
            distance = 0f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 mn = min, mx = max, o = ray.origin, d = ray.direction;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            distance = Math.Max(0f, tmin);
            return true;
        }

        public static bool operator ==(Bounds a, Bounds b) => a.center == b.center && a.extents == b.extents;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
        public override int GetHashCode() => m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);
        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider) => "Center: " + m_Center.ToString(format, formatProvider) + ", Extents: " + m_Extents.ToString(format, formatProvider);
    }

    [Serializable]
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        [JsonProperty("position")] Vector3Int m_Position;
        [JsonProperty("size")] Vector3Int m_Size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ) { m_Position = new Vector3Int(xMin, yMin, zMin); m_Size = new Vector3Int(sizeX, sizeY, sizeZ); }
        public BoundsInt(Vector3Int position, Vector3Int size) { m_Position = position; m_Size = size; }

        [JsonIgnore] public Vector3Int position { get => m_Position; set => m_Position = value; }
        [JsonIgnore] public Vector3Int size { get => m_Size; set => m_Size = value; }
        [JsonIgnore] public int x { get => m_Position.x; set => m_Position.x = value; }
        [JsonIgnore] public int y { get => m_Position.y; set => m_Position.y = value; }
        [JsonIgnore] public int z { get => m_Position.z; set => m_Position.z = value; }
        [JsonIgnore] public Vector3Int min { get => new Vector3Int(xMin, yMin, zMin); set { xMin = value.x; yMin = value.y; zMin = value.z; } }
        [JsonIgnore] public Vector3Int max { get => new Vector3Int(xMax, yMax, zMax); set { xMax = value.x; yMax = value.y; zMax = value.z; } }
        [JsonIgnore] public int xMin { get => Math.Min(m_Position.x, m_Position.x + m_Size.x); set { int oldxmax = xMax; m_Position.x = value; m_Size.x = oldxmax - value; } }
        [JsonIgnore] public int yMin { get => Math.Min(m_Position.y, m_Position.y + m_Size.y); set { int oldymax = yMax; m_Position.y = value; m_Size.y = oldymax - value; } }
        [JsonIgnore] public int zMin { get => Math.Min(m_Position.z, m_Position.z + m_Size.z); set { int oldzmax = zMax; m_Position.z = value; m_Size.z = oldzmax - value; } }
        [JsonIgnore] public int xMax { get => Math.Max(m_Position.x, m_Position.x + m_Size.x); set => m_Size.x = value - m_Position.x; }
        [JsonIgnore] public int yMax { get => Math.Max(m_Position.y, m_Position.y + m_Size.y); set => m_Size.y = value - m_Position.y; }
        [JsonIgnore] public int zMax { get => Math.Max(m_Position.z, m_Position.z + m_Size.z); set => m_Size.z = value - m_Position.z; }
        [JsonIgnore] public Vector3 center => new Vector3(x + m_Size.x / 2f, y + m_Size.y / 2f, z + m_Size.z / 2f);

        public bool Contains(Vector3Int p) => p.x >= xMin && p.y >= yMin && p.z >= zMin && p.x < xMax && p.y < yMax && p.z < zMax;
        public void SetMinMax(Vector3Int minPosition, Vector3Int maxPosition) { min = minPosition; max = maxPosition; }
        [JsonIgnore]
        public IEnumerable<Vector3Int> allPositionsWithin
        {
            get
            {
                for (int zz = zMin; zz < zMax; zz++) for (int yy = yMin; yy < yMax; yy++) for (int xx = xMin; xx < xMax; xx++)
                    yield return new Vector3Int(xx, yy, zz);
            }
        }

        public bool Equals(BoundsInt other) => m_Position == other.m_Position && m_Size == other.m_Size;
        public override bool Equals(object other) => other is BoundsInt b && Equals(b);
        public override int GetHashCode() => m_Position.GetHashCode() ^ (m_Size.GetHashCode() << 2);
        public override string ToString() => "Position: " + m_Position + ", Size: " + m_Size;
    }

    [Serializable]
    public struct Ray : IFormattable
    {
        [JsonProperty("origin")] Vector3 m_Origin;
        [JsonProperty("direction")] Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        [JsonIgnore] public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        [JsonIgnore] public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider) => "Origin: " + m_Origin.ToString(format, formatProvider) + ", Dir: " + m_Direction.ToString(format, formatProvider);
    }

    [Serializable]
    public struct Ray2D
    {
        [JsonProperty("origin")] Vector2 m_Origin;
        [JsonProperty("direction")] Vector2 m_Direction;

        public Ray2D(Vector2 origin, Vector2 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        [JsonIgnore] public Vector2 origin { get => m_Origin; set => m_Origin = value; }
        [JsonIgnore] public Vector2 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector2 GetPoint(float distance) => m_Origin + m_Direction * distance;
        public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
    }

    // Points p with Dot(normal, p) + distance == 0.
    [Serializable]
    public struct Plane
    {
        [JsonProperty("normal")] Vector3 m_Normal;
        [JsonProperty("distance")] float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
        public Plane(Vector3 a, Vector3 b, Vector3 c) { m_Normal = Vector3.Cross(b - a, c - a).normalized; m_Distance = -Vector3.Dot(m_Normal, a); }

        [JsonIgnore] public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        [JsonIgnore] public float distance { get => m_Distance; set => m_Distance = value; }
        [JsonIgnore] public Plane flipped => new Plane { m_Normal = -m_Normal, m_Distance = -m_Distance };

        public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint) { this = new Plane(inNormal, inPoint); }
        public void Set3Points(Vector3 a, Vector3 b, Vector3 c) { this = new Plane(a, b, c); }
        public void Flip() { m_Normal = -m_Normal; m_Distance = -m_Distance; }
        public void Translate(Vector3 translation) { m_Distance += Vector3.Dot(m_Normal, translation); }
        public static Plane Translate(Plane plane, Vector3 translation) { plane.Translate(translation); return plane; }
        public Vector3 ClosestPointOnPlane(Vector3 point) => point - m_Normal * (Vector3.Dot(m_Normal, point) + m_Distance);
        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance;
        public bool GetSide(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance > 0f;
        public bool SameSide(Vector3 a, Vector3 b) => GetSide(a) == GetSide(b);

        // Like Unity: false when parallel or behind; enter is then 0 (parallel) or the negative distance (behind).
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            // Unity counts the ray as parallel only when the dot product is approximately zero in
            // the Mathf.Approximately sense. That is a far tighter test than this fixed 1e-6
            // threshold, so near-parallel rays that report a miss here can hit in Unity.
            if (Math.Abs(vdot) < 1e-6f) { enter = 0f; return false; }
            enter = ndot / vdot;
            return enter > 0f;
        }

        public override string ToString() => "(normal:" + m_Normal + ", distance:" + m_Distance.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + ")";
    }

    public static class GeometryUtility
    {
        // Planes in the order left, right, bottom, top, near, far, normals pointing inwards.
        public static Plane[] CalculateFrustumPlanes(Camera camera) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);

        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }
        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes)
        {
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            Vector4[] p = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            // Unity throws when the array is null or its length is not 6. This stub fills only as
            // many planes as fit, so a shorter array is filled in part and a longer one keeps its
            // extra entries unchanged.
            for (int i = 0; i < 6 && i < planes.Length; i++)
            {
                Vector3 n = new Vector3(p[i].x, p[i].y, p[i].z);
                float len = n.magnitude;
                planes[i] = len > 0f ? new Plane(n / len, p[i].w / len) : new Plane(Vector3.up, 0f);
            }
        }
        // True when the box is on the inner side of (or crosses) every plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (Vector3.Dot(n, c) + planes[i].distance + r < 0f) return false;
            }
            return true;
        }
        public static Bounds CalculateBounds(Vector3[] positions, Matrix4x4 transform)
        {
            // Unity throws for a null or empty positions array. This stub returns a default Bounds
            // with zero center and zero size instead.
            if (positions == null || positions.Length == 0) return new Bounds();
            Bounds b = new Bounds(transform.MultiplyPoint3x4(positions[0]), Vector3.zero);
            for (int i = 1; i < positions.Length; i++) b.Encapsulate(transform.MultiplyPoint3x4(positions[i]));
            return b;
        }
    }
}
