/*
 * Lockpick item data: adds a configurable success chance and makes ItemData.CreateItemInstance
 * build a LockpickItem.
 */
using System;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Item data for lockpick items
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Item/Lockpick")]
    public class LockpickItemData : ItemData
    {
        [Header("Lockpick")]
        public Parameter<float> successChance = new Parameter<float>();

        public override System.Type GetItemType()
        {
            return typeof(LockpickItem);
        }
    }
}
