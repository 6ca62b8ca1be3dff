/*
 * Merges the visible meshes under a root object into one world-space mesh on a new object. Each
 * qualifying MeshRenderer's vertices are transformed into world space and appended to shared
 * attribute lists. Missing attributes are filled with defaults so every list stays as long as the
 * vertex list. Its triangles, shifted by the mesh's vertex offset, go into groups that GetGroup
 * keys by material, or into one null-keyed group. The groups then become the submeshes and
 * materials of the new object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato
{
    /// <summary>
    /// Merges the meshes under an object into one mesh, to cut draw calls for static scenery.
    /// </summary>
    public static class MeshCombiner
    {
        /// <summary>
        /// Merges the meshes of the active, enabled MeshRenderers under <paramref name="root"/> (the
        /// root included) into a new object at the world origin, with the vertices in world space.
        /// </summary>
        /// <param name="groupByMaterial">One submesh per material, keeping every material; otherwise a
        /// single submesh drawn with the first material.</param>
        /// <param name="onlyStatic">Only renderers on objects marked static are merged.</param>
        /// <returns>The merged object, or null when no mesh was found.</returns>
        public static GameObject MergeMeshes(GameObject root, bool groupByMaterial, bool onlyStatic)
        {
            // The renderer array is discarded; the other overload does all the work.
            MeshRenderer[] renderers;
            return MergeMeshes(root, groupByMaterial, onlyStatic, out renderers);
        }

        /// <summary>
        /// As <see cref="MergeMeshes(GameObject, bool, bool)"/>; <paramref name="renderers"/> receives
        /// the source renderers that went into the merge, so the caller can remove them.
        /// </summary>
        public static GameObject MergeMeshes(GameObject root, bool groupByMaterial, bool onlyStatic, out MeshRenderer[] renderers)
        {
            var merged = new List<MeshRenderer>();
            // Assigns the out parameter up front, so the early return for a null root still leaves
            // the caller an empty array.
            renderers = merged.ToArray();
            if (root == null) return null;

            var groups = new List<Group>();
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var tangents = new List<Vector4>();
            var colors = new List<Color>();
            var uv = new List<Vector2>();
            var uv2 = new List<Vector2>();
            bool hasNormals = false, hasTangents = false, hasColors = false, hasUV = false, hasUV2 = false;

            // GetComponentsInChildren without arguments skips inactive objects and includes the
            // root's own renderer.
            foreach (MeshRenderer renderer in root.GetComponentsInChildren<MeshRenderer>())
            {
                if (!renderer.enabled) continue;
                if (onlyStatic && !renderer.gameObject.isStatic) continue;
                MeshFilter filter = renderer.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) continue;

                Mesh mesh = filter.sharedMesh;
                Material[] materials = renderer.sharedMaterials;
                Matrix4x4 matrix = renderer.transform.localToWorldMatrix;
                // A mirrored transform turns the faces inside out, so their winding is reversed.
                bool flip = matrix.determinant < 0f;
                // Offset of this mesh's first vertex in the combined lists. For example, after a
                // first mesh of 24 vertices the second mesh's index 0 becomes 24.
                int baseVertex = vertices.Count;
                int count = mesh.vertexCount;

                Vector3[] meshVertices = mesh.vertices;
                Vector3[] meshNormals = mesh.normals;
                Vector4[] meshTangents = mesh.tangents;
                Color[] meshColors = mesh.colors;
                Vector2[] meshUV = mesh.uv;
                Vector2[] meshUV2 = mesh.uv2;
                // A channel is written to the result if any source mesh has it in full. Meshes
                // lacking it get the defaults added below, keeping the lists aligned.
                hasNormals |= meshNormals.Length == count;
                hasTangents |= meshTangents.Length == count;
                hasColors |= meshColors.Length == count;
                hasUV |= meshUV.Length == count;
                hasUV2 |= meshUV2.Length == count;

                for (int v = 0; v < count; v++)
                {
                    vertices.Add(matrix.MultiplyPoint3x4(meshVertices[v]));
                    // MultiplyVector ignores translation, and the result is renormalized because
                    // scaling changes the length.
                    normals.Add(meshNormals.Length == count ? matrix.MultiplyVector(meshNormals[v]).normalized : Vector3.up);
                    if (meshTangents.Length == count)
                    {
                        // Only the direction is transformed; the w component (handedness sign) is
                        // copied unchanged.
                        Vector3 t = matrix.MultiplyVector(new Vector3(meshTangents[v].x, meshTangents[v].y, meshTangents[v].z)).normalized;
                        tangents.Add(new Vector4(t.x, t.y, t.z, meshTangents[v].w));
                    }
                    else
                    {
                        tangents.Add(new Vector4(1f, 0f, 0f, 1f));
                    }
                    colors.Add(meshColors.Length == count ? meshColors[v] : Color.white);
                    uv.Add(meshUV.Length == count ? meshUV[v] : Vector2.zero);
                    uv2.Add(meshUV2.Length == count ? meshUV2[v] : Vector2.zero);
                }

                for (int s = 0; s < mesh.subMeshCount; s++)
                {
                    // Extra submeshes reuse the last material: with 3 submeshes and 2 materials,
                    // s=2 gives Min(2,1)=1.
                    Material material = materials.Length > 0 ? materials[Mathf.Min(s, materials.Length - 1)] : null;
                    // Without grouping every submesh uses the null key, so all triangles land in
                    // one group drawn with the first material seen.
                    Group group = GetGroup(groups, groupByMaterial ? material : null, material);
                    int[] triangles = mesh.GetTriangles(s);
                    // The t + 2 bound ignores a trailing incomplete triangle.
                    for (int t = 0; t + 2 < triangles.Length; t += 3)
                    {
                        group.triangles.Add(baseVertex + triangles[t]);
                        // Swapping the second and third index reverses the winding: (a,b,c)
                        // becomes (a,c,b).
                        group.triangles.Add(baseVertex + triangles[flip ? t + 2 : t + 1]);
                        group.triangles.Add(baseVertex + triangles[flip ? t + 1 : t + 2]);
                    }
                }

                merged.Add(renderer);
            }

            renderers = merged.ToArray();
            if (merged.Count == 0 || vertices.Count == 0) return null;

            var result = new Mesh();
            result.name = root.name + " (Merged)";
            // Above 65535 vertices the mesh switches to 32-bit indices; for example, 70000
            // vertices selects UInt32.
            result.indexFormat = vertices.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            result.SetVertices(vertices);
            if (hasNormals) result.SetNormals(normals);
            if (hasTangents) result.SetTangents(tangents);
            if (hasColors) result.SetColors(colors);
            if (hasUV) result.SetUVs(0, uv);
            if (hasUV2) result.SetUVs(1, uv2);
            result.subMeshCount = Mathf.Max(groups.Count, 1);
            var resultMaterials = new Material[groups.Count];
            for (int i = 0; i < groups.Count; i++)
            {
                // Groups keep first-seen order, so submesh i pairs with resultMaterials[i].
                result.SetTriangles(groups[i].triangles, i);
                resultMaterials[i] = groups[i].material;
            }
            result.RecalculateBounds();

            // The new object keeps an identity transform at the origin because its vertices are
            // already in world space. It takes the root's static flag and layer.
            var resultObject = new GameObject(result.name);
            resultObject.isStatic = root.isStatic;
            resultObject.layer = root.layer;
            resultObject.AddComponent<MeshFilter>().sharedMesh = result;
            resultObject.AddComponent<MeshRenderer>().sharedMaterials = resultMaterials;
            return resultObject;
        }

        /// <summary>
        /// Looks up a group by key reference and creates one on a miss. The drawn material is
        /// stored apart from the key so that the single null-keyed group still gets a real
        /// material.
        /// </summary>
        private static Group GetGroup(List<Group> groups, Material key, Material material)
        {
            foreach (Group group in groups)
            {
                if (group.key == key) return group;
            }
            var created = new Group { key = key, material = material };
            groups.Add(created);
            return created;
        }

        /// <summary>
        /// Collects the result triangle indices for one submesh, along with the material that
        /// submesh is drawn with.
        /// </summary>
        private class Group
        {
            public Material key;
            public Material material;
            public readonly List<int> triangles = new List<int>();
        }
    }
}
