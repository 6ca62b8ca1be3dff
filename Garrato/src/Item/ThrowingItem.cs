/*
 * Turns a held, stackable item into a thrown projectile and resolves the damage when that
 * projectile lands. AttackTrigger is reached from aiming, from quick use or directly; it spawns
 * the missile, takes one unit off the holder's stack and attaches enchantment visuals, then
 * despawns the held visual. The projectile's hit event calls OnProjectileHit, which builds a
 * damage context, runs CalculateDamage, deals the damage, then rolls stun and bleed and runs
 * enchantment cleanup. The cached damageStat, filled by CalculateStats during Init, feeds the AI
 * value, the tooltips and the hit damage. The crit, stun and bleed modifier stacks are run both
 * for tooltip rows and for the actual rolls on hit.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Garrato.Animation;
using Garrato.Utility;
using Garrato.UI;

namespace Garrato.Item
{
    public class ThrowingItem : PrimaryHandItem, IAIRangedItem, IItemCountItem, IAimingItem
    {
        /// <summary>
        /// Casts the base data on every read; data of another type throws an InvalidCastException
        /// here.
        /// </summary>
        public new ThrowingItemData itemData => (ThrowingItemData)m_itemData;
        /// <summary>
        /// These stacks take the base chance from item data and return the adjusted chance, so
        /// tooltip percentages and hit rolls use the same value.
        /// </summary>
        public EventStack<float> ModifyCritChance = new EventStack<float>();
        public EventStack<float> ModifyStunChance = new EventStack<float>();
        public EventStack<float> ModifyBleedChance = new EventStack<float>();
        private bool isQuickUsing = false;
        /// <summary>
        /// Stays zero until CalculateStats runs; while zero, OnProjectileHit deals no damage and
        /// rolls no stun or bleed.
        /// </summary>
        private float damageStat;
        /// <summary>
        /// When set, throws do not consume a stack unit, and pickup respawn and return-to-inventory
        /// chances are not enabled.
        /// </summary>
        private bool noRequirements = false;
        /// <summary>
        /// Built once on the first throw from the enchantment states at that moment, then reused
        /// for every later projectile from this item.
        /// </summary>
        private List<EnchantmentInstance> projectileEnchantmentInstances;

        public override string ItemAttributeId => CoreStats.agility;
        public override string ItemStatId => CoreStats.marksman;

        bool IItemCountItem.ShowItemCount => true;
        /// <summary>
        /// Shows the size of this item's inventory stack, which requires a holder.
        /// </summary>
        int IItemCountItem.GetItemCount() => Character.Inventory.GetStack(this).Count;

        Sprite IItemCountItem.GetIcon() => itemData.icon.Get();

        public void SetNoRequirements(bool noRequirements)
        {
            this.noRequirements = noRequirements;
        }

        public virtual bool EnableRanged()
        {
            return true;
        }

        /// <summary>
        /// The raw cached damage, with no skill, attribute or falloff scaling and no difference
        /// between enemy and non-enemy evaluation.
        /// </summary>
        public virtual float GetAIValue(bool isEnemy)
        {
            return damageStat;
        }

        /// <summary>
        /// Only works for NPC holders; for any other holder npc is null and the equip call throws a
        /// NullReferenceException.
        /// </summary>
        public virtual void AIShoot(float aimTime)
        {
            var npc = Character as NonPlayerCharacter;
            npc.AIEquipItem(this, true);
            npc.AutoAttack(aimTime);
        }

        public virtual bool GetAimDirection(Vector3 startPosition, Vector3 targetPosition, out Vector3 direction)
        {
            // The raw trajectory vector is normalized only when a trajectory exists; on failure
            // direction is left as the settings returned it.
            bool success = itemData.missileSettings.Get().CalculateTrajectory(startPosition, targetPosition, out direction);
            if (success) direction = Vector3.Normalize(direction);
            return success;
        }

        public virtual Vector3 GetShootLocation()
        {
            return Character.GetShootPosition(!itemData.attachToRighthand.Get());
        }

        public RangedItemAIBehavior GetBehaviorData()
        {
            return itemData.itemAIBehavior.Get();
        }

        /// <summary>
        /// Throwing keeps no aim state, so aim start and end do nothing and aiming is never
        /// refused.
        /// </summary>
        void IAimingItem.AimStart()
        {
        }
        void IAimingItem.AimEnd(bool attackSuccess)
        {
        }
        bool IAimingItem.AllowAim()
        {
            return true;
        }
        /// <summary>
        /// Routes the aiming interface's attack to the public throw below.
        /// </summary>
        void IAimingItem.AttackTrigger()
        {
            AttackTrigger();
        }

        float IAimingItem.AimSpeedMultiplier => 1;

        public override bool EnableQuickUse(bool isPlayer)
        {
            // Only players may quick-throw.
            return isPlayer;
        }

        /// <summary>
        /// A fixed cooldown from item data, not scaled by level or skill.
        /// </summary>
        public override float GetTotalQuickUseCooldownDuration()
        {
            return itemData.quickslotCooldownTime.Get();
        }

        /// <summary>
        /// onComplete is invoked only when the item was not equipped and Equip returned true; in
        /// every other case it is not called.
        /// </summary>
        public override void TriggerQuickSelection(Action onComplete)
        {
            if (!equipped)
            {
                // Quick selection equips and draws the item only if it is not already equipped.
                if (Equip())
                {
                    stateHandler.UnSheath();
                    onComplete?.Invoke();
                }
            }
        }

        /// <summary>
        /// No stack, skill or cooldown check is made here and the method returns true; with no
        /// quick-use clip for the avatar the throw happens at once.
        /// </summary>
        public override bool TriggerQuickUse(Action onComplete)
        {
            ItemHandStateHandler handState = itemData.handStateHander.Get();
            if (handState.quickUseAnimation.GetClip(Character.avatar) != null)
            {
                // Override animation
                Character.animator.PlayOverridingAnimation(handState.quickUseAnimation,
                    handState.quickUseFade, false);
                isQuickUsing = true;
                // The throw fires after the animation's trigger delay; isQuickUsing marks that
                // window.
                CoroutineManager.RunDelayingCoroutine(handState.quickUseTriggerDelay, () =>
                {
                    AttackTrigger();
                    onComplete?.Invoke();
                    isQuickUsing = false;
                });
            }
            else
            {
                AttackTrigger();
                onComplete?.Invoke();
            }

            return true;
        }

        /// <summary>
        /// CalculateStats must follow base.Init so damageStat holds the data's damage before any
        /// throw or tooltip uses it.
        /// </summary>
        public override void Init()
        {
            base.Init();
            CalculateStats();
        }

        /// <summary>
        /// A flat marksman requirement read from item data, with no level scaling.
        /// </summary>
        public override (string id, int amount) GetMinimumStat()
        {
            return (CoreStats.marksman, itemData.minimumSkill.Get());
        }

        public override void CalculateStats()
        {
            damageStat = itemData.damage.Get();
        }

        /// <summary>
        /// Unlike CalculateDamage, this skips player skill and agility scaling, modifier stacks and
        /// falloff, so the tooltip shows base damage with only the minimum-skill penalty.
        /// </summary>
        public override float GetBasicDamageValue()
        {
            // Holders below the minimum skill deal the balance sheet's reduced damage, e.g. 20
            // damage with 0.5 shows 10.
            return damageStat * (PassesMinimumStat(Character) ? 1 : RPGBalanceSheet.Instance.throwingDamageMinimumSkillMultiplier);
        }

        /// <summary>
        /// Order matters: player skill and agility scaling, then the minimum-skill penalty, then
        /// both outgoing modifier stacks, then distance falloff, then the attacker's starting
        /// multiplier.
        /// </summary>
        private float CalculateDamage(DamageContext context)
        {
            float damage = damageStat;

            // Player stat related
            if (context.attacker != null && context.attacker is PlayerCharacter)
            {
                float attribute = context.attacker.Stats.attributes.stats[CoreStats.agility].Value;
                float stat = context.attacker.Stats.skills.stats[CoreStats.marksman].Value;
                // Players only: skill and agility each scale damage linearly, e.g. 20 damage with
                // factors 1.2 and 1.1 gives 26.4.
                damage *= stat * RPGBalanceSheet.Instance.throwingDamageSkillMult + RPGBalanceSheet.Instance.throwingDamageSkillAdd;
                damage *= attribute * RPGBalanceSheet.Instance.throwingDamageAttributeMult + RPGBalanceSheet.Instance.throwingDamageAttributeAdd;
            }

            damage *= PassesMinimumStat(context.attacker) ? 1 : RPGBalanceSheet.Instance.throwingDamageMinimumSkillMultiplier;
            // The context-aware stack runs before the simple one, so simple modifiers see damage
            // already changed by context-aware ones.
            damage = ModifyDamageOut.RunStack(damage, context);
            damage = ModifyDamageOutSimple.RunStack(damage);

            // Falloff applies only to players and skips a zero damage position, which is treated
            // as unknown.
            if (context.attacker != null && context.attacker is PlayerCharacter && context.DamagePosition != Vector3.zero)
            {
                // Apply damage falloff
                Vector3 point = context.DamagePosition;
                // Distance is taken from where the attacker stands when the projectile lands, not
                // from where it was thrown.
                float distance = Vector3.Distance(context.attacker.transform.position, point);
                damage = ProjectileSettings.CalculateDamageFalloff(damage, distance, itemData.damageFalloffDistance.Get(), itemData.damageFalloff.Get());
            }

            if (context.attacker != null)
            {
                // Every holder's starting attribute damage multiplier is applied last.
                damage *= context.attacker.characterData.startingAttributes.Get().damageMultiplier;
            }

            return damage;
        }

        /// <summary>
        /// Each row compares this item with another of the same type through the lambda; chances
        /// are fractions turned into whole percentages, e.g. 0.15 shows as 15.
        /// </summary>
        public override List<ItemStatInfo> GetItemStatInfos()
        {
            List<ItemStatInfo> stats = base.GetItemStatInfos();

            ItemStatInfo stat =
                ItemStatInfo.GetComparisonTooltip<ThrowingItem>(this, it => GetBasicDamageValue(), "Damage").Indent(-1).LargeText();
            ItemStatInfo crit =
                ItemStatInfo.GetComparisonTooltip<ThrowingItem>(this, it => Mathf.RoundToInt(ModifyCritChance.RunStack(it.itemData.critChance.Get()) * 100), "Crit Chance", "%");
            ItemStatInfo critDmg =
                ItemStatInfo.GetComparisonTooltip<ThrowingItem>(this, it => Mathf.RoundToInt(it.itemData.critDamageMult.Get() * 100), "Crit Damage", "%");
            ItemStatInfo stun =
                ItemStatInfo.GetComparisonTooltip<ThrowingItem>(this, it => Mathf.RoundToInt(ModifyStunChance.RunStack(it.itemData.stunChance.Get()) * 100), "Stun Chance", "%");

            ItemStatInfo bleed =
                ItemStatInfo.GetComparisonTooltip<ThrowingItem>(this, it => Mathf.RoundToInt(ModifyBleedChance.RunStack(it.itemData.bleedChance.Get()) * 100), "Bleed Chance", "%");
            ItemStatInfo bleedDmg =
                ItemStatInfo.GetComparisonTooltip<ThrowingItem>(this, it => Mathf.RoundToInt(CalculateBleedDamage(it.itemData.bleedStatusEffect.Get(), it.itemData.bleedMultiplier.Get())), "Bleed Damage");


            // The damage row is added unconditionally, while the optional rows follow it.
            stats.Add(stat);
            // Crit and bleed rows only appear as pairs when both chance and amount show above
            // zero.
            if (crit.ShowsValueGreaterThanZero() && critDmg.ShowsValueGreaterThanZero())
            {
                stats.Add(crit);
                stats.Add(critDmg);
            }
            if (bleed.ShowsValueGreaterThanZero() && bleedDmg.ShowsValueGreaterThanZero())
            {
                stats.Add(bleed);
                stats.Add(bleedDmg);
            }
            if (stun.ShowsValueGreaterThanZero())
            {
                stats.Add(stun);
            }
            return stats;
        }

        public override string GetTooltipItemType()
        {
            return itemData.itemTypeTooltip.Get();
        }

        /// <summary>
        /// Spawns the projectile, takes a unit from the stack, wires hit handling, plays sound,
        /// attaches enchantments and finally removes the held visual.
        /// </summary>
        public void AttackTrigger()
        {
            GameObject prefab = itemData.missilePrefab.Get();
            // Items without a missile prefab throw their pickup prefab instead.
            if (prefab == null) prefab = itemData.GetPickupPrefab();
            var gameObject = GameObject.Instantiate(prefab);
            // The rotation is set from data before the projectile is created, so the missile flies
            // with that fixed orientation.
            gameObject.transform.rotation = Quaternion.Euler(itemData.missileRotation.Get());
            // Direction comes from the character's current aim, not from GetAimDirection's
            // trajectory.
            var projectile = Projectile.CreateSimpleProjectile(gameObject, itemData.missileSettings.Get(),
                position: GetShootLocation(), direction: Character.GetAimDirection());
            projectile.onHitSounds = itemData.onHitSounds.Get();
            projectile.owner = Character;
            // The lambda captures this projectile so OnProjectileHit knows which one landed and
            // who owns it.
            projectile.OnHit += (Vector3 p, IDamagable d, CharacterBase c) => { OnProjectileHit(projectile, p, d, c); };
            if (!noRequirements)
            {
                // The thrown unit comes off the stack, and the removed item is what may be picked
                // up or returned on hit.
                BaseItem item = Character.Inventory.RemoveItemFromBottomOfStack(this, true);
                // Enable spawning mesh on hit
                if (itemData.spawnVisualOnHitStatic.Get() && itemData.respawnItemPickupChance.Get() > 0)
                {
                    // Chances are stored as percentages and turned into 0 to 1 fractions.
                    projectile.EnablePickupSpawning(item, itemData.respawnItemPickupChance.Get() / 100f);
                }
                if (itemData.addItemToInventoryChance.Get() > 0)
                {
                    projectile.EnableAddToInventory(item, itemData.addItemToInventoryChance.Get() / 100f);
                }
            }
            // The visual on a static hit is enabled even when requirements are off, using the same
            // prefab that was thrown.
            if (itemData.spawnVisualOnHitStatic.Get())
            {
                projectile.EnableSpawnMeshVisualOnHit(itemData.spawnVisualOnHitCharacter.Get(), prefab);
            }
            // Play sound
            SoundManager.PlayAudioAtPoint(itemData.onShootSounds.Get(), projectile.transform.position, MixerGroup.sfx);
            // Create enchantment instances
            if (projectileEnchantmentInstances == null)
            {
                projectileEnchantmentInstances = new List<EnchantmentInstance>();
                foreach (var state in enchantmentStates)
                {
                    projectileEnchantmentInstances.Add(state.data.CreateEnchantmentInstance(this, state.level, state.visualLevel));
                }
            }
            foreach (var enchantment in projectileEnchantmentInstances)
            {
                // Each enchantment instance is told of the new projectile and applies its visual
                // to it; the same instances serve every throw.
                enchantment.OnProjectileCreate(projectile.owner, projectile.gameObject);
                enchantment.ApplyToVisual(projectile.gameObject);
            }
            // Remove and pool visual
            projectile.owner.RemoveAvatarObject(attachedObject, false);
            // The held visual is removed and despawned once the projectile exists.
            DespawnItem();
        }

        public virtual void OnProjectileHit(Projectile projectile, Vector3 position, IDamagable damagable, CharacterBase hitCharacer)
        {
            // Hits on things that cannot take damage do nothing, including the enchantment cleanup
            // below.
            if (damagable == null) return;
            DamageContext context = new DamageContext();
            context.attackerPosition = projectile.owner.transform.position;
            context.attacker = projectile.owner;
            context.attackingItem = this;
            context.damageForm = DamageForm.physical;
            context.isProjectile = true;
            // The crit chance after modifiers is passed in as the context's crit chance
            // multiplier, alongside the raw crit damage multiplier.
            context.criticalHitChanceMultiplier = ModifyCritChance.RunStack(itemData.critChance.Get());
            context.criticalHitDamageMultiplier = itemData.critDamageMult.Get();
            float damage = CalculateDamage(context);
            // The victim is never set on this context, so this NPC-to-player multiplier depends on
            // CalculateDamage or earlier code setting it.
            if (context.attacker is NonPlayerCharacter && context.victim is PlayerCharacter)
            {
                damage *= RPGBalanceSheet.Instance.throwingDamageNpcMult;
            }
            // With zero base damage, DamagePoint, stun and bleed are skipped, but the enchantment
            // cleanup below still runs.
            if (damageStat > 0)
            {
                // A hit that deals no damage skips stun, bleed and enchantment cleanup.
                if (damagable.DamagePoint(damage, position, context) == 0)
                {
                    // Ignore the rest of the stuff if nothing was damaged
                    return;
                }
                // A living character hit gets the damage event plus stun and bleed rolls; dead
                // characters and other damageable objects only get the event.
                if (hitCharacer != null && !hitCharacer.Dead)
                {
                    OnDamageTarget?.Invoke(hitCharacer, context);
                    // Chances are 0 to 1 fractions compared with Random.value, so 0.25 stuns
                    // roughly one hit in four; stun and bleed are rolled independently.
                    if (UnityEngine.Random.value < ModifyStunChance.RunStack(itemData.stunChance.Get()))
                    {
                        // Players get their own stun time from the balance data; every other
                        // character gets the basic one.
                        float stunTime = hitCharacer is PlayerCharacter ? RPGBalance.Instance.playerStunTime : RPGBalance.Instance.basicStunTime;
                        hitCharacer.Stun(position, context, stunTime);
                    }
                    if (UnityEngine.Random.value < ModifyBleedChance.RunStack(itemData.bleedChance.Get()))
                    {
                        LeveledStatusEffect baseData = itemData.bleedStatusEffect.Get();
                        // Bleed copies the configured effect with its level scaled by the item's
                        // bleed multiplier.
                        LeveledStatusEffect statusEffect = new LeveledStatusEffect(baseData.StatusEffect, baseData.Level * itemData.bleedMultiplier.Get(), baseData.Lifetime, baseData.StackMode);
                        hitCharacer.ApplyEffect(statusEffect, Character);
                    }
                }
                else
                {
                    OnDamageTarget?.Invoke(damagable, context);
                }
            }
            
            // Runs on every hit that gets this far, removing enchantment effects and visuals from
            // the landed projectile's object.
            foreach (var enchantment in projectileEnchantmentInstances)
            {
                enchantment.OnProjectileDestroy(projectile.gameObject);
                enchantment.UnApplyToVisual(projectile.gameObject);
            }
        }
    }
}
