/*
 * Adds vertices with normals or erases by vertices, each optionally regenerating, and can reset
 * the mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Utility
{
    public interface IMossMeshCreator
    {
        void AddMeshData(List<Vector3> addVertices, List<Vector3> addNormals, bool regenerate);
        void EraseMeshData(List<Vector3> eraseVertices, bool regenerate);
        void ResetMesh();
    }
}
