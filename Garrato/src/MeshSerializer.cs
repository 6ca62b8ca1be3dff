using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato
{
    /// <summary>
    /// Keeps a generated mesh (merged objects, distant terrain) in this component's serialized data,
    /// so it is saved with the scene or prefab without a mesh asset. On Awake the mesh is rebuilt
    /// and given to the MeshFilter on the same object.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    public class MeshSerializer : MonoBehaviour
    {
        [SerializeField, HideInInspector] private string meshName;
        [SerializeField, HideInInspector] private bool useUInt32Indices;
        [SerializeField, HideInInspector] private Vector3[] vertices;
        [SerializeField, HideInInspector] private Vector3[] normals;
        [SerializeField, HideInInspector] private Vector4[] tangents;
        [SerializeField, HideInInspector] private Color[] colors;
        [SerializeField, HideInInspector] private Vector2[] uv;
        [SerializeField, HideInInspector] private Vector2[] uv2;
        // Triangles of every submesh one after another; subMeshTriangleCounts gives each submesh's share.
        [SerializeField, HideInInspector] private int[] triangles;
        [SerializeField, HideInInspector] private int[] subMeshTriangleCounts;

        /// <summary>
        /// Whether mesh data has been stored.
        /// </summary>
        public bool HasData
        {
            get { return vertices != null && vertices.Length > 0; }
        }

        private void Awake()
        {
            if (!HasData) return;

            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null) filter.sharedMesh = Deserialize();
        }

        /// <summary>
        /// Stores the mesh of this object's MeshFilter.
        /// </summary>
        public void SerializeMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null)
            {
                Debug.LogWarning("MeshSerializer on " + name + " has no mesh to serialize");
                return;
            }
            Serialize(filter.sharedMesh);
        }

        /// <summary>
        /// Stores <paramref name="mesh"/> and shows it in this object's MeshFilter.
        /// </summary>
        public void Serialize(Mesh mesh)
        {
            if (mesh == null) return;

            meshName = mesh.name;
            useUInt32Indices = mesh.indexFormat == IndexFormat.UInt32;
            vertices = mesh.vertices;
            normals = mesh.normals;
            tangents = mesh.tangents;
            colors = mesh.colors;
            uv = mesh.uv;
            uv2 = mesh.uv2;

            var allTriangles = new List<int>();
            subMeshTriangleCounts = new int[mesh.subMeshCount];
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                int[] subMesh = mesh.GetTriangles(i);
                subMeshTriangleCounts[i] = subMesh.Length;
                allTriangles.AddRange(subMesh);
            }
            triangles = allTriangles.ToArray();

            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null) filter.sharedMesh = mesh;
        }

        /// <summary>
        /// Builds a new mesh from the stored data.
        /// </summary>
        public Mesh Deserialize()
        {
            var mesh = new Mesh();
            mesh.name = meshName;
            mesh.indexFormat = useUInt32Indices ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.vertices = vertices;
            if (normals != null && normals.Length == vertices.Length) mesh.normals = normals;
            if (tangents != null && tangents.Length == vertices.Length) mesh.tangents = tangents;
            if (colors != null && colors.Length == vertices.Length) mesh.colors = colors;
            if (uv != null && uv.Length == vertices.Length) mesh.uv = uv;
            if (uv2 != null && uv2.Length == vertices.Length) mesh.uv2 = uv2;

            int subMeshCount = subMeshTriangleCounts != null ? subMeshTriangleCounts.Length : 0;
            mesh.subMeshCount = Mathf.Max(subMeshCount, 1);
            int offset = 0;
            for (int i = 0; i < subMeshCount; i++)
            {
                int count = subMeshTriangleCounts[i];
                int[] subMesh = new int[count];
                System.Array.Copy(triangles, offset, subMesh, 0, count);
                mesh.SetTriangles(subMesh, i);
                offset += count;
            }

            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
