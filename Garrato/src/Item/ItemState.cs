using System;

namespace Garrato.Item
{
    /// <summary>
    /// Saved state of one item. BaseItem saves it only for stolen items; item kinds derive their
    /// own states from it (e.g. EquipItem.EquipItemState) and must keep isStolen.
    /// </summary>
    [Serializable]
    public class ItemState
    {
        public bool isStolen;
    }
}
