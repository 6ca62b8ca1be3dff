/*
 * A clothing asset that can stand in for other clothing depending on blackboard state. Both
 * lookups first ask for a swapped asset and delegate to it. When no swap applies, they fall back
 * to the base clothing data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    [CreateAssetMenu(menuName = "Garrato/Avatar/Swappable ClothingAsset")]
    public class SwappableClothingAsset : ClothingAsset
    {
        [System.Serializable]
        public class SwappedClothingAsset
        {
            public string variableID;
            public ClothingAsset asset;
        }

        public List<SwappedClothingAsset> swappingAssets;

        public override ClothingAssetType GetClothingAssetType(BodyType bodyType, BlackboardWrapper blackboard = null)
        {
            ClothingAsset swappedAsset = GetSwappedClothingAsset(blackboard);
            if (swappedAsset != null)
            {
                // The swapped asset receives the same blackboard, so a swapped asset that is
                // itself swappable can swap again.
                return swappedAsset.GetClothingAssetType(bodyType, blackboard);
            }

            return base.GetClothingAssetType(bodyType, blackboard);
        }

        public override ClothingMesh GetClothingMesh(BodyType bodyType, string clothingSlot,
            BlackboardWrapper blackboard = null)
        {
            ClothingAsset swappedAsset = GetSwappedClothingAsset(blackboard);
            if (swappedAsset != null)
            {
                return swappedAsset.GetClothingMesh(bodyType, clothingSlot, blackboard);
            }

            return base.GetClothingMesh(bodyType, clothingSlot, blackboard);
        }

        private ClothingAsset GetSwappedClothingAsset(BlackboardWrapper blackboard)
        {
            // Without a blackboard, no swap happens.
            if (blackboard == null) return null;

            // Entries are checked in list order, and the first whose bool variable exists and is
            // true wins. If that winning entry has no asset, the result is null, which also falls
            // back to the base data.
            foreach (SwappedClothingAsset asset in swappingAssets)
            {
                if (blackboard.ContainsVariable<bool>(asset.variableID) &&
                    blackboard.GetValue<bool>(asset.variableID) == true)
                {
                    return asset.asset;
                }
            }

            return null;
        }
    }
}
