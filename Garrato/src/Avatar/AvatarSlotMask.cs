using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Hides clothing and body slots from an avatar, e.g. the head in first person.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Avatar/Slot Mask")]
    public class AvatarSlotMask : ScriptableObject
    {
        public List<string> hiddenClothingSlots = new List<string>();
        public List<string> hiddenBodySlots = new List<string>();
        public List<string> hiddenBoneColliders = new List<string>();
        public bool disableShadows;

        public bool ShowClothingSlot(string slot)
        {
            return hiddenClothingSlots == null || !hiddenClothingSlots.Contains(slot);
        }

        public bool ShowBodySlot(string slot)
        {
            return hiddenBodySlots == null || !hiddenBodySlots.Contains(slot);
        }

        /// <summary>
        /// Whether the avatar gets a hit collider for this bone (mirrored bones by their base name).
        /// </summary>
        public bool ShowBoneCollider(string boneName)
        {
            return hiddenBoneColliders == null || !hiddenBoneColliders.Contains(boneName);
        }
    }
}
