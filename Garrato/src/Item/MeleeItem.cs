/*
 * A melee weapon that rolls its damage and its crit, stun and bleed chances once, stores them in
 * the item's saved stats, and uses them on every hit. Outgoing hits start with AttackTrigger,
 * which records whether the swing was hard; DamageCharacter and DamageIDamagable then build a
 * physical DamageContext and call CalculateDamage, which reads that hard-attack flag. Incoming
 * hits are subscribed through the base OnEquip to DamageIn. GetParryLevel sorts a hit into none,
 * block or parry from the owner's MeleeHandStateHandler, ModifyDamageIn scales the damage by that
 * level, and DamageIn applies the block or parry reaction. The three chance EventStacks let other
 * code adjust the rolled chances when a hit lands and in tooltips.
 */
using System;
using System.Collections.Generic;
using Garrato.Animation;
using Garrato.Avatar;
using UnityEngine;

namespace Garrato.Item
{
    public class MeleeItem : PrimaryHandItem, IAIMeleeItem, IAttackingItem
    {
        /// <summary>
        /// Hides the base itemData with a cast of the shared m_itemData, so the item's data asset
        /// must be a MeleeItemData or every access throws.
        /// </summary>
        public new MeleeItemData itemData => (MeleeItemData) m_itemData;

        public override string ItemAttributeId => itemData.attributeType.Get().id;

        public override string ItemStatId => itemData.statType.Get().id;

        public bool EnableMelee()
        {
            return true;
        }

        public MeleeItemAIBehavior GetBehaviorData()
        {
            return itemData.itemAIBehavior.Get();
        }

        /// <summary>
        /// The score is the rounded rolled damage plus each enchantment's own AI value. Each
        /// enchantment is valued at its level times the skill modifier times the data's
        /// enchantmentLevel; for example, damage 12.4 with no enchantments scores 12.
        /// </summary>
        public float GetAIValue(bool isEnemy)
        {
            float score = Mathf.RoundToInt(GetDamage());
            for (var i = 0; i < enchantmentStates.Count; i++)
            {
                score += enchantmentStates[i].data.GetAIValue(
                    enchantmentStates[i].level * GetEnchantmentLevelSkillModifier() * itemData.enchantmentLevel.Get(),
                    Character);
            }

            return score;
        }

        /// <summary>
        /// Precondition: the owner must be a NonPlayerCharacter; the cast gives null for any other
        /// character, and the next call would then fail.
        /// </summary>
        public void AIAttack(float aimTime)
        {
            var npc = Character as NonPlayerCharacter;
            npc.AIEquipItem(this, true);
            npc.AutoAttack(aimTime);
        }

        /// <summary>
        /// Each stack takes the rolled chance as input. DamageCharacter runs them when a hit lands
        /// and GetItemStatInfos runs them for tooltips, so registered modifiers change both the
        /// real odds and the displayed percentages.
        /// </summary>
        public EventStack<float> ModifyCritChance = new EventStack<float>();
        public EventStack<float> ModifyStunChance = new EventStack<float>();
        public EventStack<float> ModifyBleedChance = new EventStack<float>();

        /// <summary>
        /// Rolled once in CalculateStats, or restored by LoadState; all damage math starts from
        /// this value.
        /// </summary>
        private float damageStat;
        private float critChance;
        private float stunChance;
        private float bleedChance;
        /// <summary>
        /// Set by AttackTrigger and read later by CalculateDamage and DamageCharacter, so it must
        /// be set before the swing's hits are resolved.
        /// </summary>
        private bool lastAttackHard;
        private float lastAttackTime;

        public Action onBlockSuccess;
        public Action onParrySuccess;


        /// <summary>
        /// A chance becomes 0 when its range reference or the range it resolves to is null. Damage
        /// is a float roll between min and max, rounded to a whole number; for example, min 10 and
        /// max 14 rolling 12.6 gives 13.
        /// </summary>
        public override void CalculateStats()
        {
            critChance = itemData.criticalHitChanceRange?.Get()?.GetRandomValue() ?? 0;
            stunChance = itemData.stunChanceRange?.Get()?.GetRandomValue() ?? 0;
            bleedChance = itemData.bleedChanceRange?.Get()?.GetRandomValue() ?? 0;

            //Find out damage of this item.
            damageStat = Mathf.Round(UnityEngine.Random.Range(itemData.damageMin.Get(), itemData.damageMax.Get()));
        }

