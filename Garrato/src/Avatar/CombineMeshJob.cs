/*
 * Merges several skinned source meshes into one mesh using a Burst-compiled parallel job.
 * CombineMeshJobified first walks the sources to compute each mesh's starting vertex, its starting
 * index and its UV rectangle. It then allocates a writable output with a fixed layout: position
 * and normal in stream 0, UV0 in stream 1, four blend weights and four indices in stream 2, and a
 * 32-bit index buffer. ProcessMeshDataJob runs one Execute per source mesh, copying vertices,
 * converting bone data to four-slot BoneWeight, rebasing indices and remapping UVs into that
 * mesh's own range. Once the job completes, a single submesh with the union of the sources' bounds
 * is set and the data is applied to the target mesh.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.Rendering;
using UnityEngine;
using Unity.Jobs;
using Unity.Burst;
using Unity.Mathematics;
using Unity.Profiling;

namespace Garrato.Avatar
{
    public class CombineMeshJob
    {
        private static readonly ProfilerMarker verticesMarker = new ProfilerMarker("Vertices Job");
        private static readonly ProfilerMarker indicesMarker = new ProfilerMarker("Indicies Job");
        private static readonly ProfilerMarker boneWeightsMarker = new ProfilerMarker("Blend Weights Job");
        private static readonly ProfilerMarker UVsMarker = new ProfilerMarker("UVs Job");

        /// <summary>
        /// The Execute index is the source mesh index. Because the offsets are precomputed running
        /// sums, parallel executions write to non-overlapping ranges of the output.
        /// </summary>
        [BurstCompile]
        private struct ProcessMeshDataJob : IJobParallelFor
        {
            [ReadOnly]
            public Mesh.MeshDataArray meshData;

            public Mesh.MeshData outputMesh;

            /// <summary>
            /// Filled on the main thread before scheduling and freed automatically when the job
            /// completes, so the caller never disposes these arrays.
            /// </summary>
            [DeallocateOnJobCompletion]
            [ReadOnly]
            public NativeArray<int> vertexStart;

            [DeallocateOnJobCompletion]
            [ReadOnly]
            public NativeArray<int> indexStart;

            /// <summary>
            /// Per-mesh UV rect packed as the x, y offset and the z, w scale.
            /// </summary>
            [DeallocateOnJobCompletion]
            [ReadOnly]
            public NativeArray<Vector4> uvOffset;

            /// <summary>
            /// Scratch buffers, replaced whenever the current mesh has more vertices than they
            /// hold. The attribute lets these private native fields exist without container safety
            /// checks.
            /// </summary>
            [NativeDisableContainerSafetyRestriction] private NativeArray<Vector3> tempVertices;
            [NativeDisableContainerSafetyRestriction] private NativeArray<Vector3> tempNormals;
            [NativeDisableContainerSafetyRestriction] private NativeArray<Vector2> tempUvs;
            /// <summary>
            /// Must be called before the fields are filled and before scheduling, with meshCount
            /// equal to the count passed to Schedule.
            /// </summary>
            public void CreateInputArrays(int meshCount)
            {
                vertexStart = new NativeArray<int>(meshCount, Allocator.TempJob);
                indexStart = new NativeArray<int>(meshCount, Allocator.TempJob);
                uvOffset = new NativeArray<Vector4>(meshCount, Allocator.TempJob);
            }

            public void Execute(int index)
            {
                var srcMesh = meshData[index];
                //Vertices
                var vertexCount = srcMesh.vertexCount;
                var vertexOffset = vertexStart[index];

                if (!tempVertices.IsCreated || tempVertices.Length < vertexCount)
                {
                    if (tempVertices.IsCreated)
                    {
                        tempVertices.Dispose();
                    }
                    tempVertices = new NativeArray<Vector3>(vertexCount, Allocator.Temp);
                }

                if (!tempUvs.IsCreated || tempUvs.Length < vertexCount)
                {
                    if (tempUvs.IsCreated)
                    {
                        tempUvs.Dispose();
                    }
                    tempUvs = new NativeArray<Vector2>(vertexCount, Allocator.Temp);
                }

                if (!tempNormals.IsCreated || tempNormals.Length < vertexCount)
                {
                    if (tempNormals.IsCreated)
                    {
                        tempNormals.Dispose();
                    }
                    tempNormals = new NativeArray<Vector3>(vertexCount, Allocator.Temp);
                }

                // Reads positions, normals and UV0 into the scratch buffers, and only the first
                // vertexCount entries are used below.
                srcMesh.GetVertices(tempVertices);
                srcMesh.GetNormals(tempNormals);

                srcMesh.GetUVs(0, tempUvs);

                // Stream 0 is viewed as VertexStream0, whose sequential position-then-normal
                // layout matches the first two descriptors.
                var destinationVertexStream0 = outputMesh.GetVertexData<VertexStream0>();

                for (var j = 0; j < vertexCount; ++j)
                {
                    destinationVertexStream0[vertexOffset + j] = new VertexStream0
                    {
                        position = tempVertices[j],
                        normal = tempNormals[j]
                    };
                }

                // Converts each source layout to the output's four weights and four indices. Any
                // slot the source lacks stays at zero from BoneWeight's default values.
                if (srcMesh.HasVertexAttribute(VertexAttribute.BlendWeight))
                {
                    var destinationBoneWeights = outputMesh.GetVertexData<BoneWeight>(stream: 2);
                    int dimension = srcMesh.GetVertexAttributeDimension(VertexAttribute.BlendWeight);

                    // Four-wide source data already matches the output element, so it is copied as
                    // one slice.
                    if (dimension == 4)
                    {
                        var srcBoneWeights = srcMesh.GetVertexData<BoneWeight>(stream: 2);

                        var destSlice = new NativeSlice<BoneWeight>(destinationBoneWeights, vertexOffset, vertexCount);
                        var srcSlice = new NativeSlice<BoneWeight>(srcBoneWeights, 0, vertexCount);

                        destSlice.CopyFrom(srcSlice);
                    }
                    else if (dimension == 3)
                    {
                        // Read as three weights followed by three indices per vertex, matching the
                        // BoneWeight3 layout.
                        var srcBoneWeights = srcMesh.GetVertexData<BoneWeight3>(stream: 2);

                        for (var j = 0; j < vertexCount; ++j)
                        {
                            var currentWeight = srcBoneWeights[j];
                            destinationBoneWeights[vertexOffset + j] = new BoneWeight
                            {
                                boneIndex0 = (int)currentWeight.index0,
                                boneIndex1 = (int)currentWeight.index1,
                                boneIndex2 = (int)currentWeight.index2,
                                weight0 = currentWeight.weight0,
                                weight1 = currentWeight.weight1,
                                weight2 = currentWeight.weight2
                            };
                        }
                    }
                    else if (dimension == 2)
                    {
                        var srcBoneWeights = srcMesh.GetVertexData<BoneWeight2>(stream: 2);

                        for (var j = 0; j < vertexCount; ++j)
                        {
                            var currentWeight = srcBoneWeights[j];
                            destinationBoneWeights[vertexOffset + j] = new BoneWeight
                            {
                                boneIndex0 = (int)currentWeight.index0,
                                boneIndex1 = (int)currentWeight.index1,
                                weight0 = currentWeight.weight0,
                                weight1 = currentWeight.weight1,
                            };
                        }
                    }
                    else if (dimension == 1)
                    {
                        var srcBoneWeights = srcMesh.GetVertexData<BoneWeight1>(stream: 2);

                        for (var j = 0; j < vertexCount; ++j)
                        {
                            var currentWeight = srcBoneWeights[j];
                            destinationBoneWeights[vertexOffset + j] = new BoneWeight
                            {
                                boneIndex0 = (int)currentWeight.index0,
                                weight0 = currentWeight.weight0,
                            };
                        }
                    }
                }
                else if (srcMesh.HasVertexAttribute(VertexAttribute.BlendIndices))
                {
                    // Sources with indices but no weights get weight 1.0 on every present slot.
                    // Indices are read as a flat uint stream of blendWidth entries per vertex, so
                    // with blendWidth 2, vertex 5 uses entries 10 and 11.
                    var destinationBoneWeights = outputMesh.GetVertexData<BoneWeight>(stream: 2);
                    var srcIndices = srcMesh.GetVertexData<uint>(stream: 2);
                    int blendWidth = srcMesh.GetVertexAttributeDimension(VertexAttribute.BlendIndices);

                    if (blendWidth == 4)
                    {
                        for (var j = 0; j < vertexCount; ++j)
                        {
                            destinationBoneWeights[vertexOffset + j] = new BoneWeight
                            {
                                boneIndex0 = (int)srcIndices[j * blendWidth],
                                boneIndex1 = (int)srcIndices[j * blendWidth + 1],
                                boneIndex2 = (int)srcIndices[j * blendWidth + 2],
                                boneIndex3 = (int)srcIndices[j * blendWidth + 3],
                                weight0 = 1.0f,
                                weight1 = 1.0f,
                                weight2 = 1.0f,
                                weight3 = 1.0f
                            };

                        }
                    }
                    else
                    {
                        for (var j = 0; j < vertexCount; ++j)
                        {
                            // Slots past blendWidth get index 0 and weight 0.
                            destinationBoneWeights[vertexOffset + j] = new BoneWeight
                            {
                                boneIndex0 = (int)srcIndices[j * blendWidth],
                                boneIndex1 = (int)(blendWidth < 2 ? 0 : srcIndices[j * blendWidth + 1]),
                                boneIndex2 = (int)(blendWidth < 3 ? 0 : srcIndices[j * blendWidth + 2]),
                                boneIndex3 = (int)(blendWidth < 4 ? 0 : srcIndices[j * blendWidth + 3]),
                                weight0 = 1.0f,
                                weight1 = blendWidth < 2 ? 0.0f : 1.0f,
                                weight2 = blendWidth < 3 ? 0.0f : 1.0f,
                                weight3 = blendWidth < 4 ? 0.0f : 1.0f,
                            };
                        }
                    }
                }

                //Indices
                var indexCount = srcMesh.GetSubMesh(0).indexCount;
                // Only submesh 0 is copied, matching the GetIndexCount(0) sums that built
                // indexStart.
                var indexOffset = indexStart[index];
                var destinationIndices = outputMesh.GetIndexData<int>();

                // Each index is shifted by the mesh's vertex offset, so index 3 of a mesh starting
                // at vertex 100 becomes 103. 16-bit sources are widened into the 32-bit output.
                if (srcMesh.indexFormat == IndexFormat.UInt16)
                {
                    var srcIndices = srcMesh.GetIndexData<ushort>();
                    for (var j = 0; j < indexCount; ++j)
                    {
                        destinationIndices[j + indexOffset] = vertexOffset + srcIndices[j];
                    }
                }
                else
                {
                    var srcIndices = srcMesh.GetIndexData<int>();
                    for (var j = 0; j < indexCount; ++j)
                    {
                        destinationIndices[j + indexOffset] = vertexOffset + srcIndices[j];
                    }
                }

                // UVs are scaled and then offset into the mesh's rect. With rect (0.5, 0, 0.5,
                // 0.5), UV (1, 1) becomes (1.0, 0.5), and the default rect (0, 0, 1, 1) leaves UVs
                // unchanged.
                var destinationUvs = outputMesh.GetVertexData<Vector2>(stream: 1);
                for (var j = 0; j < vertexCount; ++j)
                {
                    destinationUvs[j + vertexOffset] = new Vector2(
                        tempUvs[j].x * uvOffset[index].z + uvOffset[index].x,
                        tempUvs[j].y * uvOffset[index].w + uvOffset[index].y);
                }
            }
        }
        /// <summary>
        /// Source stream-2 layouts for one, two and three influences, with weights before indices.
        /// Sequential layout keeps the field order so the structs can be read straight from raw
        /// vertex data.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct BoneWeight1
        {
            public float weight0;
            public uint index0;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct BoneWeight2
        {
            public float weight0;
            public float weight1;
            public uint index0;
            public uint index1;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct BoneWeight3
        {
            public float weight0;
            public float weight1;
            public float weight2;
            public uint index0;
            public uint index1;
            public uint index2;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct VertexStream0
        {
            public Vector3 position;
            public Vector3 normal;
        }

        /// <summary>
        /// When given, uvs needs one rect per mesh. Writes vertex data, index data, one submesh and
        /// the bounds into combineIntoMesh.
        /// </summary>
        public static void CombineMeshJobified(Mesh[] meshes, Mesh combineIntoMesh, Rect[] uvs = null)
        {
            var combineMeshes = new ProcessMeshDataJob();
            combineMeshes.CreateInputArrays(meshes.Length);

            var vertexCount = 0;
            var indexCount = 0;
            var i = 0;

            // Running totals give each mesh its starting vertex and index, so meshes of 100 and 50
            // vertices start at 0 and 100. The final totals size the output buffers.
            foreach (var m in meshes)
            {
                combineMeshes.vertexStart[i] = vertexCount;
                combineMeshes.indexStart[i] = indexCount;
                if (uvs != null)
                {
                    combineMeshes.uvOffset[i] = new Vector4(uvs[i].x, uvs[i].y, uvs[i].width, uvs[i].height);
                }
                else
                {
                    combineMeshes.uvOffset[i] = new Vector4(
                       0,
                       0,
                       1,
                       1);
                }

                vertexCount += m.vertexCount;
                indexCount += (int)m.GetIndexCount(0);
                i++;
            }

            // Read-only snapshot of all sources for the job. It is disposed only at the end, after
            // the job has completed.
            combineMeshes.meshData = Mesh.AcquireReadOnlyMeshData(meshes);

            // Output layout: stream 2 holds four Float32 weights then four UInt32 indices per
            // vertex, the same shape the job writes as BoneWeight.
            var verticesDescriptor = new VertexAttributeDescriptor[]
            {
                    new VertexAttributeDescriptor(attribute: VertexAttribute.Position, dimension: 3,
                        format: VertexAttributeFormat.Float32, stream: 0),
                    new VertexAttributeDescriptor(attribute: VertexAttribute.Normal, dimension: 3,
                        format: VertexAttributeFormat.Float32, stream: 0),
                    new VertexAttributeDescriptor(attribute: VertexAttribute.TexCoord0, dimension: 2,
                        format: VertexAttributeFormat.Float32, stream: 1),
                    new VertexAttributeDescriptor(attribute: VertexAttribute.BlendWeight, dimension: 4,
                        format: VertexAttributeFormat.Float32, stream: 2),
                    new VertexAttributeDescriptor(attribute: VertexAttribute.BlendIndices, dimension: 4,
                        format: VertexAttributeFormat.UInt32, stream: 2)
            };
            var outputMeshData = Mesh.AllocateWritableMeshData(1);
            combineMeshes.outputMesh = outputMeshData[0];
            // 32-bit indices let the combined vertex count exceed the 16-bit range.
            combineMeshes.outputMesh.SetIndexBufferParams(indexCount, IndexFormat.UInt32);
            combineMeshes.outputMesh.SetVertexBufferParams(vertexCount, verticesDescriptor);

            // Scheduled with an inner batch size of 4, so meshes are handed to workers in groups
            // of up to four.
            JobHandle jobHandle = combineMeshes.Schedule(meshes.Length, 4);

            var meshDescriptor = new SubMeshDescriptor(0, indexCount, MeshTopology.Triangles);
            meshDescriptor.firstVertex = 0;
            meshDescriptor.vertexCount = vertexCount;

            // Have to complete to calculate bounds, alternative is to calculate on our own
            jobHandle.Complete();

            // The bounds are the union of the sources' bounds, and with no meshes the default
            // Bounds is kept.
            var bounds = new Bounds();
            for (int j = 0; j < meshes.Length; ++j)
            {
                if (j == 0)
                {
                    bounds = meshes[j].bounds;
                }
                else
                {
                    bounds.Encapsulate(meshes[j].bounds);
                }
            }
            meshDescriptor.bounds = bounds;

            combineMeshes.outputMesh.subMeshCount = 1;
            // Bounds are supplied here and indices are not validated, so these flags skip
            // recalculation and checks.
            combineMeshes.outputMesh.SetSubMesh(0, meshDescriptor,
                MeshUpdateFlags.DontRecalculateBounds |
                MeshUpdateFlags.DontValidateIndices |
                MeshUpdateFlags.DontNotifyMeshUsers);

            // Applying also disposes outputMeshData, which is allowed because the job has already
            // completed.
            Mesh.ApplyAndDisposeWritableMeshData(outputMeshData, new[] { combineIntoMesh },
    MeshUpdateFlags.DontRecalculateBounds |
    MeshUpdateFlags.DontValidateIndices |
    MeshUpdateFlags.DontNotifyMeshUsers);

            // Set again on the Mesh itself so its bounds match the submesh bounds.
            combineIntoMesh.bounds = meshDescriptor.bounds;

            combineMeshes.meshData.Dispose();
        }
    }
}
