/*
 * Static helpers that merge several meshes into one, remap each source mesh's UVs into its own
 * rectangle of a shared atlas, and correct bone indices in the merged mesh's bone weights. Both
 * helpers assume the merged vertices follow the order of the input array. Mesh i's vertices
 * therefore start after the combined vertex counts of all earlier meshes.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato.Avatar
{
    public class MeshTesting
    {
        public static void MergeMeshBuiltin(Mesh[] meshes, Mesh combineIntoMesh, Rect[] uvs = null)
        {
            var meshesLen = meshes.Length;
            var combineMeshes = new CombineInstance[meshesLen];
            for (int i = 0; i < meshesLen; i++)
            {
                var mesh = new CombineInstance();
                mesh.transform = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(Vector3.zero), new Vector3(100, 100, 100));
                mesh.mesh = meshes[i];
                combineMeshes[i] = mesh;
            }
            
            
            // 32-bit indices let the merged mesh hold more than 65535 vertices.
            combineIntoMesh.indexFormat = IndexFormat.UInt32;
            combineIntoMesh.CombineMeshes(combineMeshes, true, false);

            Vector2[] uv = combineIntoMesh.uv;

            int verts = 0;
            for (int i = 0; i < meshesLen; i++)
            {
                var mesh = meshes[i];
                if (uvs != null)
                {
                    for (int j = 0; j < mesh.vertexCount; j++)
                    {
                        // Each UV is scaled into rectangle i and then shifted. For example, a rect
                        // with x 0.5, y 0, width 0.5 and height 0.5 maps (1,1) to (1,0.5). The uvs
                        // array needs one entry per mesh.
                        uv[verts + j] = new Vector2(uv[verts + j].x * uvs[i].width + uvs[i].x, uv[verts + j].y * uvs[i].height + uvs[i].y);
                    }
                }
                verts += mesh.vertexCount;
            }

            // Without rectangles, the merged UVs are left as they were combined.
            if (uvs != null)
                combineIntoMesh.uv = uv;
        }

        public static void ApplyBones(Transform[] bones, Mesh[] meshes, Mesh combineIntoMesh)
        {
            var verts = 0;
            for (int i = 0; i < meshes.Length; i++)
            {
                verts += meshes[i].vertexCount;
            }
            
            var boneWeights = combineIntoMesh.boneWeights;
            
            verts = 0;
            for (int i = 0; i < meshes.Length; i++)
            {
                var mesh = meshes[i];
                
                for (int j = 0; j < mesh.vertexCount; j++)
                {
                    if (i > 0) {

                        // Removes an offset of bones.Length for each preceding mesh, so every mesh
                        // indexes the same bones array. With 50 bones, index 107 in mesh 2 becomes
                        // 7.
                        boneWeights[verts + j].boneIndex0 -= bones.Length * i;
                        boneWeights[verts + j].boneIndex1 -= bones.Length * i;
                        boneWeights[verts + j].boneIndex2 -= bones.Length * i;
                        boneWeights[verts + j].boneIndex3 -= bones.Length * i;
                    }
                }
                verts += mesh.vertexCount;
            }
            combineIntoMesh.boneWeights = boneWeights;
        }
    }
}
