/*
 * Asset data for a currency item with no settings beyond ItemData's; its runtime type is
 * CurrencyItem.
 */
using UnityEngine;

namespace Garrato.Item
{
    [CreateAssetMenu(menuName = "Garrato/Item/Currency Item")]
    public class CurrencyItemData : ItemData
    {
        public override System.Type GetItemType()
        {
            return typeof(CurrencyItem);
        }
    }
}
