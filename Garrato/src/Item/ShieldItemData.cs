using System;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Item data for shield items
    /// </summary>
    [Serializable]
    [CreateAssetMenu(menuName = "Garrato/Item/Shield")]
    public class ShieldItemData : PrimaryHandItemData
    {
        /// <summary>
        /// Shields reuse every primary-hand setting and differ only in the runtime item type.
        /// </summary>
        public override Type GetItemType()
        {
            return typeof(ShieldItem);
        }
    }
}
