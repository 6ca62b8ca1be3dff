/*
 * Asset holding a list of ClothingSlot entries, each a string id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    public class ClothingSlotList : ScriptableObject
    {
        public List<ClothingSlot> clothingSlots;
    }
}
