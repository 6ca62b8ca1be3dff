/*
 * Holds one enchantment applied to one equip item, with private copies of the asset's effects. The
 * owner character is set at construction from the item and again by OnEquip or OnProjectileCreate.
 * OnUnEquip and OnProjectileDestroy clear it only after the effects have run, so effects can still
 * read it during teardown. Each lifecycle and visual method forwards to every copied effect in
 * list order.
 */
using System.Collections.Generic;
using Sirenix.Serialization;
using UnityEngine;

namespace Garrato.Item
{
    public class EnchantmentInstance
    {
        public float BaseLevel { get; set; }
        public float Level
        {
            get
            {
                float value = BaseLevel;

                // Scaling applies only while an owner is set. BaseLevel 2 with a skill modifier of
                // 1.5 gives 3 when equipped and 2 without an owner. A missing EquipItem counts as
                // a modifier of 1.
                if (CharacterOwner != null)
                {
                    value *= EquipItem?.GetEnchantmentLevelSkillModifier() ?? 1;
                }

                return value;
            }
        }
        /// <summary>
        /// Stored apart from BaseLevel and never scaled here.
        /// </summary>
        public float VisualLevel { get; private set; }
        public EnchantmentData EnchantmentData { get; private set; }
        public EquipItem EquipItem { get; private set; }
        public CharacterBase CharacterOwner { get; private set; }
        public bool IsHidden { get; set; }
        public bool IsNoSave { get; set; }

        private readonly List<EnchantmentEffect> effects;

        /// <summary>
        /// This constructor makes a copy of the enchantment effects, this means that changes to the effect values during runtime is possible.
        /// </summary>
        public EnchantmentInstance(EquipItem item, EnchantmentData data, float level, float visualLevel)
        {
            EquipItem = item;
            EnchantmentData = data;
            BaseLevel = level;
            VisualLevel = visualLevel;
            effects = new List<EnchantmentEffect>();
            // item must be non-null here. An item without a character leaves the owner null until
            // OnEquip.
            if (item.Character != null)
            {
                CharacterOwner = item.Character;
            }
            // Copy all effects to this instance.
            for (int i = 0; i < EnchantmentData.effects.Count; i++)
            {
                // Odin's deep copy gives each instance its own effect objects. Init binds each
                // copy to this instance, so the effect can reach this instance's item and owner.
                EnchantmentEffect copy = SerializationUtility.CreateCopy(EnchantmentData.effects[i]) as EnchantmentEffect;
                copy.Init(this);
                effects.Add(copy);
            }
        }

        public void OnEquip(CharacterBase character)
        {
            CharacterOwner = character;
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].OnEquip();
            }
        }

        public void OnUnEquip()
        {
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].OnUnequip();
            }
            CharacterOwner = null;
        }

        public void OnProjectileCreate(CharacterBase character, GameObject projectile)
        {
            CharacterOwner = character;
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].OnProjectileCreate(projectile);
            }
        }

        public void OnProjectileDestroy(GameObject projectile)
        {
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].OnProjectileDestroy(projectile);
            }
            CharacterOwner = null;
        }

        public void ApplyToVisual(GameObject visual)
        {
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].OnApplyToVisual(visual);
            }
        }

        public void UnApplyToVisual(GameObject visual)
        {
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].OnUnApplyToVisual(visual);
            }
        }
    }
}
