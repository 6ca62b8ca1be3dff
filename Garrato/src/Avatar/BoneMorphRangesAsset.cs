using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Per-race limits for the bone morphs of a body type; a look value of 0..1 is mapped onto
    /// minValue..maxValue.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Avatar/Bone Morph Ranges")]
    public class BoneMorphRangesAsset : ScriptableObject
    {
        public BodyType bodyType;

        public List<BoneMorphRange> boneMorphRanges = new List<BoneMorphRange>();

        /// <summary>
        /// Returns the first entry with this name, or null when there is none.
        /// </summary>
        public BoneMorphRange GetBoneMorphRange(string name)
        {
            if (boneMorphRanges == null) return null;
            foreach (var range in boneMorphRanges)
            {
                if (range.name == name)
                {
                    return range;
                }
            }
            return null;
        }
    }

    [System.Serializable]
    public class BoneMorphRange
    {
        public BoneMorphRange(string name)
        {
            this.name = name;
        }

        public string name;
        public float minValue;
        public float maxValue = 1f;
    }
}
