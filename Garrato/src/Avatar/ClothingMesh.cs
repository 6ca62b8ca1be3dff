/*
 * One mesh and material piece of a clothing asset, with a bit mask of the clothing-type slots it
 * covers. Slot lookups go through the owning asset's clothing type and return empty lists when no
 * asset is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    [Serializable]
    public class ClothingMesh
    {
        public Mesh mesh;
        public Material material;
        public bool enableBlendMorphs;
        [HideInInspector] 
        public ClothingAsset asset;
        [HideInInspector]
        public int clothingSlots;

        /// <summary>
        /// Returns the clothing type's own list rather than a copy. It lists every slot of the
        /// type, not just those set in clothingSlots.
        /// </summary>
        public List<ClothingType.ClothingSlot> GetClothingSlots()
        {
            if (asset == null)
            {
                return new List<ClothingType.ClothingSlot>();
            }
            return asset.clothingType.clothingSlots;
        }
        
        public List<string> GetClothingSlotIDs()
        {
            var result = new List<string>();
            
            if (asset == null)
            {
                return result;
            }
        
            foreach (var slot in asset.clothingType.clothingSlots)
            {
                result.Add(slot.id);
            }

            return result;
        }
    }
}
