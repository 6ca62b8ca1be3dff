/*
 * One variant of a clothing asset: the meshes used for the listed body types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Garrato.Avatar
{
    [Serializable]
    public class ClothingAssetType
    {
        public List<BodyType> bodyTypes;
        public List<ClothingMesh> clothingMeshes;
    }
}