        /// <summary>
        /// The base state is created first and the stats are rolled after it, so SaveState later
        /// writes the fresh rolls into that state.
        /// </summary>
        public override void CreateState()
        {
            base.CreateState();
            CalculateStats();
        }

        /// <summary>
        /// When the base returns no state, a new EquipItemState carrying isStolen is used. The cast
        /// below expects a non-null base state to be an EquipItemState. The four keys must match
        /// the ones LoadState reads.
        /// </summary>
        public override ItemState SaveState()
        {
            var state = base.SaveState() ?? new EquipItemState() {isStolen = isStolen};
            var equipState = state as EquipItemState;

            equipState.stats["damageStat"] = damageStat;
            equipState.stats["critChance"] = critChance;
            equipState.stats["stunChance"] = stunChance;
            equipState.stats["bleedChance"] = bleedChance;

            return state;
        }

        /// <summary>
        /// Precondition: state must be an EquipItemState. A missing key leaves its field as it was,
        /// whether from an earlier roll or the default 0.
        /// </summary>
        public override void LoadState(ItemState state)
        {
            base.LoadState(state);
            var equipState = state as EquipItemState;

            if (equipState.stats.ContainsKey("damageStat")) damageStat = equipState.stats["damageStat"];
            if (equipState.stats.ContainsKey("critChance")) critChance = equipState.stats["critChance"];
            if (equipState.stats.ContainsKey("stunChance")) stunChance = equipState.stats["stunChance"];
            if (equipState.stats.ContainsKey("bleedChance")) bleedChance = equipState.stats["bleedChance"];
        }


        /// <summary>
        /// Hits with no attacker get no reaction at all. A parry costs stamina and stuns the
        /// attacker, using the player stun time when the attacker is the player and the parry stun
        /// time otherwise. A block only runs BlockSuccess. The two branches never both run, because
        /// GetParryLevel returns one level.
        /// </summary>
        protected override void DamageIn(float finalDamage, DamageContext context)
        {
            if (context.attacker == null) return;

            var parryLevel = GetParryLevel(context);
            if (parryLevel == ParryLevel.parry)
            {
                ParrySuccess(finalDamage, context);
                var stunTime = context.attacker is PlayerCharacter ? RPGBalance.Instance.playerStunTime : RPGBalance.Instance.parryStunTime;
                context.attacker.Stun(Character.transform.position, context, stunTime);
            }

            if (parryLevel == ParryLevel.block)
            {
                BlockSuccess(finalDamage, context);
            }
        }

        /// <summary>
        /// GetParryLevel returns only none, block or parry.
        /// </summary>
        private enum ParryLevel
        {
            none,
            block,
            parry,
            selfStunnedParry, // Parrying while stunned
            lostWeaponParry, // Doing a parry gesture without a weapon - 
            
        }
        /// <summary>
        /// Non-physical hits, hits that forbid blocking and hits while the owner is stunned always
        /// give none. canBeParried gates both parry and block. For projectiles, canBlockProjectiles
        /// replaces it when canBeParried is true; for example, an arrow against a weapon that can
        /// be parried but cannot block projectiles gives none. The parry check comes before the
        /// block check, so a hand that is both parrying and blocking counts as a parry.
        /// </summary>
        private ParryLevel GetParryLevel(DamageContext context)
        {
            if (context.damageForm != DamageForm.physical) return ParryLevel.none;
            if (!context.allowBlock) return ParryLevel.none;
            if (Character.IsStunned) return ParryLevel.none;
            
            // Get the handstate
            var handstate = stateHandler as MeleeHandStateHandler;
            var parryAllowed = itemData.canBeParried.Get();
            if (context.isProjectile && parryAllowed) parryAllowed = itemData.canBlockProjectiles.Get();
            
            if (handstate != null && handstate.IsParrying() && parryAllowed && context.allowParry)
                return ParryLevel.parry;
            
            if (handstate != null && handstate.IsBlocking && parryAllowed && context.allowBlock)
                return ParryLevel.block;
            
            return ParryLevel.none;
        }

