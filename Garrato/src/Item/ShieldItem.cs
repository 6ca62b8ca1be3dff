/*
 * A shield is a hand item that takes only the alternate weapon slot, attaches to the left hand and
 * gives a constant AI value of 1. All of its other behaviour comes from PrimaryHandItem.
 */
using System.Collections.Generic;
using Garrato.Animation;
using UnityEngine;

namespace Garrato.Item
{
    public class ShieldItem : PrimaryHandItem, IAIItem
    {
        [SerializeField]
        public new ShieldItemData itemData
        {
            get => (ShieldItemData) m_itemData;
            set => m_itemData = value;
        }

        float IAIItem.GetAIValue(bool isEnemy)
        {
            return 1f;
        }

        public override List<ItemSlotType> GetSlots()
        {
            return new List<ItemSlotType>() { ItemSlotType.AltWeapon};
        }

        protected override string GetHandBone()
        {
            return "lefthand";
        }
    }
}
