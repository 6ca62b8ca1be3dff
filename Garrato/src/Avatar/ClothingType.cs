/*
 * Defines a clothing category: its rig, the ordered slots it can fill, and lists of slot ids to
 * hide or show. Slot order matters, because GetIndexOfClothingSlot returns the position that
 * ClothingMesh bit masks refer to. Reordering clothingSlots therefore changes which meshes match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    [CreateAssetMenu(menuName = "Garrato/Avatar/ClothingType")]
    public class ClothingType : ScriptableObject
    {
        public RigBase rig;
        /// <summary>
        /// Uses the nested ClothingType.ClothingSlot, not the namespace-level ClothingSlot.
        /// </summary>
        public List<ClothingSlot> clothingSlots;
        public List<string> hideBodySlots;
        public List<string> hideClothingSlots;
        public List<string> showDisabledByDefaultClothingSlots;

        /// <summary>
        /// Null entries are skipped but still counted. The first match wins, and -1 means the id
        /// was not found.
        /// </summary>
        public int GetIndexOfClothingSlot(string id)
        {
            for (int i = 0; i < clothingSlots.Count; i++)
            {
                if (clothingSlots[i] != null && clothingSlots[i].id == id)
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Lists the rig's body slot ids, not this type's clothing slots.
        /// </summary>
        public List<string> GetAllSlots()
        {
            var bodySlots = rig.BodySlots.slots;
            var result = new List<string>();
            foreach (var bodySlot in bodySlots)
            {
                result.Add(bodySlot.id);
            }

            return result;
        }

        [System.Serializable]
        public class ClothingSlot
        {
            public string id;
            public bool disableByDefault;
        }
    }
}