        /// <summary>
        /// Uses the same classification as DamageIn; for example, 20 damage with a block multiplier
        /// of 0.5 becomes 10. Unblocked hits pass through unchanged.
        /// </summary>
        public override float ModifyDamageIn(float damage, DamageContext context)
        {
            // Blocking
            var hitLevel = GetParryLevel(context);
            if (hitLevel == ParryLevel.block)
                damage *= RPGBalance.Instance.blockDamageMult;

            if (hitLevel == ParryLevel.parry)
                damage *= RPGBalance.Instance.parryDamageMult;
            
            return damage;
        }

        public override float GetStealthHitChance()
        {
            return itemData.stealthHitChance.Get();
        }

        public bool AllowAttack(bool hardAttack)
        {
            return true;
        }

        /// <summary>
        /// Hard attacks drain stamina equal to the data multiplier times the sheet cost; for
        /// example, 1.5 × 20 takes 30 stamina. The attack sound plays for every swing. The camera
        /// shakes only when the owner is the player.
        /// </summary>
        public void AttackTrigger(bool hardAttack)
        {
            lastAttackTime = Time.time;
            lastAttackHard = hardAttack;
            SoundManager.PlayAudioAtTransform(itemData.onAttackSounds.Get(), GetRightHand(), Vector3.zero);

            // If the attack is a hard attack we consume some more stamina than normally
            if (hardAttack)
            {
                Character.Stats.AddStamina(-itemData.hardAttackStaminaMultiplier.Get() *
                                           RPGBalanceSheet.Instance.staminaMeleeHardAttackCost);
            }

            // Camera Impact
            if (Character as PlayerCharacter != null)
            {
                if (hardAttack)
                    ((PlayerCharacter) Character).cameraController.ShakeCamera(
                        itemData.attackStartHardCameraShake.Get());
                else
                    ((PlayerCharacter) Character).cameraController.ShakeCamera(
                        itemData.attackStartCameraShake.Get());
            }
        }

        public void AimStart()
        {
        }

        public void AimEnd(bool attackSuccess)
        {
        }

        /// <summary>
        /// The base modifier is applied first. The weapon's multipliers apply only while it is
        /// drawn and held by a melee handler: the aiming multiplier while aiming, and the normal
        /// multiplier in any other drawn state.
        /// </summary>
        protected override float ModifyMovementSpeed(float speed)
        {
            var handstate = stateHandler as MeleeHandStateHandler;

            speed = base.ModifyMovementSpeed(speed);
            if (handstate != null && !IsSheathed())
            {
                if (handstate.state == ItemHandStateHandler.State.Aiming)
                {
                    speed *= itemData.aimMoveSpeedMult.Get();
                }
                else
                {
                    speed *= itemData.moveSpeedMult.Get();
                }
            }

            return speed;
        }

        /// <summary>
        /// This is the tooltip damage value. For example, with damageStat 20, an owner below the
        /// minimum skill and a penalty of 0.5, it shows 10. Skill, attribute and modifier stacks
        /// are not applied.
        /// </summary>
        public override float GetBasicDamageValue()
        {
            return damageStat * (PassesMinimumStat(Character) ? 1 : RPGBalanceSheet.Instance.meleeDamageMinimumSkillMultiplier);
        }

        /// <summary>
        /// Returns the raw roll, with no penalties or modifiers; this value feeds GetAIValue and
        /// CalculateDamage.
        /// </summary>
        public float GetDamage()
        {
            return damageStat;
        }

        public override float GetEquipValue()
        {
            return damageStat;
        }

