// Stand-in for Unity's Mesh (all vertex data, submeshes, blend shapes stored; bounds/normals computed), MeshData, CombineInstance, BoneWeight.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public enum SkinWeights { None = 0, OneBone = 1, TwoBones = 2, FourBones = 4, Unlimited = 255 }

    /// <summary>Weights first, then indices: 32 bytes, the layout mesh stream code reinterprets.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BoneWeight : IEquatable<BoneWeight>
    {
        private float m_Weight0, m_Weight1, m_Weight2, m_Weight3;
        private int m_BoneIndex0, m_BoneIndex1, m_BoneIndex2, m_BoneIndex3;

        public float weight0 { get => m_Weight0; set => m_Weight0 = value; }
        public float weight1 { get => m_Weight1; set => m_Weight1 = value; }
        public float weight2 { get => m_Weight2; set => m_Weight2 = value; }
        public float weight3 { get => m_Weight3; set => m_Weight3 = value; }
        public int boneIndex0 { get => m_BoneIndex0; set => m_BoneIndex0 = value; }
        public int boneIndex1 { get => m_BoneIndex1; set => m_BoneIndex1 = value; }
        public int boneIndex2 { get => m_BoneIndex2; set => m_BoneIndex2 = value; }
        public int boneIndex3 { get => m_BoneIndex3; set => m_BoneIndex3 = value; }

        public bool Equals(BoneWeight o) => m_Weight0 == o.m_Weight0 && m_Weight1 == o.m_Weight1 && m_Weight2 == o.m_Weight2 && m_Weight3 == o.m_Weight3
            && m_BoneIndex0 == o.m_BoneIndex0 && m_BoneIndex1 == o.m_BoneIndex1 && m_BoneIndex2 == o.m_BoneIndex2 && m_BoneIndex3 == o.m_BoneIndex3;
        public override bool Equals(object obj) => obj is BoneWeight o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(m_Weight0, m_Weight1, m_BoneIndex0, m_BoneIndex1, m_BoneIndex2, m_BoneIndex3);
        public static bool operator ==(BoneWeight a, BoneWeight b) => a.Equals(b);
        public static bool operator !=(BoneWeight a, BoneWeight b) => !a.Equals(b);
    }

    public struct BoneWeight1
    {
        public float weight { get; set; }
        public int boneIndex { get; set; }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
        public Vector4 lightmapScaleOffset { get; set; }
        public Vector4 realtimeLightmapScaleOffset { get; set; }
    }

    public sealed class Mesh : Object, ICloneTarget
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color[] m_Colors = new Color[0];
        private readonly Vector4[][] m_UVs = new Vector4[8][];
        private readonly int[] m_UVDims = new int[8];
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private int[] m_Indices = new int[0];
        private List<SubMeshDescriptor> m_SubMeshes = new List<SubMeshDescriptor>();
        private readonly List<BlendShape> m_BlendShapes = new List<BlendShape>();
        private Bounds m_Bounds;

        private sealed class BlendShape
        {
            public BlendShape Copy()
            {
                var b = new BlendShape { name = name };
                b.weights.AddRange(weights); b.deltaVertices.AddRange(deltaVertices); b.deltaNormals.AddRange(deltaNormals); b.deltaTangents.AddRange(deltaTangents);
                return b;
            }

            public string name;
            public readonly List<float> weights = new List<float>();
            public readonly List<Vector3[]> deltaVertices = new List<Vector3[]>();
            public readonly List<Vector3[]> deltaNormals = new List<Vector3[]>();
            public readonly List<Vector3[]> deltaTangents = new List<Vector3[]>();
        }

        public Mesh() { name = string.Empty; }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        /// <summary>
        /// Always true here; Unity gives false for a mesh imported without read/write access, or
        /// after UploadMeshData(true).
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;
        /// <summary>
        /// Fixed at 1 here, though GetVertexAttributes spreads attributes over streams 0 to 2;
        /// Unity counts the vertex buffers the mesh really uses.
        /// </summary>
        public int vertexBufferCount => 1;
        public int blendShapeCount => m_BlendShapes.Count;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => SetVertices(value); }
        /// <summary>
        /// This setter, and those for tangents and colors below, store an array of any length.
        /// Unity rejects such an array with a logged error when its length differs from
        /// vertexCount.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = Copy(value); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = Copy(value); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])m_BoneWeights.Clone(); set => m_BoneWeights = Copy(value); }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])m_Bindposes.Clone(); set => m_Bindposes = Copy(value); }
        public Vector2[] uv { get => GetUV2(0); set => SetUV2(0, value); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUV2(1, value); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUV2(2, value); }
        public Vector2[] uv4 { get => GetUV2(3); set => SetUV2(3, value); }
        public Vector2[] uv5 { get => GetUV2(4); set => SetUV2(4, value); }
        public Vector2[] uv6 { get => GetUV2(5); set => SetUV2(5, value); }
        public Vector2[] uv7 { get => GetUV2(6); set => SetUV2(6, value); }
        public Vector2[] uv8 { get => GetUV2(7); set => SetUV2(7, value); }

        private static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        private Vector2[] GetUV2(int ch)
        {
            var src = m_UVs[ch];
            if (src == null) return new Vector2[0];
            var r = new Vector2[src.Length];
            for (int i = 0; i < r.Length; i++) r[i] = new Vector2(src[i].x, src[i].y);
            return r;
        }

        private void SetUV2(int ch, Vector2[] value)
        {
            if (value == null || value.Length == 0) { m_UVs[ch] = null; return; }
            var r = new Vector4[value.Length];
            for (int i = 0; i < r.Length; i++) r[i] = new Vector4(value[i].x, value[i].y, 0f, 0f);
            m_UVs[ch] = r; m_UVDims[ch] = 2;
        }

        // ---- submeshes and indices ----

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new SubMeshDescriptor(m_Indices.Length, 0));
            }
        }

        private void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
        }

        public SubMeshDescriptor GetSubMesh(int index) { CheckSubMesh(index); return m_SubMeshes[index]; }

        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            CheckSubMesh(index);
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) desc.bounds = ComputeBounds(desc);
            m_SubMeshes[index] = desc;
        }

        public void SetSubMeshes(SubMeshDescriptor[] desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            subMeshCount = desc.Length;
            for (int i = 0; i < desc.Length; i++) SetSubMesh(i, desc[i], flags);
        }

        public MeshTopology GetTopology(int submesh) { CheckSubMesh(submesh); return m_SubMeshes[submesh].topology; }
        public uint GetIndexStart(int submesh) { CheckSubMesh(submesh); return (uint)m_SubMeshes[submesh].indexStart; }
        public uint GetIndexCount(int submesh) { CheckSubMesh(submesh); return (uint)m_SubMeshes[submesh].indexCount; }
        public uint GetBaseVertex(int submesh) { CheckSubMesh(submesh); return (uint)m_SubMeshes[submesh].baseVertex; }

        public int[] GetIndices(int submesh) => GetIndices(submesh, true);

        public int[] GetIndices(int submesh, bool applyBaseVertex)
        {
            CheckSubMesh(submesh);
            var d = m_SubMeshes[submesh];
            var r = new int[d.indexCount];
            for (int i = 0; i < r.Length; i++) r[i] = m_Indices[d.indexStart + i] + (applyBaseVertex ? d.baseVertex : 0);
            return r;
        }

        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(GetIndices(submesh)); }
        public int[] GetTriangles(int submesh) => GetTopology(submesh) == MeshTopology.Triangles ? GetIndices(submesh) : new int[0];
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int s = 0; s < m_SubMeshes.Count; s++)
                    if (m_SubMeshes[s].topology == MeshTopology.Triangles) all.AddRange(GetIndices(s));
                return all.ToArray();
            }
            set
            {
                m_SubMeshes.Clear();
                m_SubMeshes.Add(new SubMeshDescriptor(0, 0));
                SetIndices(value ?? new int[0], MeshTopology.Triangles, 0, true, 0);
            }
        }

        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh, true, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true, 0);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(indices.ToArray(), topology, submesh, calculateBounds, baseVertex);

        /// <summary>Replaces one submesh's indices, rebuilding the shared index buffer.</summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex)
        {
            if (submesh < 0) throw new IndexOutOfRangeException(nameof(submesh));
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            var parts = new List<int[]>();
            for (int s = 0; s < m_SubMeshes.Count; s++) parts.Add(s == submesh ? indices : GetIndices(s, false));
            var flat = new List<int>();
            var descs = new List<SubMeshDescriptor>();
            for (int s = 0; s < parts.Count; s++)
            {
                var old = m_SubMeshes[s];
                var d = new SubMeshDescriptor(flat.Count, parts[s].Length, s == submesh ? topology : old.topology)
                {
                    baseVertex = s == submesh ? baseVertex : old.baseVertex,
                    bounds = old.bounds
                };
                flat.AddRange(parts[s]);
                descs.Add(d);
            }
            m_Indices = flat.ToArray();
            m_SubMeshes = descs;
            var sd = m_SubMeshes[submesh];
            UpdateVertexRange(ref sd);
            sd.bounds = ComputeBounds(sd);
            m_SubMeshes[submesh] = sd;
            if (calculateBounds) RecalculateBounds();
        }

        private void UpdateVertexRange(ref SubMeshDescriptor d)
        {
            if (d.indexCount == 0) { d.firstVertex = 0; d.vertexCount = 0; return; }
            int min = int.MaxValue, max = int.MinValue;
            for (int i = 0; i < d.indexCount; i++)
            {
                int v = m_Indices[d.indexStart + i] + d.baseVertex;
                if (v < min) min = v;
                if (v > max) max = v;
            }
            d.firstVertex = min; d.vertexCount = max - min + 1;
        }

        // ---- list accessors ----

        public void SetVertices(Vector3[] inVertices)
        {
            m_Vertices = Copy(inVertices);
        }

        public void SetVertices(List<Vector3> inVertices) => SetVertices(inVertices.ToArray());
        public void SetVertices(Vector3[] inVertices, int start, int length) { var a = new Vector3[length]; Array.Copy(inVertices, start, a, 0, length); SetVertices(a); }
        public void SetVertices(NativeArray<Vector3> inVertices) => SetVertices(inVertices.ToArray());
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }
        public void SetNormals(Vector3[] inNormals) => m_Normals = Copy(inNormals);
        public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }
        public void SetTangents(Vector4[] inTangents) => m_Tangents = Copy(inTangents);
        public void SetTangents(List<Vector4> inTangents) => m_Tangents = inTangents.ToArray();
        public void GetTangents(List<Vector4> tangents) { tangents.Clear(); tangents.AddRange(m_Tangents); }
        public void SetColors(Color[] inColors) => m_Colors = Copy(inColors);
        public void SetColors(List<Color> inColors) => m_Colors = inColors.ToArray();
        public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(m_Colors); }
        public void GetBindposes(List<Matrix4x4> bindposes) { bindposes.Clear(); bindposes.AddRange(m_Bindposes); }
        public void SetBindposes(Matrix4x4[] poses) => m_Bindposes = Copy(poses);
        public void GetBoneWeights(List<BoneWeight> weights) { weights.Clear(); weights.AddRange(m_BoneWeights); }

        public void SetUVs(int channel, Vector2[] uvs) => SetUV2(channel, uvs);
        public void SetUVs(int channel, List<Vector2> uvs) => SetUV2(channel, uvs.ToArray());
        public void SetUVs(int channel, List<Vector3> uvs)
        {
            var r = new Vector4[uvs.Count];
            for (int i = 0; i < r.Length; i++) r[i] = new Vector4(uvs[i].x, uvs[i].y, uvs[i].z, 0f);
            m_UVs[channel] = r.Length == 0 ? null : r; m_UVDims[channel] = 3;
        }
        public void SetUVs(int channel, List<Vector4> uvs) { m_UVs[channel] = uvs.Count == 0 ? null : uvs.ToArray(); m_UVDims[channel] = 4; }
        public void SetUVs(int channel, Vector4[] uvs) { m_UVs[channel] = uvs == null || uvs.Length == 0 ? null : (Vector4[])uvs.Clone(); m_UVDims[channel] = 4; }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(GetUV2(channel)); }
        public void GetUVs(int channel, List<Vector3> uvs)
        {
            uvs.Clear();
            if (m_UVs[channel] != null) foreach (var v in m_UVs[channel]) uvs.Add(new Vector3(v.x, v.y, v.z));
        }
        public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); if (m_UVs[channel] != null) uvs.AddRange(m_UVs[channel]); }

        public bool HasVertexAttribute(VertexAttribute attr)
        {
            switch (attr)
            {
                case VertexAttribute.Position: return m_Vertices.Length > 0;
                case VertexAttribute.Normal: return m_Normals.Length > 0;
                case VertexAttribute.Tangent: return m_Tangents.Length > 0;
                case VertexAttribute.Color: return m_Colors.Length > 0;
                case VertexAttribute.BlendWeight: case VertexAttribute.BlendIndices: return m_BoneWeights.Length > 0;
                default: return m_UVs[attr - VertexAttribute.TexCoord0] != null;
            }
        }

        public int GetVertexAttributeDimension(VertexAttribute attr)
        {
            if (!HasVertexAttribute(attr)) return 0;
            switch (attr)
            {
                case VertexAttribute.Position: case VertexAttribute.Normal: return 3;
                case VertexAttribute.Tangent: case VertexAttribute.Color: case VertexAttribute.BlendWeight: case VertexAttribute.BlendIndices: return 4;
                default: return m_UVDims[attr - VertexAttribute.TexCoord0];
            }
        }

        /// <summary>
        /// Formats always come back as Float32, or UInt32 for bone indices, in streams 0, 1 and 2.
        /// This holds even after ApplyAndDisposeWritableMeshData with other formats, because those
        /// values are turned into floats on apply. Unity reports the layout the mesh really stores.
        /// </summary>
        public VertexAttributeDescriptor[] GetVertexAttributes() => MeshDataStore.LayoutOf(this).ToArray();

        // ---- computed data ----

        public void RecalculateBounds() => RecalculateBounds(MeshUpdateFlags.Default);

        public void RecalculateBounds(MeshUpdateFlags flags)
        {
            m_Bounds = BoundsOf(m_Vertices, 0, m_Vertices.Length);
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                var d = m_SubMeshes[s];
                d.bounds = ComputeBounds(d);
                m_SubMeshes[s] = d;
            }
        }

        private Bounds ComputeBounds(SubMeshDescriptor d)
        {
            if (d.indexCount == 0) return default;
            bool any = false;
            Vector3 min = default, max = default;
            for (int i = 0; i < d.indexCount; i++)
            {
                int idx = d.indexStart + i;
                if (idx >= m_Indices.Length) break;
                int vi = m_Indices[idx] + d.baseVertex;
                if (vi < 0 || vi >= m_Vertices.Length) continue;
                var v = m_Vertices[vi];
                if (!any) { min = v; max = v; any = true; continue; }
                min = Vector3.Min(min, v); max = Vector3.Max(max, v);
            }
            if (!any) return default;
            return new Bounds((min + max) * 0.5f, max - min);
        }

        private static Bounds BoundsOf(Vector3[] v, int start, int count)
        {
            if (count == 0) return default;
            Vector3 min = v[start], max = v[start];
            for (int i = start + 1; i < start + count; i++) { min = Vector3.Min(min, v[i]); max = Vector3.Max(max, v[i]); }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted face normals summed per vertex (shared vertices are smoothed).</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                if (m_SubMeshes[s].topology != MeshTopology.Triangles) continue;
                var idx = GetIndices(s);
                for (int i = 0; i + 2 < idx.Length; i += 3)
                {
                    int a = idx[i], b = idx[i + 1], c = idx[i + 2];
                    var fn = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += fn; n[b] += fn; n[c] += fn;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateNormals(MeshUpdateFlags flags) => RecalculateNormals();

        /// <summary>Per-vertex tangents from positions and UV0 (Lengyel's method).</summary>
        public void RecalculateTangents()
        {
            int vc = m_Vertices.Length;
            var tan1 = new Vector3[vc];
            var tan2 = new Vector3[vc];
            var uv = m_UVs[0];
            if (uv != null && uv.Length == vc)
            {
                var tris = triangles;
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                    float s1 = uv[b].x - uv[a].x, s2 = uv[c].x - uv[a].x, t1 = uv[b].y - uv[a].y, t2 = uv[c].y - uv[a].y;
                    float det = s1 * t2 - s2 * t1;
                    float r = Math.Abs(det) < 1e-12f ? 0f : 1f / det;
                    var sdir = (e1 * t2 - e2 * t1) * r;
                    var tdir = (e2 * s1 - e1 * s2) * r;
                    tan1[a] += sdir; tan1[b] += sdir; tan1[c] += sdir;
                    tan2[a] += tdir; tan2[b] += tdir; tan2[c] += tdir;
                }
            }
            var result = new Vector4[vc];
            for (int i = 0; i < vc; i++)
            {
                var nrm = i < m_Normals.Length ? m_Normals[i] : new Vector3(0f, 0f, 1f);
                var t = tan1[i] - nrm * Vector3.Dot(nrm, tan1[i]);
                t = t.sqrMagnitude > 1e-12f ? t.normalized : new Vector3(1f, 0f, 0f);
                float w = Vector3.Dot(Vector3.Cross(nrm, t), tan2[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_Tangents = result;
        }

        public void RecalculateTangents(MeshUpdateFlags flags) => RecalculateTangents();

        public void MarkDynamic() { }
        public void MarkModified() { }
        /// <summary>
        /// Does nothing here, so the mesh stays readable; Unity uploads the data to the GPU and,
        /// when markNoLongerReadable is true, frees the CPU-side copy.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        /// <summary>
        /// Leaves vertex and index order as they are, while Unity reorders them for better GPU
        /// cache use.
        /// </summary>
        public void Optimize() { }
        public void OptimizeIndexBuffers() { }
        public void OptimizeReorderVertexBuffer() { }

        public void Clear() => Clear(true);

        /// <summary>
        /// keepVertexLayout has no effect here, while Unity uses it to decide whether the vertex
        /// attribute layout survives. Bind poses, blend shapes, the submesh count and the
        /// topologies are kept, and each submesh is reset to zero indices.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_Colors = new Color[0];
            for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = null;
            m_BoneWeights = new BoneWeight[0];
            m_Indices = new int[0];
            for (int s = 0; s < m_SubMeshes.Count; s++) m_SubMeshes[s] = new SubMeshDescriptor(0, 0, m_SubMeshes[s].topology);
            m_Bounds = default;
        }

        // ---- blend shapes ----

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (deltaVertices == null || deltaVertices.Length != m_Vertices.Length)
                throw new ArgumentException("Mesh.AddBlendShapeFrame: wrong length of deltaVertices array!");
            var shape = m_BlendShapes.Find(b => b.name == shapeName);
            if (shape == null) { shape = new BlendShape { name = shapeName }; m_BlendShapes.Add(shape); }
            else if (shape.weights.Count > 0 && frameWeight <= shape.weights[shape.weights.Count - 1])
                throw new ArgumentException("Mesh.AddBlendShapeFrame: frame weight must be greater than the previous frame's.");
            shape.weights.Add(frameWeight);
            shape.deltaVertices.Add((Vector3[])deltaVertices.Clone());
            shape.deltaNormals.Add(deltaNormals != null ? (Vector3[])deltaNormals.Clone() : new Vector3[m_Vertices.Length]);
            shape.deltaTangents.Add(deltaTangents != null ? (Vector3[])deltaTangents.Clone() : new Vector3[m_Vertices.Length]);
        }

        private BlendShape Shape(int index)
        {
            if (index < 0 || index >= m_BlendShapes.Count) throw new ArgumentOutOfRangeException(nameof(index), "Blend shape index out of range");
            return m_BlendShapes[index];
        }

        public int GetBlendShapeFrameCount(int shapeIndex) => Shape(shapeIndex).weights.Count;
        public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex) => Shape(shapeIndex).weights[frameIndex];
        public string GetBlendShapeName(int shapeIndex) => Shape(shapeIndex).name;
        public int GetBlendShapeIndex(string blendShapeName) => m_BlendShapes.FindIndex(b => b.name == blendShapeName);
        public void ClearBlendShapes() => m_BlendShapes.Clear();

        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var s = Shape(shapeIndex);
            if (deltaVertices != null) Array.Copy(s.deltaVertices[frameIndex], deltaVertices, Math.Min(deltaVertices.Length, s.deltaVertices[frameIndex].Length));
            if (deltaNormals != null) Array.Copy(s.deltaNormals[frameIndex], deltaNormals, Math.Min(deltaNormals.Length, s.deltaNormals[frameIndex].Length));
            if (deltaTangents != null) Array.Copy(s.deltaTangents[frameIndex], deltaTangents, Math.Min(deltaTangents.Length, s.deltaTangents[frameIndex].Length));
        }

        /// <summary>Vertex offsets of a shape at a weight, interpolated between frames (used by SkinnedMeshRenderer.BakeMesh).</summary>
        internal void AccumulateBlendShape(int shapeIndex, float weight, Vector3[] positions, Vector3[] normals)
        {
            var s = Shape(shapeIndex);
            if (s.weights.Count == 0 || weight == 0f) return;
            int hi = 0;
            while (hi < s.weights.Count - 1 && s.weights[hi] < weight) hi++;
            float hiW = s.weights[hi];
            float loW = hi == 0 ? 0f : s.weights[hi - 1];
            float t = hiW == loW ? 1f : (weight - loW) / (hiW - loW);
            for (int i = 0; i < positions.Length && i < s.deltaVertices[hi].Length; i++)
            {
                var lo = hi == 0 ? default : s.deltaVertices[hi - 1][i];
                positions[i] += lo + (s.deltaVertices[hi][i] - lo) * t;
                if (normals != null && i < normals.Length)
                {
                    var nlo = hi == 0 ? default : s.deltaNormals[hi - 1][i];
                    normals[i] += nlo + (s.deltaNormals[hi][i] - nlo) * t;
                }
            }
        }

        void ICloneTarget.OnCloned(Object original) => CopyDataFrom((Mesh)original);

        internal Mesh CloneData()
        {
            var m = new Mesh();
            m.CopyDataFrom(this);
            return m;
        }

        internal void CopyDataFrom(Mesh o)
        {
            m_Vertices = Copy(o.m_Vertices); m_Normals = Copy(o.m_Normals); m_Tangents = Copy(o.m_Tangents); m_Colors = Copy(o.m_Colors);
            for (int i = 0; i < 8; i++) { m_UVs[i] = o.m_UVs[i] == null ? null : (Vector4[])o.m_UVs[i].Clone(); m_UVDims[i] = o.m_UVDims[i]; }
            m_BoneWeights = Copy(o.m_BoneWeights); m_Bindposes = Copy(o.m_Bindposes); m_Indices = Copy(o.m_Indices);
            m_SubMeshes = new List<SubMeshDescriptor>(o.m_SubMeshes);
            m_BlendShapes.Clear();
            foreach (var b in o.m_BlendShapes) m_BlendShapes.Add(b.Copy());
            m_Bounds = o.m_Bounds; indexFormat = o.indexFormat;
        }

        // ---- combining ----

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) => CombineMeshes(combine, mergeSubMeshes, useMatrices, false);

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tans = new List<Vector4>(); var cols = new List<Color>();
            var uvs = new List<Vector4>[8];
            var weights = new List<BoneWeight>();
            var parts = new List<int[]>();
            bool anyNormals = false, anyTangents = false, anyColors = false, anyWeights = false;
            var anyUV = new bool[8];
            var dims = new int[8];
            foreach (var ci in combine) if (ci.mesh != null)
            {
                anyNormals |= ci.mesh.m_Normals.Length > 0; anyTangents |= ci.mesh.m_Tangents.Length > 0;
                anyColors |= ci.mesh.m_Colors.Length > 0; anyWeights |= ci.mesh.m_BoneWeights.Length > 0;
                for (int c = 0; c < 8; c++) if (ci.mesh.m_UVs[c] != null) { anyUV[c] = true; dims[c] = Math.Max(dims[c], ci.mesh.m_UVDims[c]); }
            }
            for (int c = 0; c < 8; c++) if (anyUV[c]) uvs[c] = new List<Vector4>();
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count;
                var mat = ci.transform;
                for (int i = 0; i < m.m_Vertices.Length; i++)
                {
                    verts.Add(useMatrices ? mat.MultiplyPoint3x4(m.m_Vertices[i]) : m.m_Vertices[i]);
                    if (anyNormals)
                    {
                        var n = i < m.m_Normals.Length ? m.m_Normals[i] : default;
                        norms.Add(useMatrices ? mat.MultiplyVector(n).normalized : n);
                    }
                    if (anyTangents)
                    {
                        var t = i < m.m_Tangents.Length ? m.m_Tangents[i] : default;
                        if (useMatrices)
                        {
                            var tv = mat.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
                            t = new Vector4(tv.x, tv.y, tv.z, t.w);
                        }
                        tans.Add(t);
                    }
                    if (anyColors) cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : new Color(1f, 1f, 1f, 1f));
                    if (anyWeights) weights.Add(i < m.m_BoneWeights.Length ? m.m_BoneWeights[i] : default);
                    for (int c = 0; c < 8; c++)
                        if (uvs[c] != null) uvs[c].Add(m.m_UVs[c] != null && i < m.m_UVs[c].Length ? m.m_UVs[c][i] : default);
                }
                int sub = Math.Max(0, Math.Min(ci.subMeshIndex, m.subMeshCount - 1));
                var idx = m.subMeshCount > 0 ? m.GetIndices(sub) : new int[0];
                for (int i = 0; i < idx.Length; i++) idx[i] += offset;
                parts.Add(idx);
            }
            Clear(false);
            m_Vertices = verts.ToArray(); m_Normals = norms.ToArray(); m_Tangents = tans.ToArray(); m_Colors = cols.ToArray();
            m_BoneWeights = weights.ToArray();
            for (int c = 0; c < 8; c++) { m_UVs[c] = uvs[c]?.ToArray(); m_UVDims[c] = dims[c]; }
            if (verts.Count > 65535) indexFormat = IndexFormat.UInt32;
            m_SubMeshes.Clear();
            if (mergeSubMeshes)
            {
                var all = new List<int>();
                foreach (var p in parts) all.AddRange(p);
                m_SubMeshes.Add(new SubMeshDescriptor(0, 0));
                SetIndices(all.ToArray(), MeshTopology.Triangles, 0, false, 0);
            }
            else
            {
                subMeshCount = parts.Count;
                for (int s = 0; s < parts.Count; s++) SetIndices(parts[s], MeshTopology.Triangles, s, false, 0);
            }
            RecalculateBounds();
        }

        // ---- MeshData API ----

        public struct MeshData
        {
            internal MeshDataStore store;
            internal MeshData(MeshDataStore s) { store = s; }

            public int vertexCount => store.vertexCount;
            public int vertexBufferCount => store.streams.Length;
            public IndexFormat indexFormat => store.indexFormat;
            public int subMeshCount { get => store.subMeshes.Count; set => store.SetSubMeshCount(value); }

            public bool HasVertexAttribute(VertexAttribute attr) => store.Find(attr) >= 0;
            public int GetVertexAttributeDimension(VertexAttribute attr) { int i = store.Find(attr); return i < 0 ? 0 : store.layout[i].dimension; }
            public VertexAttributeFormat GetVertexAttributeFormat(VertexAttribute attr) { int i = store.Find(attr); return i < 0 ? VertexAttributeFormat.Float32 : store.layout[i].format; }
            public int GetVertexAttributeStream(VertexAttribute attr) { int i = store.Find(attr); return i < 0 ? -1 : store.layout[i].stream; }
            public int GetVertexAttributeOffset(VertexAttribute attr) { int i = store.Find(attr); return i < 0 ? -1 : store.offsets[i]; }
            public int GetVertexBufferStride(int stream) => store.strides[stream];

            public void GetVertices(NativeArray<Vector3> outVertices) => store.Read3(VertexAttribute.Position, outVertices);
            public void GetNormals(NativeArray<Vector3> outNormals) => store.Read3(VertexAttribute.Normal, outNormals);
            public void GetUVs(int channel, NativeArray<Vector2> outUVs) => store.Read2(VertexAttribute.TexCoord0 + channel, outUVs);
            public void GetTangents(NativeArray<Vector4> outTangents) => store.Read4(VertexAttribute.Tangent, outTangents);
            public void GetColors(NativeArray<Color> outColors)
            {
                var tmp = new NativeArray<Vector4>(outColors.Length, Allocator.Temp);
                store.Read4(VertexAttribute.Color, tmp);
                for (int i = 0; i < tmp.Length; i++) outColors[i] = new Color(tmp[i].x, tmp[i].y, tmp[i].z, tmp[i].w);
            }

            public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct
            {
                var bytes = store.streams[stream];
                return new NativeArray<T>(bytes, 0, bytes.Length / System.Runtime.CompilerServices.Unsafe.SizeOf<T>());
            }

            public NativeArray<T> GetIndexData<T>() where T : struct
            {
                var bytes = store.indexBytes;
                return new NativeArray<T>(bytes, 0, bytes.Length / System.Runtime.CompilerServices.Unsafe.SizeOf<T>());
            }

            public SubMeshDescriptor GetSubMesh(int index) => store.subMeshes[index];
            /// <summary>
            /// The stub ignores flags and stores the descriptor as given, with no index check and
            /// no bounds computed. Unity computes the submesh bounds unless the flags tell it not
            /// to.
            /// </summary>
            public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) => store.subMeshes[index] = desc;
            public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes) => store.SetLayout(vertexCount, attributes);
            public void SetVertexBufferParams(int vertexCount, NativeArray<VertexAttributeDescriptor> attributes) => store.SetLayout(vertexCount, attributes.ToArray());
            public void SetIndexBufferParams(int indexCount, IndexFormat format) => store.SetIndexParams(indexCount, format);
        }

        public struct MeshDataArray : IDisposable
        {
            internal MeshDataStore[] items;
            internal MeshDataArray(MeshDataStore[] i) { items = i; }
            public int Length => items?.Length ?? 0;
            public MeshData this[int index] => new MeshData(items[index]);
            public void Dispose() { items = null; }
        }

        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) => AcquireReadOnlyMeshData(new[] { mesh });
        public static MeshDataArray AcquireReadOnlyMeshData(List<Mesh> meshes) => AcquireReadOnlyMeshData(meshes.ToArray());

        public static MeshDataArray AcquireReadOnlyMeshData(Mesh[] meshes)
        {
            var stores = new MeshDataStore[meshes.Length];
            for (int i = 0; i < meshes.Length; i++) stores[i] = MeshDataStore.FromMesh(meshes[i]);
            return new MeshDataArray(stores);
        }

        public static MeshDataArray AllocateWritableMeshData(int meshCount)
        {
            var stores = new MeshDataStore[meshCount];
            for (int i = 0; i < meshCount; i++) stores[i] = new MeshDataStore();
            return new MeshDataArray(stores);
        }

        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh mesh, MeshUpdateFlags flags = MeshUpdateFlags.Default)
            => ApplyAndDisposeWritableMeshData(data, new[] { mesh }, flags);
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, List<Mesh> meshes, MeshUpdateFlags flags = MeshUpdateFlags.Default)
            => ApplyAndDisposeWritableMeshData(data, meshes.ToArray(), flags);

        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh[] meshes, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (meshes.Length != data.Length) throw new ArgumentException("Mesh count must match the MeshDataArray length");
            for (int i = 0; i < meshes.Length; i++) data.items[i].ApplyTo(meshes[i], flags);
            data.Dispose();
        }

        internal void SetFromStore(Vector3[] pos, Vector3[] nrm, Vector4[] tan, Color[] col, Vector4[][] uv, int[] uvDims, BoneWeight[] bw, int[] indices, List<SubMeshDescriptor> subs, IndexFormat fmt)
        {
            m_Vertices = pos; m_Normals = nrm; m_Tangents = tan; m_Colors = col;
            for (int c = 0; c < 8; c++) { m_UVs[c] = uv[c]; m_UVDims[c] = uvDims[c]; }
            m_BoneWeights = bw; m_Indices = indices; m_SubMeshes = subs; indexFormat = fmt;
        }

        internal Vector4[] RawUV(int channel) => m_UVs[channel];
        internal int RawUVDim(int channel) => m_UVDims[channel];
        internal Vector3[] RawVertices => m_Vertices;
        internal Vector3[] RawNormals => m_Normals;
        internal Vector4[] RawTangents => m_Tangents;
        internal Color[] RawColors => m_Colors;
        internal BoneWeight[] RawBoneWeights => m_BoneWeights;
        internal int[] RawIndices => m_Indices;
        internal List<SubMeshDescriptor> RawSubMeshes => m_SubMeshes;
    }

    /// <summary>Byte-level vertex/index streams behind Mesh.MeshData.</summary>
    internal sealed class MeshDataStore
    {
        internal VertexAttributeDescriptor[] layout = new VertexAttributeDescriptor[0];
        internal int[] offsets = new int[0];
        internal int[] strides = new int[0];
        internal byte[][] streams = new byte[0][];
        internal int vertexCount;
        internal byte[] indexBytes = new byte[0];
        internal IndexFormat indexFormat = IndexFormat.UInt16;
        internal List<SubMeshDescriptor> subMeshes = new List<SubMeshDescriptor>();

        internal int Find(VertexAttribute a)
        {
            for (int i = 0; i < layout.Length; i++) if (layout[i].attribute == a) return i;
            return -1;
        }

        internal void SetSubMeshCount(int n)
        {
            while (subMeshes.Count > n) subMeshes.RemoveAt(subMeshes.Count - 1);
            while (subMeshes.Count < n) subMeshes.Add(new SubMeshDescriptor(0, 0));
        }

        internal void SetLayout(int count, VertexAttributeDescriptor[] attrs)
        {
            vertexCount = count;
            layout = (VertexAttributeDescriptor[])attrs.Clone();
            int streamCount = 0;
            foreach (var a in layout) streamCount = Math.Max(streamCount, a.stream + 1);
            strides = new int[streamCount];
            offsets = new int[layout.Length];
            for (int i = 0; i < layout.Length; i++)
            {
                offsets[i] = strides[layout[i].stream];
                strides[layout[i].stream] += layout[i].ByteSize;
            }
            streams = new byte[streamCount][];
            for (int s = 0; s < streamCount; s++) streams[s] = new byte[strides[s] * count];
        }

        internal void SetIndexParams(int count, IndexFormat format)
        {
            indexFormat = format;
            indexBytes = new byte[count * (format == IndexFormat.UInt16 ? 2 : 4)];
        }

        internal static List<VertexAttributeDescriptor> LayoutOf(Mesh m)
        {
            // Unity's usual split: position/normal/tangent, then color/UVs, then skinning.
            var l = new List<VertexAttributeDescriptor>();
            if (m.RawVertices.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0));
            if (m.RawNormals.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 0));
            if (m.RawTangents.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.Tangent, VertexAttributeFormat.Float32, 4, 0));
            if (m.RawColors.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.Color, VertexAttributeFormat.Float32, 4, 1));
            for (int c = 0; c < 8; c++)
                if (m.RawUV(c) != null) l.Add(new VertexAttributeDescriptor(VertexAttribute.TexCoord0 + c, VertexAttributeFormat.Float32, Math.Max(2, m.RawUVDim(c)), 1));
            if (m.RawBoneWeights.Length > 0)
            {
                l.Add(new VertexAttributeDescriptor(VertexAttribute.BlendWeight, VertexAttributeFormat.Float32, 4, 2));
                l.Add(new VertexAttributeDescriptor(VertexAttribute.BlendIndices, VertexAttributeFormat.UInt32, 4, 2));
            }
            return l;
        }

        internal static MeshDataStore FromMesh(Mesh m)
        {
            var s = new MeshDataStore();
            int n = m.vertexCount;
            s.SetLayout(n, LayoutOf(m).ToArray());
            for (int i = 0; i < s.layout.Length; i++)
            {
                var a = s.layout[i];
                for (int v = 0; v < n; v++)
                {
                    Vector4 val;
                    switch (a.attribute)
                    {
                        case VertexAttribute.Position: { var p = m.RawVertices[v]; val = new Vector4(p.x, p.y, p.z, 0f); break; }
                        case VertexAttribute.Normal: { var p = v < m.RawNormals.Length ? m.RawNormals[v] : default; val = new Vector4(p.x, p.y, p.z, 0f); break; }
                        case VertexAttribute.Tangent: val = v < m.RawTangents.Length ? m.RawTangents[v] : default; break;
                        case VertexAttribute.Color: { var c = v < m.RawColors.Length ? m.RawColors[v] : default; val = new Vector4(c.r, c.g, c.b, c.a); break; }
                        case VertexAttribute.BlendWeight: { var b = v < m.RawBoneWeights.Length ? m.RawBoneWeights[v] : default; val = new Vector4(b.weight0, b.weight1, b.weight2, b.weight3); break; }
                        case VertexAttribute.BlendIndices: { var b = v < m.RawBoneWeights.Length ? m.RawBoneWeights[v] : default; val = new Vector4(b.boneIndex0, b.boneIndex1, b.boneIndex2, b.boneIndex3); break; }
                        default: { var uv = m.RawUV(a.attribute - VertexAttribute.TexCoord0); val = v < uv.Length ? uv[v] : default; break; }
                    }
                    s.Write(i, v, val);
                }
            }
            var idx = m.RawIndices;
            s.SetIndexParams(idx.Length, m.indexFormat);
            for (int i = 0; i < idx.Length; i++)
            {
                if (m.indexFormat == IndexFormat.UInt16) BitConverter.TryWriteBytes(new Span<byte>(s.indexBytes, i * 2, 2), (ushort)idx[i]);
                else BitConverter.TryWriteBytes(new Span<byte>(s.indexBytes, i * 4, 4), idx[i]);
            }
            s.subMeshes = new List<SubMeshDescriptor>(m.RawSubMeshes);
            return s;
        }

        private static float Comp(Vector4 v, int c) => c == 0 ? v.x : c == 1 ? v.y : c == 2 ? v.z : v.w;

        internal void Write(int attr, int vertex, Vector4 value)
        {
            var a = layout[attr];
            var buf = streams[a.stream];
            int o = vertex * strides[a.stream] + offsets[attr];
            int size = a.ByteSize / Math.Max(1, a.dimension);
            for (int c = 0; c < a.dimension; c++)
            {
                float f = Comp(value, c);
                var span = new Span<byte>(buf, o + c * size, size);
                switch (a.format)
                {
                    case VertexAttributeFormat.Float32: BitConverter.TryWriteBytes(span, f); break;
                    case VertexAttributeFormat.Float16: BitConverter.TryWriteBytes(span, (Half)f); break;
                    case VertexAttributeFormat.UInt32: BitConverter.TryWriteBytes(span, (uint)f); break;
                    case VertexAttributeFormat.SInt32: BitConverter.TryWriteBytes(span, (int)f); break;
                    case VertexAttributeFormat.UInt16: BitConverter.TryWriteBytes(span, (ushort)f); break;
                    case VertexAttributeFormat.SInt16: BitConverter.TryWriteBytes(span, (short)f); break;
                    case VertexAttributeFormat.UNorm16: BitConverter.TryWriteBytes(span, (ushort)(Math.Clamp(f, 0f, 1f) * 65535f)); break;
                    case VertexAttributeFormat.SNorm16: BitConverter.TryWriteBytes(span, (short)(Math.Clamp(f, -1f, 1f) * 32767f)); break;
                    case VertexAttributeFormat.UNorm8: span[0] = (byte)(Math.Clamp(f, 0f, 1f) * 255f); break;
                    case VertexAttributeFormat.SNorm8: span[0] = (byte)(sbyte)(Math.Clamp(f, -1f, 1f) * 127f); break;
                    case VertexAttributeFormat.UInt8: span[0] = (byte)f; break;
                    case VertexAttributeFormat.SInt8: span[0] = (byte)(sbyte)f; break;
                }
            }
        }

        internal Vector4 Read(int attr, int vertex)
        {
            var a = layout[attr];
            var buf = streams[a.stream];
            int o = vertex * strides[a.stream] + offsets[attr];
            int size = a.ByteSize / Math.Max(1, a.dimension);
            var r = new float[4];
            for (int c = 0; c < a.dimension && c < 4; c++)
            {
                var span = new ReadOnlySpan<byte>(buf, o + c * size, size);
                switch (a.format)
                {
                    case VertexAttributeFormat.Float32: r[c] = BitConverter.ToSingle(span); break;
                    case VertexAttributeFormat.Float16: r[c] = (float)BitConverter.ToHalf(span); break;
                    case VertexAttributeFormat.UInt32: r[c] = BitConverter.ToUInt32(span); break;
                    case VertexAttributeFormat.SInt32: r[c] = BitConverter.ToInt32(span); break;
                    case VertexAttributeFormat.UInt16: r[c] = BitConverter.ToUInt16(span); break;
                    case VertexAttributeFormat.SInt16: r[c] = BitConverter.ToInt16(span); break;
                    case VertexAttributeFormat.UNorm16: r[c] = BitConverter.ToUInt16(span) / 65535f; break;
                    case VertexAttributeFormat.SNorm16: r[c] = BitConverter.ToInt16(span) / 32767f; break;
                    case VertexAttributeFormat.UNorm8: r[c] = span[0] / 255f; break;
                    case VertexAttributeFormat.SNorm8: r[c] = (sbyte)span[0] / 127f; break;
                    case VertexAttributeFormat.UInt8: r[c] = span[0]; break;
                    case VertexAttributeFormat.SInt8: r[c] = (sbyte)span[0]; break;
                }
            }
            return new Vector4(r[0], r[1], r[2], r[3]);
        }

        internal void Read3(VertexAttribute attr, NativeArray<Vector3> dst)
        {
            int i = Find(attr);
            if (i < 0) return;
            for (int v = 0; v < vertexCount && v < dst.Length; v++) { var x = Read(i, v); dst[v] = new Vector3(x.x, x.y, x.z); }
        }

        internal void Read2(VertexAttribute attr, NativeArray<Vector2> dst)
        {
            int i = Find(attr);
            if (i < 0) return;
            for (int v = 0; v < vertexCount && v < dst.Length; v++) { var x = Read(i, v); dst[v] = new Vector2(x.x, x.y); }
        }

        internal void Read4(VertexAttribute attr, NativeArray<Vector4> dst)
        {
            int i = Find(attr);
            if (i < 0) return;
            for (int v = 0; v < vertexCount && v < dst.Length; v++) dst[v] = Read(i, v);
        }

        internal void ApplyTo(Mesh mesh, MeshUpdateFlags flags)
        {
            int n = vertexCount;
            var pos = new Vector3[Find(VertexAttribute.Position) >= 0 ? n : 0];
            var nrm = new Vector3[Find(VertexAttribute.Normal) >= 0 ? n : 0];
            var tan = new Vector4[Find(VertexAttribute.Tangent) >= 0 ? n : 0];
            var col = new Color[Find(VertexAttribute.Color) >= 0 ? n : 0];
            var bw = new BoneWeight[Find(VertexAttribute.BlendWeight) >= 0 || Find(VertexAttribute.BlendIndices) >= 0 ? n : 0];
            var uv = new Vector4[8][];
            var dims = new int[8];
            for (int ai = 0; ai < layout.Length; ai++)
            {
                var a = layout[ai];
                for (int v = 0; v < n; v++)
                {
                    var x = Read(ai, v);
                    switch (a.attribute)
                    {
                        case VertexAttribute.Position: pos[v] = new Vector3(x.x, x.y, x.z); break;
                        case VertexAttribute.Normal: nrm[v] = new Vector3(x.x, x.y, x.z); break;
                        case VertexAttribute.Tangent: tan[v] = x; break;
                        case VertexAttribute.Color: col[v] = new Color(x.x, x.y, x.z, x.w); break;
                        case VertexAttribute.BlendWeight:
                        {
                            var b = bw[v]; b.weight0 = x.x; b.weight1 = a.dimension > 1 ? x.y : 0f; b.weight2 = a.dimension > 2 ? x.z : 0f; b.weight3 = a.dimension > 3 ? x.w : 0f; bw[v] = b;
                            break;
                        }
                        case VertexAttribute.BlendIndices:
                        {
                            var b = bw[v]; b.boneIndex0 = (int)x.x; b.boneIndex1 = (int)x.y; b.boneIndex2 = (int)x.z; b.boneIndex3 = (int)x.w; bw[v] = b;
                            break;
                        }
                        default:
                        {
                            int c = a.attribute - VertexAttribute.TexCoord0;
                            if (uv[c] == null) { uv[c] = new Vector4[n]; dims[c] = a.dimension; }
                            uv[c][v] = x;
                            break;
                        }
                    }
                }
            }
            int ic = indexBytes.Length / (indexFormat == IndexFormat.UInt16 ? 2 : 4);
            var idx = new int[ic];
            for (int i = 0; i < ic; i++)
                idx[i] = indexFormat == IndexFormat.UInt16 ? BitConverter.ToUInt16(indexBytes, i * 2) : BitConverter.ToInt32(indexBytes, i * 4);
            mesh.SetFromStore(pos, nrm, tan, col, uv, dims, bw, idx, new List<SubMeshDescriptor>(subMeshes), indexFormat);
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) mesh.RecalculateBounds();
        }
    }
}
