/*
 * Equips a second enchantment only within a time range. Init builds the inner instance, so it must
 * run before OnEquip. OnEquip uses TimeManager to schedule equip and unequip callbacks at the
 * range's start and end, and it equips at once if the range's Success check passes. OnUnequip
 * unschedules both and unequips the inner enchantment, and the enchantmentEquipped flag keeps the
 * callbacks from equipping or unequipping twice.
 */
using UnityEngine;

namespace Garrato.Item
{
    public class TimedEnchantmentEffect : EnchantmentEffect
    {
        [SerializeField]
        private EnchantmentData enchantmentToApply;
        [SerializeField]
        private LeveledFloat enchantmentLevel;
        [SerializeField]
        private TimeRangeAsset timeRange;

        EnchantmentInstance createdInstance;
        bool enchantmentEquipped;

        public override void Init(EnchantmentInstance instance)
        {
            base.Init(instance);

            float level = enchantmentLevel.GetValue(instance.Level);

            // The level taken from enchantmentLevel at the outer level is passed as both level
            // arguments.
            createdInstance = enchantmentToApply.CreateEnchantmentInstance(instance.EquipItem, level, level);
        }

        public override void OnEquip()
        {
            base.OnEquip();

            TimeManager.Instance.ScheduleTimeEvent(timeRange.timeRange.timeStart, EquipEnchantment);
            TimeManager.Instance.ScheduleTimeEvent(timeRange.timeRange.TimeEnd, UnequipEnchantment);

            if (timeRange.timeRange.Success())
            {
                createdInstance.OnEquip(EnchantmentInstance.CharacterOwner);
                enchantmentEquipped = true;
            }
        }

        public override void OnUnequip()
        {
            base.OnUnequip();

            TimeManager.Instance.UnscheduleTimeEvent(timeRange.timeRange.timeStart, EquipEnchantment);
            TimeManager.Instance.UnscheduleTimeEvent(timeRange.timeRange.TimeEnd, UnequipEnchantment);

            // Called whether or not the inner enchantment is equipped right now.
            createdInstance.OnUnEquip();
            enchantmentEquipped = false;
        }

        private void EquipEnchantment()
        {
            if (!enchantmentEquipped)
            {
                createdInstance.OnEquip(EnchantmentInstance.CharacterOwner);
                enchantmentEquipped = true;
            }
        }

        private void UnequipEnchantment()
        {
            if (enchantmentEquipped)
            {
                createdInstance.OnUnEquip();
                enchantmentEquipped = false;
            }
        }

        public override float GetAIValue(float level, CharacterBase owner = null)
        {
            // Scores the inner enchantment only while Success passes; otherwise it reports zero.
            if (timeRange.timeRange.Success())
            {
                return enchantmentToApply.GetAIValue(enchantmentLevel.GetValue(level), owner);
            } 

            return 0f;
        }
    }
}