        /// <summary>
        /// The steps run in this order: camera shake for the player (using the parry shake values),
        /// a stamina cost of block multiplier times sheet block cost, the onBlockSuccess event,
        /// then the owner's and the attacker's melee handlers are told. Each handler step is
        /// skipped when that handler is not a MeleeHandStateHandler.
        /// </summary>
        void BlockSuccess(float damage, DamageContext context)
        {
            var player = Character as PlayerCharacter;
            if (player != null)
            {
                var shakeValues = itemData.parryCameraShake.Get();
                player.cameraController.ShakeCamera(shakeValues);
            }

            Character.Stats.AddStamina(-itemData.blockStaminaMultiplier.Get() *
                                       RPGBalanceSheet.Instance.staminaMeleeBlockCost);
            onBlockSuccess?.Invoke();

            MeleeHandStateHandler handstate = stateHandler as MeleeHandStateHandler;
            if (handstate != null)
            {
                handstate.OnBlockSuccess();
            }

            if (context.attacker != null)
            {
                MeleeHandStateHandler attackerHandstate = context.attacker.CurrentItemHandStateHandler as MeleeHandStateHandler;
                if (attackerHandstate != null)
                {
                    attackerHandstate.OnAttackBlock();
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as BlockSuccess, but with the parry stamina cost and the
        /// onParrySuccess event; both handlers receive the same callbacks as on a block.
        /// </summary>
        void ParrySuccess(float damage, DamageContext context)
        {
            var player = Character as PlayerCharacter;
            if (player != null)
            {
                var shakeValues = itemData.parryCameraShake.Get();
                player.cameraController.ShakeCamera(shakeValues);
            }

            Character.Stats.AddStamina(-itemData.parryStaminaMultiplier.Get() *
                                       RPGBalanceSheet.Instance.staminaMeleeParryCost);
            onParrySuccess?.Invoke();

            MeleeHandStateHandler handstate = stateHandler as MeleeHandStateHandler;
            if (handstate != null)
            {
                handstate.OnBlockSuccess();
            }

            if (context.attacker != null)
            {
                MeleeHandStateHandler attackerHandstate = context.attacker.CurrentItemHandStateHandler as MeleeHandStateHandler;
                if (attackerHandstate != null)
                {
                    attackerHandstate.OnAttackBlock();
                }
            }
        }

        /// <summary>
        /// Precondition: stateHandler must be a MeleeHandStateHandler, since it is cast directly. A
        /// hard-attack state picks the stronger shake.
        /// </summary>
        public void HitSuccess()
        {
            if (Character is PlayerCharacter)
            {
                var shakeValues = ((MeleeHandStateHandler) stateHandler).state ==
                                  ItemHandStateHandler.State.HardAttacking
                    ? itemData.attackHitHardCameraShake.Get()
                    : itemData.attackHitCameraShake.Get();
                (Character as PlayerCharacter).cameraController.ShakeCamera(shakeValues);
            }
        }

        /// <summary>
        /// Damages non-character targets. The context has no victim, so CalculateDamage skips the
        /// NPC-versus-player multiplier. No crit data is set here.
        /// </summary>
        public void DamageIDamagable(IDamagable target, Vector3 hitLocation)
        {
            // Compile Context
            var context = new DamageContext(null, Character, DamageForm.physical)
            {
                allowBlock = true,
                allowParry = true,
                materialSound = itemData.hitMaterialSound.Get(),
                damagePosition = hitLocation
            };

            var damage = CalculateDamage(Character, null, context);
            // OnDamageTarget fires only when the target reports more than zero damage taken.
            if (target.DamagePoint(damage, hitLocation, context) <= 0) return;
            OnDamageTarget?.Invoke(target, context);
        }


        /// <summary>
        /// Null body parts, hits on the owner and targets the owner may not damage are dropped
        /// before any damage is computed.
        /// </summary>
        public void DamageCharacter(CharacterBodyPart bodyPart, Vector3 hitLocation)
        {
            if (bodyPart == null || bodyPart.Character == null) return;
            if (bodyPart.Character == Character) return;

            if (!Character.AllowedToDamage(bodyPart.Character))
            {
                return;
            }

            // Compile Context
            var context = new DamageContext(bodyPart.Character, Character, DamageForm.physical)
            {
                attackingItem = this,
                allowBlock = true,
                allowParry = true,
                materialSound = itemData.hitMaterialSound.Get(),
                criticalHitChanceMultiplier = ModifyCritChance.RunStack(critChance),
                criticalHitDamageMultiplier = itemData.critDamageMult.Get()
            };

            var damage = CalculateDamage(Character, bodyPart.Character, context);
            // Only an exact zero stops the hit here; a negative result is passed on and then
            // stopped by the check after DamagePoint.
            if (damage == 0) return;

            // Custom blood spawns only when the weapon has a particle prefab and the victim's race
            // allows the override. It faces away from the attacker's right side, and disableBlood
            // keeps the default hit blood from also spawning.
            if (itemData.bloodParticles.Get() != null && bodyPart.Character.characterData.Race.allowBloodOverride.Get())
            {
                var particleRot = Quaternion.LookRotation(-Character.transform.right);
                UnityEngine.Object.Instantiate(itemData.bloodParticles.Get(), hitLocation, particleRot);

                // Disable Blood on hit (handled here instead)
                context.disableBlood = true;
            }

            damage = bodyPart.DamagePoint(damage, hitLocation, context);
            if (damage <= 0) return;

            OnDamageTarget?.Invoke(bodyPart.Character, context);
            // The knockback direction is the raw offset from attacker to victim, not normalized.
            // Hard swings use the hard strength.
            if (bodyPart.Character.Navigator != null)
            {
                var knockBackStrength = lastAttackHard
                    ? itemData.knockbackStrengthHard.Get()
                    : itemData.knockbackStrength.Get();
                bodyPart.Character.Navigator.Knockback(
                    bodyPart.Character.transform.position - Character.transform.position, knockBackStrength);
            }

            // Stun
            if (lastAttackHard)
            {
                // Random 
                if (UnityEngine.Random.value < ModifyStunChance.RunStack(stunChance))
                {
                    var stunTime = (bodyPart.Character is PlayerCharacter
                        ? RPGBalance.Instance.playerStunTime
                        : RPGBalance.Instance.basicStunTime);
                    bodyPart.Character.Stun(hitLocation, context, stunTime);
                }

                // Bleed Chance
                if (UnityEngine.Random.value < ModifyBleedChance.RunStack(bleedChance))
                {
                    var effect = itemData.bleedStatusEffect.Get();
                    // The bleed level is the data level times bleedMultiplier; for example, level
                    // 2 × 1.5 gives level 3. Lifetime and stack mode are kept.
                    var statusEffect = new LeveledStatusEffect(effect.StatusEffect,
                        effect.Level * itemData.bleedMultiplier.Get(), effect.Lifetime, effect.StackMode);
                    bodyPart.Character.ApplyEffect(statusEffect, Character,
                        StatusEffectVisibility.ShowEverywhere);
                }
            }

            // Killed victims get a ragdoll force of the normal knockback strength away from the
            // attacker on the X and Z axes.
            if (bodyPart.Character.Dead)
            {
                var forceStrength = itemData.knockbackStrength.Get();
                var direction = bodyPart.Character.transform.position - Character.transform.position;
                // Flattening the vertical part means a victim directly above or below the attacker
                // gets a zero direction, which normalizes to zero and so gives no force.
                direction.y = 0;
                var force = direction.normalized * forceStrength;
                bodyPart.Character.avatar.ApplyForceToRagdoll(hitLocation, force);
            }
        }

        protected override bool EnableSpawningOnSheath()
        {
            return true;
        }

        /// <summary>
        /// A worked example: base 10; a hard swing with multiplier 1.5 gives 15; a player with
        /// skill 20, skill mult 0.05 and add 1 gives × 2 = 30; attribute 10, attribute mult 0.02
        /// and add 1 gives × 1.2 = 36; the minimum skill is met and the race multiplier is 1, so it
        /// stays 36; then the modifier stacks run. The minimum-skill check and the final NPC
        /// multiplier use the item's owner, while the other steps use the attacker.
        /// </summary>
        public override float CalculateDamage(CharacterBase attacker, CharacterBase victim, DamageContext context)
        {
            var attributes = attacker.Stats.attributes;
            var skills = attacker.Stats.skills;

            // Expects the attacker's attribute and skill tables to hold the ids named in the item
            // data.
            var attribute = attributes.stats[itemData.attributeType.Get().id].Value;
            var skill = skills.stats[itemData.statType.Get().id].Value;
            var baseDamage = GetDamage();

            // Skipped when the victim is null, as it is for DamageIDamagable.
            if (attacker is NonPlayerCharacter && victim is PlayerCharacter)
                baseDamage *= RPGBalanceSheet.Instance.meleeDamageNpcMult;

            // Hard Attacks are stronger than regular attacks
            if (lastAttackHard)
            {
                baseDamage *= itemData.hardAttackDamMult.Get();
            }

            // Calculate damage based on skill and attribute
            if (attacker is PlayerCharacter)
            {
                baseDamage *= skill * RPGBalanceSheet.Instance.meleeDamageSkillMult +
                              RPGBalanceSheet.Instance.meleeDamageSkillAdd;
                baseDamage *= attribute * RPGBalanceSheet.Instance.meleeDamageAttributeMult +
                              RPGBalanceSheet.Instance.meleeDamageAttributeAdd;
            }

            //without the needed minimum skill, damage is reduced
            float skillModifer = PassesMinimumStat(Character)
                ? 1
                : RPGBalanceSheet.Instance.meleeDamageMinimumSkillMultiplier;
            baseDamage *= skillModifer;

            // Modify Damage by Race Bonus
            baseDamage *= attacker.characterData.startingAttributes.Get().damageMultiplier;

            // Run Damage Modifiers
            baseDamage = ModifyDamageOut.RunStack(baseDamage, context);
            baseDamage = ModifyDamageOutSimple.RunStack(baseDamage);

            // Applied after the modifier stacks, so they see the value before this multiplier. It
            // applies to any victim, in addition to the NPC-versus-player multiplier.
            if (Character is NonPlayerCharacter)
            {
                baseDamage *= RPGBalance.Instance.npcSwordDamageMult;
            }

            return baseDamage;
        }

        public override string GetTooltipItemType()
        {
            return itemData.statType.Value.statName;
        }

        /// <summary>
        /// Returns the skill id and level used by PassesMinimumStat.
        /// </summary>
        public override (string, int) GetMinimumStat()
        {
            return (itemData.statType.Get().id, itemData.minimumSkill.Get());
        }

        /// <summary>
        /// Damage and hard-attack damage are always listed. The crit rows are added only when both
        /// crit values show above zero, and the bleed rows likewise. Stun stands alone. The chance
        /// rows run this item's stacks over the compared item's rolled chance.
        /// </summary>
        public override List<ItemStatInfo> GetItemStatInfos()
        {
            List<ItemStatInfo> toReturn = base.GetItemStatInfos();

            ItemStatInfo damageStatInfo =
                ItemStatInfo.GetComparisonTooltip<MeleeItem>(this, (it) => it.GetBasicDamageValue(), "Damage")
                    .Indent(-1).LargeText();
            // For example, a basic damage of 10 with a hard multiplier of 1.5 shows 15.
            ItemStatInfo hardDamageStatInfo = ItemStatInfo.GetComparisonTooltip<MeleeItem>(this,
                (it) => it.GetBasicDamageValue() * it.itemData.hardAttackDamMult.Get(), "Hard Attack Damage");
            ItemStatInfo critChanceStatInfo = ItemStatInfo.GetComparisonTooltip<MeleeItem>(this,
                (it) => Mathf.RoundToInt(ModifyCritChance.RunStack(it.critChance) * 100f), "Crit Chance", "%");
            ItemStatInfo critDamageStatInfo = ItemStatInfo.GetComparisonTooltip<MeleeItem>(this,
                (it) => Mathf.RoundToInt(it.itemData.critDamageMult.Get() * 100f), "Crit Damage", "%");
            ItemStatInfo stunChanceStatInfo = ItemStatInfo.GetComparisonTooltip<MeleeItem>(this,
                (it) => Mathf.RoundToInt(ModifyStunChance.RunStack(it.stunChance) * 100f), "Stun Chance", "%");
            ItemStatInfo bleedChanceStatInfo = ItemStatInfo.GetComparisonTooltip<MeleeItem>(this,
                (it) => Mathf.RoundToInt(ModifyBleedChance.RunStack(it.bleedChance) * 100f), "Bleed Chance", "%");
            ItemStatInfo bleedDamageStatInfo = ItemStatInfo.GetComparisonTooltip<MeleeItem>(this,
                (it) => Mathf.RoundToInt(CalculateBleedDamage(it.itemData.bleedStatusEffect.Get(), it.itemData.bleedMultiplier.Get())),
                "Bleed Damage");

            toReturn.Add(damageStatInfo);
            toReturn.Add(hardDamageStatInfo);
            if (critDamageStatInfo.ShowsValueGreaterThanZero() && critChanceStatInfo.ShowsValueGreaterThanZero())
            {
                toReturn.Add(critChanceStatInfo);
                toReturn.Add(critDamageStatInfo);
            }

            if (bleedDamageStatInfo.ShowsValueGreaterThanZero() && bleedChanceStatInfo.ShowsValueGreaterThanZero())
            {
                toReturn.Add(bleedChanceStatInfo);
                toReturn.Add(bleedDamageStatInfo);
            }

            if (stunChanceStatInfo.ShowsValueGreaterThanZero())
            {
                toReturn.Add(stunChanceStatInfo);
            }
            
            return toReturn;
        }
    }
}
