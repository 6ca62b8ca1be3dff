/*
 * Builds blend shapes on a combined mesh from the blend shapes of its source meshes, matching
 * shapes across meshes by name. CollectBlendShapes first maps each name to a per-mesh shape index.
 * For each name, MergeDeltaVerts then fills one combined-length position-delta array mesh by mesh,
 * and the result is added to the target as a single frame at weight 1. The target's vertices are
 * taken to be the source meshes' vertices concatenated in array order. The coroutine variant does
 * the same work but spreads it over frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Profiling;

namespace Garrato.Avatar
{
    public class BlendShapeUtilities
    {
        /// <summary>
        /// These markers only label sections in the Unity Profiler and do not change any result.
        /// </summary>
        private static readonly ProfilerMarker mergeDeltaVertsMarker = new ProfilerMarker("MergeDeltaVerts");
        private static readonly ProfilerMarker addBlendShapeFrameMarker = new ProfilerMarker("AddBlendShapeFrame");
        private static readonly ProfilerMarker getBlendShapeFrameMarker = new ProfilerMarker("GetBlendShapeFrame");
        private static readonly ProfilerMarker copyBlendVertsFrameMarker = new ProfilerMarker("CopyBlendVertsFrame");
        private static readonly ProfilerMarker initializeArrayMarker = new ProfilerMarker("InitializeArray");
        private static readonly ProfilerMarker clearArrayMarker = new ProfilerMarker("ClearArray");
        /// <summary>
        /// Same as CombineBlendShapes but yields one frame after each shape is added. onComplete is
        /// invoked once all shapes are added, or straight away when no shapes are found.
        /// </summary>
        public static IEnumerator CombineBlendShapesCoroutine(Mesh[] meshes, Mesh combineIntoMesh, bool[] enableBlendShapes = null, Action onComplete = null)
        {
            var blendShapes = CollectBlendShapes(meshes, enableBlendShapes);
            if (blendShapes.Count == 0)
            {
                onComplete?.Invoke();
                yield break;
            }

            // Create a temporary array for our merged delta vertices
            var deltaVertices = new Vector3[combineIntoMesh.vertexCount];
            // Stays all zeros and is passed as both the normal and the tangent deltas, so the
            // added shapes move positions only.
            var temp = new Vector3[combineIntoMesh.vertexCount];
            // Scratch arrays keyed by mesh index and shared across every shape, so each mesh's
            // buffers are allocated at most once per combine call.
            var tempDeltaVertices = new Dictionary<int, Vector3[]>();
            var tempDeltaTangents = new Dictionary<int, Vector3[]>();
            var tempDeltaNormals = new Dictionary<int, Vector3[]>();

            foreach (var shape in blendShapes)
            {
                using (mergeDeltaVertsMarker.Auto())
                {
                    MergeDeltaVerts(shape, meshes, enableBlendShapes, deltaVertices, tempDeltaVertices, tempDeltaNormals, tempDeltaTangents);
                }

                using (addBlendShapeFrameMarker.Auto())
                {
                    combineIntoMesh.AddBlendShapeFrame(shape.Key, 1.0f, deltaVertices, temp, temp);
                }
                // Yields after each shape, so N distinct shape names take N frames before
                // onComplete runs.
                yield return null;
            }

            onComplete?.Invoke();
        }
        public static void CombineBlendShapes(Mesh[] meshes, Mesh combineIntoMesh, bool[] enableBlendShapes = null)
        {
            var blendShapes = CollectBlendShapes(meshes, enableBlendShapes);
            if (blendShapes.Count == 0)
            {
                return;
            }

            // Create a temporary array for our merged delta vertices
            var deltaVertices = new Vector3[combineIntoMesh.vertexCount];
            var temp = new Vector3[combineIntoMesh.vertexCount];
            var tempDeltaVertices = new Dictionary<int, Vector3[]>();
            var tempDeltaTangents = new Dictionary<int, Vector3[]>();
            var tempDeltaNormals = new Dictionary<int, Vector3[]>();

            foreach (var shape in blendShapes)
            {
                using (mergeDeltaVertsMarker.Auto())
                {
                    MergeDeltaVerts(shape, meshes, enableBlendShapes, deltaVertices, tempDeltaVertices, tempDeltaNormals, tempDeltaTangents);
                }

                using (addBlendShapeFrameMarker.Auto())
                {
                    combineIntoMesh.AddBlendShapeFrame(shape.Key, 1.0f, deltaVertices, temp, temp);
                }
            }
        }

        /// <summary>
        /// For one shape, walks the meshes in order with a running offset equal to the sum of the
        /// earlier meshes' vertex counts. For example, meshes of 100 and 50 vertices write at
        /// offsets 0 and 100. deltaVertices is reused across shapes, so each enabled mesh's region
        /// is either cleared or overwritten on every call.
        /// </summary>
        private static void MergeDeltaVerts(KeyValuePair<string, int[]> shape, Mesh[] meshes, bool[] enableBlendShapes, Vector3[] deltaVertices, Dictionary<int, Vector3[]> tempDeltaVertices, Dictionary<int, Vector3[]> tempDeltaNormals, Dictionary<int, Vector3[]> tempDeltaTangents)
        {
            int offset = 0;
            for (int i = 0; i < meshes.Length; ++i)
            {
                var vertexCount = meshes[i].vertexCount;
                // When given, enableBlendShapes must have an entry per mesh. A disabled mesh's
                // region is never written by any call, so it keeps the zeros from allocation.
                if (enableBlendShapes != null && !enableBlendShapes[i])
                {
                    offset += vertexCount;
                    continue;
                }

                // Zero means this mesh has no shape of that name. Its region is cleared because it
                // may still hold the previous shape's deltas.
                if (shape.Value[i] == 0)
                {
                    using (clearArrayMarker.Auto())
                    {
                        Array.Clear(deltaVertices, offset, vertexCount);
                    }

                    offset += vertexCount;
                    continue;
                }

                if (!tempDeltaVertices.ContainsKey(i))
                {
                    using (initializeArrayMarker.Auto())
                    {
                        tempDeltaVertices[i] = new Vector3[vertexCount];
                        tempDeltaTangents[i] = new Vector3[vertexCount];
                        tempDeltaNormals[i] = new Vector3[vertexCount];
                    }
                }

                using (getBlendShapeFrameMarker.Auto())
                {
                    // The stored index is one-based, so one is subtracted. Only the shape's last
                    // frame is read, so any intermediate frames are dropped.
                    int lastFrameIndex = meshes[i].GetBlendShapeFrameCount(shape.Value[i] - 1) - 1;
                    meshes[i].GetBlendShapeFrameVertices(shape.Value[i] - 1, lastFrameIndex, tempDeltaVertices[i], tempDeltaNormals[i], tempDeltaTangents[i]);
                }

                using (copyBlendVertsFrameMarker.Auto())
                {
                    // Throws if the target has fewer vertices than offset plus this mesh's vertex
                    // count.
                    Array.Copy(tempDeltaVertices[i], 0, deltaVertices, offset, vertexCount);
                }

                offset += vertexCount;
            }
        }

        /// <summary>
        /// Maps each shape name to an array of length meshes.Length holding that shape's one-based
        /// index in each mesh, with zero where the mesh lacks it because new int arrays start
        /// zeroed. For example, mesh 0 with "smile" at 0 and "blink" at 1, and mesh 1 with "blink"
        /// at 0, give smile [1,0] and blink [2,1]. If one mesh repeats a name, the later index
        /// wins.
        /// </summary>
        private static Dictionary<string, int[]> CollectBlendShapes(Mesh[] meshes, bool[] enableBlendShapes = null)
        {
            // Dictionary of blend shape name, and mesh shape indicies (start at 1 to catch other enumerator, zeroed array)
            var result = new Dictionary<string, int[]>();
            for (int i = 0; i < meshes.Length; ++i)
            {
                if (enableBlendShapes != null && !enableBlendShapes[i])
                {
                    continue;
                }

                for (int j = 0; j < meshes[i].blendShapeCount; ++j)
                {
                    var name = meshes[i].GetBlendShapeName(j);
                    if (!result.ContainsKey(name))
                    {
                        result[name] = new int[meshes.Length];
                    }

                    // Add one to mesh shape index so we will skip this in meshes loop in main
                    result[name][i] = j + 1;
                }
            }
            return result;
        }
    }
}
