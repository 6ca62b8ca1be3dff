/*
 * Serialized morph definitions. Each BoneMorph scales one named bone between minScale and
 * maxScale, each OffsetMorph shifts between two offsets, and both look up their state in the
 * character's looks by name.
 */
using UnityEngine;

namespace Garrato.Avatar
{
    [System.Serializable]
    public class BoneMorphList
    {
        [System.Serializable]
        public class BoneMorph
        {
            public string name;
            public string bone;
            public Vector3 maxScale;
            public Vector3 minScale;
        }

        [System.Serializable]
        public class OffsetMorph
        {
            public string name;
            public Vector3 minOffset;
            public Vector3 maxOffset;
        }

        public System.Collections.Generic.List<BoneMorph> boneMorphs;
        public System.Collections.Generic.List<OffsetMorph> offsetMorphs;
    }
}
