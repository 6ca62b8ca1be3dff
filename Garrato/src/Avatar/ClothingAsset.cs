/*
 * A clothing asset linking a ClothingType to sets of meshes for different body types.
 * GetClothingAssetType picks the first entry whose body types include the given one.
 * GetClothingMesh then returns the first mesh whose slot bit mask contains the requested slot's
 * index in the clothing type. Both methods are virtual and take a blackboard that the base
 * versions ignore.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    [CreateAssetMenu(menuName = "Garrato/Avatar/ClothingAsset")]
    public class ClothingAsset : ScriptableObject
    {
        public ClothingType clothingType;
        public List<ClothingAssetType> clothingAssetTypes;

        public OverlayIndex overlayIndex;

        public virtual ClothingAssetType GetClothingAssetType(BodyType bodyType, BlackboardWrapper blackboard = null)
        {
            foreach (var assetType in clothingAssetTypes)
            {
                if (assetType.bodyTypes.Contains(bodyType))
                {
                    return assetType;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the clothing mesh for a body type and clothing slot
        /// </summary>
        public virtual ClothingMesh GetClothingMesh(BodyType bodyType, string clothingSlot, BlackboardWrapper blackboard = null)
        {
            var assetType = GetClothingAssetType(bodyType, blackboard);
            if (assetType == null)
            {
                return null;
            }

            var clothesIndex = clothingType.GetIndexOfClothingSlot(clothingSlot);
            foreach (var mesh in assetType.clothingMeshes)
            {
                // Slot index 2 tests 1 << 2 = 4, so a mask of 5 (bits 0 and 2) matches. An unknown
                // slot gives -1, and because C# masks the shift count, that case tests bit 31.
                if ((mesh.clothingSlots & (1 << clothesIndex)) != 0)
                {
                    return mesh;
                }
            }

            return null;
        }

        public enum OverlayIndex
        {
            UnderCloathing,
            Clothing,
            Armor,
            Cloak,
        }
    }
}
