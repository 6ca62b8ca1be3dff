/*
 * Runs a spell held in the hand, as either a slate or a consumable scroll. It creates a spell
 * instance on unsheath and destroys it on sheath or unequip, and passes aim, attack and quick-use
 * calls to that instance. An effective spell level is derived from the caster's skill and
 * intelligence using balance-sheet values. That level drives mana cost, tooltips, aim direction
 * and instance creation. Quick use can build a temporary instance, or briefly unsheath the held
 * one, when the item is not ready in hand. Successful scroll casts remove one item from the stack
 * unless noRequirements is set.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Garrato.Utility;
using Garrato.UI;
using Garrato.Animation;

namespace Garrato.Item
{
    public partial class SlateSpellItem : PrimaryHandItem, IQuickslotColored, IAIRangedItem, IAttackingItem, IHoverItem, IStatusEffectTooltipItem, IAimingItem
    {
        [SerializeField]
        public new SlateSpellItemData itemData { get => (SlateSpellItemData)m_itemData; set { m_itemData = value; } }
        /// <summary>
        /// Falls back to white when there is no spell or spell colour, and forces alpha to 1 so the
        /// quickslot tint is never transparent.
        /// </summary>
        Color IQuickslotColored.QuickslotColor => (itemData.spellData.Get()?.spellData.Color?.color ?? Color.white).WithAlpha(1);

        /// <summary>
        /// Non-null while the item is unsheathed, and briefly during a quick use that had to create
        /// its own instance.
        /// </summary>
        private SpellInstance spellInstance = null;
        /// <summary>
        /// True only between starting a quick-use animation and its delayed trigger; AllowAim
        /// refuses during that window.
        /// </summary>
        private bool isQuickCasting = false;
        /// <summary>
        /// When true, the mana checks are skipped and scrolls are not consumed on casting.
        /// </summary>
        private bool noRequirements = false;

        public void SetNoRequirements(bool noRequirements)
        {
            this.noRequirements = noRequirements;
        }

        public bool EnableRanged()
        {
            return true;
        }

        public float GetAIValue(bool isEnemy)
        {
            // A victim is looked up only when isEnemy is false and the carrier is an NPC;
            // otherwise the spell is valued with a null victim.
            CharacterBase victim = !isEnemy ? ((Character as NonPlayerCharacter)?.aiController.Targetter.CurrentTarget) : null;
            float damage = itemData.spellData.Get().spellData.GetAIValue(itemData.spellData.Get().level, Character, victim);
            for (int i = 0; i < enchantmentStates.Count; i++)
            {
                // The enchantment's effective level is its state level times the skill modifier
                // times the item's enchantment level, e.g. 2 × 1.5 × 1 = 3.
                damage += enchantmentStates[i].data.GetAIValue(enchantmentStates[i].level * GetEnchantmentLevelSkillModifier() * itemData.enchantmentLevel.Get(), Character);
            }
            return damage;
        }

        public void AIShoot(float aimAmount)
        {
            var npc = Character as NonPlayerCharacter;
            // Requires the carrier to be a NonPlayerCharacter; the item is equipped first so the
            // following auto attack uses it.
            npc.AIEquipItem(this, true);
            npc.AutoAttack(aimAmount);
        }

        public virtual bool GetAimDirection(Vector3 startPosition, Vector3 targetPosition, out Vector3 direction)
        {
            return itemData.spellData.Get().spellData.GetRangedAttackAimDirection(Character, startPosition, targetPosition, GetSpellInstanceLevel(), out direction);
        }

        public virtual Vector3 GetShootLocation()
        {
            // The flag is negated, so the left-hand shoot position is used unless the item
            // attaches to the right hand.
            return Character.GetShootPosition(!itemData.attachToRighthand.Get());
        }

        public RangedItemAIBehavior GetBehaviorData()
        {
            return itemData.spellData.Get().spellData.itemBehavior;
        }

        public override float CooldownRemainingDuration
        {
            get
            {
                LeveledSpellData data = itemData.spellData.Get();
                float duration = (data.spellData.castCooldown).GetValue(data.level);
                // Returns -1 to mean no cooldown. Example: a cooldown of 5 cast at time 10 gives 3
                // at time 12 and -1 from time 15 on.
                if (duration == 0) return -1; // If zero cooldown then doesn't apply
                // Cooldown hasn't finished
                if (lastCastTime + duration > Time.time)
                {
                    return duration - (Time.time - lastCastTime);
                }
                return -1;
            }
        }

        public override float TotalCooldownDuration
        {
            get
            {
                LeveledSpellData data = itemData.spellData.Get();
                float duration = (data.spellData.castCooldown).GetValue(data.level);
                // Reports the full duration only while a cooldown is running, so callers can
                // compute a fill fraction together with CooldownRemainingDuration.
                if (duration == 0) return -1; // If zero cooldown then doesn't apply
                // Cooldown not fnished
                if (lastCastTime + duration > Time.time)
                {
                    return duration;
                }
                return -1;
            }
        }

        /// <summary>
        /// Set only by a successful AttackTrigger; quick use does not start this cooldown.
        /// </summary>
        private float lastCastTime = 0;

        public override bool ShowInHud => true;

        void IHoverItem.OnHoverStateChange(bool hoverState)
        {
            // Without spell data the mana-cost preview is never sent.
            if (itemData.spellData.Get()?.spellData == null) return;
            foreach (var spellEffect in itemData.spellData.Get().spellData.Spells)
            {
                spellEffect.OnHoverStateChange(hoverState, itemData.spellData.Get().level);
            }

            // Previews the mana cost on the player's mana bar while hovered; a zero delta is sent
            // when hover ends.
            MessagingSystem.SendLegacyMessage(new PlayerBarsUI.HoverModifyMaxedStatMessage()
            {
                stat = PlayerCharacter.instance.Stats.mana,
                delta = hoverState ? -GetManaCost() : 0,
            });
        }

        Dictionary<LeveledStatusEffect, string> IStatusEffectTooltipItem.GetStatusEffectTooltips()
        {
            LeveledSpellData data = itemData.spellData.Get();
            // Returns an empty dictionary rather than null, so callers can iterate without
            // checking.
            if (data?.spellData == null) return new Dictionary<LeveledStatusEffect, string>();
            return data.spellData.GetStatusEffectTooltips(data.level);
        }

        public override string GetFullItemName()
        {
            string itemName = itemData.itemName.Get();
            LeveledSpellData data = itemData.spellData.Get();

            if (data.spellData == null) return itemName;

            // The level becomes a numeral for the "{lvl}" placeholder, e.g. level 3 gives "III";
            // "{name}" takes the spell's name.
            string rank = RomanNumerals.ToRoman(data.level);

            return itemName.Replace("{lvl}", rank).Replace("{name}", data.spellData.spellName);
        }
        public override int GetFullItemMoneyValue()
        {
            SpellData data = itemData.spellData.Get().spellData;
            if (data == null) return 0;

            RPGBalanceSheet balance = RPGBalanceSheet.Instance;

            float valuePerLevel = data.moneyCost;
            float level = itemData.spellData.Get().level;

            // The price is the balance curve at the spell level, times the spell's moneyCost,
            // times the item multiplier. Example: 10 × 1.5 × 2 = 30.
            float totalCost = balance.spellMoneyCost.GetFloat((int)level);
            totalCost *= valuePerLevel;

            float multiplier = itemData.costMultiplier.Get();
            return Mathf.RoundToInt(totalCost * multiplier);
        }
        public override Sprite GetIcon()
        {
            // The spell's own icon is used only for slates; scrolls fall through to the item icon
            // and then to the category default.
            if (itemData.spellData.Get()?.spellData?.icon != null && !itemData.isSpellScroll.Get()) return itemData.spellData.Get().spellData.icon;
            if (itemData.icon.Get() != null)
            {
                return itemData.icon.Get();
            }

            return itemData.category.Get()?.defaultItemIcon;
        }
        public override string GetTooltipDescription()
        {
            string desc = base.GetTooltipDescription();
            // The separator is added only after a non-empty base text. Trim removes stray newlines
            // when either part is empty.
            if (!string.IsNullOrEmpty(desc)) desc += "\n";
            LeveledSpellData data = itemData.spellData.Get();
            float spellLevel = GetSpellInstanceLevel();
            desc += data.spellData.GetTooltip(spellLevel);
            desc = desc.Trim('\n');
            return desc;
        }

        public override List<ItemStatInfo> GetItemStatInfos()
        {
            var stats = base.GetItemStatInfos();
            // The comparison value is the mana cost at the effective level, or 0 for an item with
            // no spell.
            ItemStatInfo manaUsage =
                ItemStatInfo.GetComparisonTooltip<SlateSpellItem>(
                    this, 
                    it => 
                    {
                        if (it.itemData.spellData.Get()?.spellData == null)
                        {
                            return 0;
                        }
                        return it.GetManaCost();
                    },
                    "Mana Usage").Indent(-1).LargeText();
            stats.Add(manaUsage);

            return stats;
        }

        protected override bool EnableSpawningOnSheath()
        {
            return itemData.spawnWhenSheathed.Get();
        }

        public override float GetTotalQuickUseCooldownDuration()
        {
            LeveledSpellData data = itemData.spellData.Get();
            return data.spellData.quickUseCooldown.GetValue(data.level);
        }
        public override bool EnableQuickUse(bool isPlayer)
        {

            // Quick use is offered only while not equipped. As a side effect, the mana check fires
            // the not-enough-mana feedback even though this is a query.
            if (equipped) return false;
            LeveledSpellData data = itemData.spellData.Get();
            if (data?.spellData == null)
            {
                return false;
            }
            if (inventory.OwnerChar.Stats.mana.Value < GetManaCost() && !noRequirements)
            {
                inventory.OwnerChar.Stats.TriggerOnNotEnoughMana();
                return false;
            }
            return data.spellData.SupportsQuickUse(isPlayer);
        }
        public override string GetTooltipItemType()
        {
            // Combines the spell's stat name with " Scroll" or " Slate".
            return itemData.spellData.Get().spellData.statType.statName + (itemData.isSpellScroll.Get() ? " Scroll" : " Slate");
        }
        public override (string id, int amount) GetMinimumStat()
        {
            StatType stat = itemData.spellData.Get().spellData?.statType;
            int level = itemData.spellData.Get().level;
            if (stat == null)
            {
                return (null, 0);
            }

            // Example: an add of 5, a mult of 10 and level 2 give 25. A scroll multiplier of 0.5
            // gives 12.5, which Mathf.RoundToInt rounds to the even value 12.
            float amount = RPGBalanceSheet.Instance.spellMinimumSkillRequirementAdd + level * RPGBalanceSheet.Instance.spellMinimumSkillRequirementMult;

            if (itemData.isSpellScroll.Get())
            {
                amount *= RPGBalance.Instance.spellScrollRequirementMultiplier;
            }

            return (stat.id, Mathf.RoundToInt(amount));
        }

        private float GetSpellInstanceLevel()
        {
            // Falls back to the player when the item has no carrier, so tooltips and costs still
            // resolve.
            CharacterBase caster = Character != null ? Character : PlayerCharacter.instance;
            float level = itemData.spellData.Get().level;
            float positiveMult = itemData.spellData.Get().spellData.statPositiveMult;
            float negativeMult = itemData.spellData.Get().spellData.statNegativeMult;
            float intelligence = caster.Stats.attributes.stats[CoreStats.intelligence].Value;
            float statLevel = caster.Stats.skills.stats[itemData.spellData.Get().spellData.statType.id].Value;
            float skillAdd = RPGBalanceSheet.Instance.spellLevelSkillAdd;
            float skillMult = RPGBalanceSheet.Instance.spellLevelSkillMult;
            float attributeAdd = RPGBalanceSheet.Instance.spellLevelAttributeAdd;
            float attributeMult = RPGBalanceSheet.Instance.spellLevelAttributeMult;

            // A caster below the minimum stat requirement gets the balance-sheet penalty
            // multiplier instead of 1.
            float minimumSkillMultiplier = PassesMinimumStat(caster) ? 1 : RPGBalanceSheet.Instance.spellLevelMinimumSkillMultiplier;

            // Calculate total multiplier
            float level_multiplier = (statLevel * skillMult + skillAdd) * (intelligence * attributeMult + attributeAdd);

            if (level_multiplier > 1)
            {
                level_multiplier *= positiveMult;
            }
            else if (level_multiplier < 1)
            {
                level_multiplier *= negativeMult;
            }

            return level * level_multiplier * minimumSkillMultiplier;
        }

        public override bool TriggerQuickUse(Action onComplete)
        {
            LeveledSpellData data = itemData.spellData.Get();
            if (data?.spellData == null)
            {
                // onComplete is invoked on every failure path too, so callers waiting for
                // completion are never left hanging.
                onComplete?.Invoke();
                return false;
            }
            if (inventory.OwnerChar.Stats.mana.Value < GetManaCost() && !noRequirements)
            {
                inventory.OwnerChar.Stats.TriggerOnNotEnoughMana();
                onComplete?.Invoke();
                return false;
            }

            bool destroyOnComplete = false;
            bool sheathOnComplete = false;

            // With no instance the item is not held, so a temporary quick-use instance is built
            // and destroyed after the cast.
            if (spellInstance == null)
            {
                spellInstance = data.spellData.CreateSpellInstance(GetSpellInstanceLevel(), itemData.spellData.Get().level, true, Character, this);
                if (itemData.isSpellScroll.Get())
                {
                    spellInstance.ManaCostMultiplier = RPGBalance.Instance.scrollManaCostMultiplier;
                }
                spellInstance.OnUnsheath();
                destroyOnComplete = true;
            }
            else if (stateHandler == null || IsSheathed())
            {
                spellInstance.OnUnsheath();
                sheathOnComplete = true;
            }

            ItemHandStateHandler handState = itemData.handStateHander.Get();
            // When the avatar has a quick-use clip, the cast waits quickUseTriggerDelay. The
            // method still returns true at once, before the spell fires.
            if (handState.quickUseAnimation.GetClip(Character.avatar) != null)
            {
                // Override animation
                Character.animator.PlayOverridingAnimation(handState.quickUseAnimation,
                    handState.quickUseFade,
                    false);
                isQuickCasting = true;
                CoroutineManager.RunDelayingCoroutine(handState.quickUseTriggerDelay, () =>
                {
                    OnQuickUseCastAnimTrigger(destroyOnComplete, sheathOnComplete);
                    RemoveItemForScroll();

                    onComplete?.Invoke();
                    isQuickCasting = false;
                });
            }
            else
            {
                OnQuickUseCastAnimTrigger(destroyOnComplete, sheathOnComplete);
                RemoveItemForScroll();

                onComplete?.Invoke();
            }

            return true;
        }

        private void OnQuickUseCastAnimTrigger(bool destroyOnComplete, bool sheathOnComplete)
        {
            // The cast must run before Destroy, because destroying first would leave nothing to
            // cast with.
            spellInstance.OnQuickAttack();
            if (destroyOnComplete)
            {
                spellInstance.Destroy();
                spellInstance = null;
            }
            else if (sheathOnComplete)
            {
                spellInstance.OnSheath();
            }
        }

        public bool AllowAim()
        {
            if (isQuickCasting)
            {
                return false;
            }
            
            if (spellInstance == null)
            {
                return false;
            }

            // Checks run in a fixed order: quick cast, instance, mana, cooldown. Only the mana and
            // cooldown refusals fire user feedback.
            if (!spellInstance.HasEnoughMana() && !noRequirements)
            {
                inventory.OwnerChar.Stats.TriggerOnNotEnoughMana();
                return false;
            }

            if (CooldownRemainingDuration > 0)
            {
                OnFailDueToCooldown?.Invoke();
                return false;
            }

            return true;
        }

        private float GetManaCost()
        {
            float manaMult = itemData.isSpellScroll.Get() ? RPGBalance.Instance.scrollManaCostMultiplier : 1;
            // Mana use follows the effective level, so the cost changes with the caster's skill
            // and intelligence.
            return itemData.spellData.Get().spellData.CalculateManaUse(GetSpellInstanceLevel(), manaMult);
        }

        public void AimStart()
        {
            if (spellInstance != null)
            {
                spellInstance.OnHandAimStart();
            }
        }
        public void AimEnd(bool attackSuccess)
        {
            if (spellInstance != null)
            {
                spellInstance.OnHandAimStop(attackSuccess);
            }
        }

        public bool AllowAttack(bool isHardAttack)
        {
            // Hard and soft attacks share the same gate as aiming.
            return AllowAim();
        }

        public void AttackTrigger()
        {
            AttackTrigger(true);
        }

        public float AimSpeedMultiplier => 1;

        public void AttackTrigger(bool hardAttack)
        {
            if (spellInstance != null)
            {
                // Only a successful cast starts the cooldown and consumes a scroll.
                if (spellInstance.OnHandAttack(hardAttack))
                {
                    lastCastTime = Time.time;
                    RemoveItemForScroll();
                }
            }
        }

        private void RemoveItemForScroll()
        {
            if (itemData.isSpellScroll.Get() && !noRequirements)
            {
                Character.Inventory.RemoveItemFromBottomOfStack(this, true);
            }
        }

        public override void Unsheath()
        {
            base.Unsheath();
            LeveledSpellData data = itemData.spellData.Get();
            if (data.spellData != null)
            {
                // Each unsheath builds a fresh instance with the quick flag false. If there is no
                // spell data, the instance is left unchanged.
                spellInstance = data.spellData.CreateSpellInstance(GetSpellInstanceLevel(), itemData.spellData.Get().level, false, Character, this);
                spellInstance.OnUnsheath();
            }
        }

        public override void OnUnEquip(bool mute)
        {
            base.OnUnEquip(mute);
            if (spellInstance != null)
            {
                // OnSheath runs before Destroy. The field is then cleared so that AllowAim and the
                // aim callbacks see no instance.
                spellInstance.OnSheath();
            }
            spellInstance?.Destroy();
            spellInstance = null;
        }

        public override void Sheath()
        {
            base.Sheath();

            if (spellInstance != null)
            {
                spellInstance.OnSheath();
            }

            // Same teardown as unequip: notify the sheath, destroy the instance, then clear the
            // reference.
            spellInstance?.Destroy();
            spellInstance = null;
        }
    }
}
