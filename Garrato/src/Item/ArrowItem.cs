/*
 * Arrow ammunition whose damage is fixed by its data, scaled by the attacker's marksman skill and
 * agility, then passed through a modifier stack. Per-projectile enchantment instances are built on
 * the first OnProjectileCreate from the bow's enchantments plus the arrow's own, and released in
 * OnProjectileDestroy, so creation must come before destruction. The arrow shows in the HUD only
 * while the owner's bow uses its slot, and quickslot selection equips it rather than using it.
 */
using Garrato.Avatar;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Equip item for arrows.
    /// </summary>
    public class ArrowItem : EquipItem, IEquippedHUDItem, IQuickslotItem
    {
        /// <summary>
        /// Event triggered when the projectile hits something
        /// </summary>
        public Action<Vector3, IDamagable, CharacterBase> OnProjectileHitEvent;
        [SerializeField]
        public new ArrowItemData itemData {
            get { return (ArrowItemData)m_itemData; }
            set { m_itemData = value; }
        }
        public override string ItemAttributeId { get { return CoreStats.agility; } }

        public override string ItemStatId { get { return CoreStats.marksman; } }

        /// <summary>
        /// Indepependant of visiblity, whether arrow is part of a shot
        /// </summary>
        public bool IsShot;

        private float damageStat;
        public EventStack<float, DamageContext> ModifyDamageOut = new EventStack<float, DamageContext>();
        private List<EnchantmentInstance> projectileEnchantmentInstances;

        public override void Init()
        {
            base.Init();
            // Damage comes straight from the data without a roll, so it is set at Init rather than
            // at state creation.
            CalculateStats();
        }

        public override string GetTooltipItemType()
        {
            return "Arrow";
        }

        public override void CalculateStats()
        {
            damageStat = itemData.damage.Get();
        }

        /// <summary>
        /// Triggers projectile hit, which transfers the damage to hit target
        /// </summary>
        public void TriggerHit(Vector3 position, IDamagable damagable, CharacterBase hitCharacter, DamageContext damageContext)
        {
            OnProjectileHitEvent?.Invoke(position, damagable, hitCharacter);
            // A hit character is passed on in preference to the plain damagable target.
            OnDamageTarget?.Invoke(hitCharacter != null ? (IDamagable)hitCharacter : damagable, damageContext);
        }

        public float GetBasicDamageValue()
        {
            return damageStat;
        }

        public float CalculateDamage(DamageContext content)
        {
            // Indexes the stats directly, so the attacker must have both an agility entry and a
            // marksman entry.
            var agility = content.attacker.Stats.attributes.stats[CoreStats.agility].Value;
            var marksman = content.attacker.Stats.skills.stats[CoreStats.marksman].Value;

            var result = damageStat;
            result *= marksman * RPGBalanceSheet.Instance.arrowDamageSkillMult + RPGBalanceSheet.Instance.arrowDamageSkillAdd;
            // For example, damage 10, marksman 20, skill mult 0.05 and skill add 1 give ×2;
            // agility 10, attribute mult 0.02 and add 1 give ×1.2; the total is 24 before the
            // modifier stack.
            result *= agility * RPGBalanceSheet.Instance.arrowDamageAttributeMult + RPGBalanceSheet.Instance.arrowDamageAttributeAdd;

            return ModifyDamageOut.RunStack(result, content);
        }

        public void OnProjectileCreate(CharacterBase owner, GameObject projectile, List<EnchantmentInstance> bowEnchantments)
        {
            // The list is built only once per shot: later calls before OnProjectileDestroy reuse
            // the same instances instead of adding the bow's enchantments again.
            if (projectileEnchantmentInstances == null)
            {
                // Copies the bow's list, so adding the arrow's own enchantments leaves the
                // caller's list unchanged.
                projectileEnchantmentInstances = new List<EnchantmentInstance>(bowEnchantments);

                foreach (var ench in enchantmentStates)
                {
                    projectileEnchantmentInstances.Add(
                        ench.data.CreateEnchantmentInstance(this, ench.level, ench.visualLevel)
                    );
                }
            }

            foreach (var ench in projectileEnchantmentInstances)
            {
                ench.OnProjectileCreate(Character, projectile.gameObject);
                ench.ApplyToVisual(projectile.gameObject);
            }
        }

        public void OnProjectileDestroy(GameObject projectile)
        {
            if (projectileEnchantmentInstances != null)
            {
                foreach (var ench in projectileEnchantmentInstances)
                {
                    ench.OnProjectileDestroy(projectile.gameObject);
                    ench.UnApplyToVisual(projectile.gameObject);
                }

                // Cleared so that the next projectile rebuilds its instances from the bow
                // enchantments current at that time.
                projectileEnchantmentInstances = null;
            }
        }

        float IQuickslotItem.GetTotalQuickUseCooldownDuration()
        {
            return 0f;
        }

        bool IQuickslotItem.TriggerQuickUse(Action onComplete)
        {
            return false;
        }

        bool IQuickslotItem.EnableQuickUse(bool isPlayer)
        {
            return false;
        }

        /// <summary>
        /// Selection equips an unequipped arrow, and onComplete fires only when Equip succeeds;
        /// nothing happens if the arrow is already equipped.
        /// </summary>
        void IQuickslotItem.TriggerQuickSelection(Action onComplete)
        {
            if (!equipped)
            {
                var success = Equip(false);

                if (success)
                {
                    onComplete?.Invoke();
                }
            }
        }

        bool IEquippedHUDItem.ShowInHud { 
            get {
                // Assumes the arrow sits in an inventory that has an owner character.
                var bow = inventory.OwnerChar.equippedItems.GetItem(ItemSlotType.Weapon) as BowItem;
                if (bow == null) { return false; }
                return filledSlots.Contains(bow.itemData.projectileSlot.Get());
            } 
        }

        float IEquippedHUDItem.CooldownRemainingDuration { get { return -1; } }

        float IEquippedHUDItem.TotalCooldownDuration { get { return -1; } }

        Action IEquippedHUDItem.OnFailDueToCooldown { get; set; }

        public override List<ItemStatInfo> GetItemStatInfos()
        {
            var infos = base.GetItemStatInfos();

            var damageInfo = ItemStatInfo.GetComparisonTooltip<ArrowItem>(this, it => it.damageStat, "Damage", "").Indent(-1).LargeText();
            // Knockback is shown divided by 50 and rounded, so a strength of 260 shows as 5.
            var knockbackInfo = ItemStatInfo.GetComparisonTooltip<ArrowItem>(this, it => Mathf.RoundToInt(it.itemData.knockbackStrength.Get() / 50f), "Knockback Strength", "");

            infos.Add(damageInfo);
            infos.Add(knockbackInfo);

            return infos;
        }
    }
}
