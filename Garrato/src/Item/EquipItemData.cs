/*
 * Base asset data for equippable items: enchantment level and cost, equip sounds, the slots the
 * item may occupy, leveled enchantments, and an optional extra body object with its hook.
 * Subclasses override GetItemType and can turn off ShowUsableSlots, as HandItemData does.
 */
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// A concrete, serializable subclass so the slot list is stored under a named, non-generic
    /// type.
    /// </summary>
    [Serializable]
    public class ItemSlotTypeListParameter : Parameter<List<ItemSlotType>>
    {
    }

	[CreateAssetMenu(menuName = "Garrato/Item/Equippable")]
    public class EquipItemData : ItemData
    {
        public Parameter<float> enchantmentLevel = new Parameter<float>();
        /// <summary>
        /// The enchantment cost multiplier starts at 1 on new assets.
        /// </summary>
        public Parameter<float> enchantmentCostMultiplier = new Parameter<float>(1f);
        public Parameter<List<RaltadexAudioClip>> onEquipSound = new Parameter<List<RaltadexAudioClip>>();
        [Tooltip("If true, the item uses multiple slots at once. If false, the item will use one slot, with multiple slots it could use")]
        public Parameter<bool> useMultipleSlots = new Parameter<bool>();
        public ItemSlotTypeListParameter usableSlots = new ItemSlotTypeListParameter();
        [OdinSerialize] public SmartListParameter<LeveledEnchantmentData> enchantments = new SmartListParameter<LeveledEnchantmentData>();
        public Parameter<bool> disableEnchantmentNaming = new Parameter<bool>();
        public Parameter<GameObject> additionalBodyObject = new Parameter<GameObject>();
        public Parameter<ItemHook> additionalBodyHook = new Parameter<ItemHook>();

        public override Type GetItemType()
        {
            return typeof(EquipItem);
        }

        protected virtual bool ShowUsableSlots()
        {
            return true;
        }
    }
}
