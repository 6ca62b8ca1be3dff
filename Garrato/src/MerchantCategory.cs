/*
 * Asset holding one ItemFilter, created from the Garrato item menu.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Item/Merchant Category")]
    public class MerchantCategory : ScriptableObject
    {
        public ItemFilter filter;
    }
}
