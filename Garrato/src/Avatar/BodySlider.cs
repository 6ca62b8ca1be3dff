using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// A body shape slider: moves and scales a set of bones by amount. Adding with remove set
    /// takes the same amount off again, so a slider can be changed by removing and re-adding it.
    /// </summary>
    [Serializable]
    public class BodySlider
    {
        public string name;
        public float amount;
        public List<BoneOffset> bones = new List<BoneOffset>();

        [Serializable]
        public class BoneOffset
        {
            public string bone;
            public Vector3 position;
            public Vector3 scale;
        }

        /// <summary>
        /// Applies position offset times amount and scale offset times amount to the named bones
        /// (names compared ignoring case); with remove the offsets are subtracted.
        /// </summary>
        public void AddToBones(Transform[] rigBones, bool remove)
        {
            if (rigBones == null || bones == null) return;
            float sign = remove ? -1f : 1f;
            foreach (BoneOffset offset in bones)
            {
                foreach (Transform rigBone in rigBones)
                {
                    if (rigBone == null || !string.Equals(rigBone.name, offset.bone, StringComparison.OrdinalIgnoreCase)) continue;
                    rigBone.localPosition += offset.position * (amount * sign);
                    rigBone.localScale += offset.scale * (amount * sign);
                }
            }
        }
    }

    [Serializable]
    public class BodySliderList
    {
        public List<BodySlider> sliders = new List<BodySlider>();
    }

    [CreateAssetMenu(menuName = "Garrato/Avatar/Body Slider List")]
    public class BodySliderListAsset : ScriptableObject
    {
        public BodySliderList list;
    }
}
