using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Maps rig-independent bone ids (e.g. "right_hand") to the bone names of one rig.
    /// </summary>
    [Serializable]
    public class BoneList
    {
        public List<BoneEntry> bones = new List<BoneEntry>();

        [Serializable]
        public class BoneEntry
        {
            public string id;
            public string bone;
        }
    }

    [CreateAssetMenu(menuName = "Garrato/Avatar/Bone List")]
    public class BoneListAsset : ScriptableObject
    {
        public BoneList list;
    }
}
