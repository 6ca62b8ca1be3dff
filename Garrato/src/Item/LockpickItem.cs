/*
 * Item with no behaviour of its own; it only exposes its data as LockpickItemData.
 */
using Garrato.UI;
using UnityEngine;
using static CharacterBase;

namespace Garrato.Item
{
    public class LockpickItem : BaseItem
    {
        public new LockpickItemData itemData { get { return m_itemData as LockpickItemData; } }
    }
}
