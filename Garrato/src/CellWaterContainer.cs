/*
 * Keeps, on a scene component, a serializable list of water chunks, each pairing an integer id
 * with its mesh objects.
 */
using Garrato;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class WaterChunk
    {
        public int id;
        public List<GameObject> meshes;
    }

    public class CellWaterContainer : MonoBehaviour
    {
        public List<WaterChunk> waters;
    }
}
