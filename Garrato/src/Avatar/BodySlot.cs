using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// A part of the bare body (head, torso, hands...) that clothing can hide, matched by id.
    /// </summary>
    [Serializable]
    public class BodySlot
    {
        public string id;
    }

    [Serializable]
    public class BodySlotList
    {
        public List<BodySlot> slots = new List<BodySlot>();
    }

    [CreateAssetMenu(menuName = "Garrato/Avatar/Body Slot List")]
    public class BodySlotListAsset : ScriptableObject
    {
        public BodySlotList list;
    }

    /// <summary>
    /// The mesh a body skin shows for one body slot, and which of the skin's avatar materials it
    /// uses.
    /// </summary>
    [Serializable]
    public class BodySlotMesh
    {
        public string slotId;
        public Mesh mesh;
        public int materialIndex;
        public bool enableBlendMorphs = true;
    }
}
