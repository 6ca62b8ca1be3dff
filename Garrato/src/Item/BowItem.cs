/*
 * Implements a ranged weapon that fires the ammunition equipped in the slot named by its data's
 * projectileSlot. Damage, crit, stun and bleed chances are rolled in CalculateStats when state is
 * created, and they persist through the EquipItemState stats dictionary. Aiming attaches a visual
 * copy of the ammo to the hand opposite the bow, and AimEnd, Sheath and OnUnEquip remove it.
 * AttackTrigger spawns a Projectile, takes one ammo item from the stack and wires the hit event to
 * OnProjectileHit. OnProjectileHit builds a DamageContext, gets damage from CalculateDamage and
 * rolls stun and bleed. The AI members report value, aim direction and shooting for NPC owners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garrato.UI;
using Garrato.Animation;
using Sirenix.Serialization;

namespace Garrato.Item
{
	public class BowItem : PrimaryHandItem, IAIRangedItem, IItemCountItem, IAimingItem
	{
		/// <summary>
		/// Casts the shared backing field, so assigning data that isn't BowItemData makes every
		/// read throw InvalidCastException.
		/// </summary>
		public new BowItemData itemData
		{
			get
			{
				return (BowItemData)m_itemData;
			}
			set
			{
				m_itemData = value;
			}
		}

		/// <summary>
		/// These stacks run over the rolled chances at hit time and in tooltips, so modifiers
		/// change the effective chance without altering the stored roll.
		/// </summary>
		public EventStack<float> ModifyCritChance = new EventStack<float>();
		public EventStack<float> ModifyStunChance = new EventStack<float>();
		public EventStack<float> ModifyBleedChance = new EventStack<float>();

		/// <summary>
		/// Raised from OnProjectileHit after damage, stun and bleed have been handled.
		/// </summary>
		public System.Action<Vector3, IDamagable, CharacterBase> OnProjectileHitEvent;

		/// <summary>
		/// Pooled audio started by AimStart and stopped by AimEnd.
		/// </summary>
		private PooledAudioSource aimSource;

		/// <summary>
		/// Rolled in CalculateStats, then saved and restored under its own name as the key by
		/// SaveState and LoadState.
		/// </summary>
		private float damageStat;
		private float critChance;
		private float stunChance;
		private float bleedChance;

		/// <summary>
		/// When set, AttackTrigger leaves the ammo stack untouched and never enables pickup
		/// spawning on hit. Ammo must still be equipped to shoot.
		/// </summary>
		private bool noRequirements;
		/// <summary>
		/// The ammo mesh held in the hand while aiming. It is null whenever no ammo visual is
		/// attached.
		/// </summary>
		private CharacterBase.AttachedCharacterMesh attachedAmmo;
		public bool IsThrowing { get; private set; }

		public override string ItemAttributeId => CoreStats.agility;
		public override string ItemStatId => CoreStats.marksman;

		// Item count
		bool IItemCountItem.ShowItemCount => true;

		/// <summary>
		/// Counts the inventory stack holding the equipped ammo. The count is 0 when the slot holds
		/// no ArrowItem.
		/// </summary>
		int IItemCountItem.GetItemCount()
        {
			var projItem = GetProjItemInstance();
			if(projItem == null)
            {
				return 0;
            }

			return Character.Inventory.GetStack(projItem).Count;
        }

		/// <summary>
		/// With no ammo equipped, the data's projectileIcon stands in for the ammo's own icon.
		/// </summary>
		Sprite IItemCountItem.GetIcon()
        {
			var projItem = GetProjItemInstance();
			if(projItem == null)
            {
				return itemData.projectileIcon.Get();
            }
			return projItem.GetIcon();
        }

		public void SetNoRequirements(bool noRequirements)
        {
			this.noRequirements = noRequirements;
        }

        #region AI
        public bool EnableRanged() { return true; }

		/// <summary>
		/// Returns -1 when the projectile slot is empty. Otherwise it returns basic damage plus
		/// each enchantment's AI value at level × skill modifier × the data's enchantmentLevel; for
		/// example, level 2, modifier 1.5 and enchantmentLevel 1 pass 3.
		/// </summary>
		public float GetAIValue(bool isEnemy)
		{
			if (!inventory.OwnerChar.IsSlotEquipped(itemData.projectileSlot.Get()))
				return -1;
			
			var dmg = GetBasicDamageValue();
			for(int i = 0; i < enchantmentStates.Count; i++)
            {
				dmg += enchantmentStates[i].data.GetAIValue(enchantmentStates[i].level * GetEnchantmentLevelSkillModifier() * itemData.enchantmentLevel.Get(), Character);
			}
			return dmg;
		}

		/// <summary>
		/// The owner must be a NonPlayerCharacter, because the as-cast yields null otherwise. The
		/// bow is equipped before the attack starts.
		/// </summary>
		public void AIShoot(float aimAmount)
		{
			NonPlayerCharacter npc = Character as NonPlayerCharacter;
			npc.AIEquipItem(this, true);
			npc.AutoAttack(aimAmount);
		}

		public virtual bool GetAimDirection(Vector3 startPosition, Vector3 targetPosition, out Vector3 direction)
		{
			direction = Vector3.zero;
			if(GetProjItemInstance() == null || GetProjItemInstance().itemData == null)
            {
				return false;
            }
			// Solves the trajectory with a deep copy of the ammo's settings, so scaling mass by
			// ammoMassMultiplier leaves the shared asset alone. When there is no ammo, or no
			// impact is found, the result is false and the direction is zero or unnormalized.
			var copySettings = (ProjectileSettings)SerializationUtility.CreateCopy(GetProjItemInstance().itemData.projectileSettings.Get());
			copySettings.mass *= itemData.ammoMassMultiplier.Get();
			var impactFound = copySettings.CalculateTrajectory(startPosition, targetPosition, out direction);

			if (impactFound)
			{
				direction = Vector3.Normalize(direction);
			}
			return impactFound;
		}

		public virtual Vector3 GetShootLocation()
		{
			return Character.GetShootPosition(itemData.attachToRighthand.Get());
		}

		public RangedItemAIBehavior GetBehaviorData()
		{
			return itemData.itemAIBehavior.Get();
		}
		#endregion


		#region IAimingItem

		float IAimingItem.AimSpeedMultiplier => itemData.aimAnimationSpeedMultiplier.Get();

		/// <summary>
		/// Plays the aim sound at the hand bone. It replaces any previous held ammo with a fresh
		/// collect mesh on the other hand, then calls OnProjectileCreate with that visual and the
		/// bow's enchantments.
		/// </summary>
		public void AimStart()
		{
			aimSource = SoundManager.PlayAudioAtPoint(itemData.aimSound.Get(), Character.avatar.FindBoneFromList(GetHandBone()).position, MixerGroup.sfx);
			if(attachedAmmo != null)
            {
				Character.RemoveAvatarObject(attachedAmmo);
            }
			attachedAmmo = new CharacterBase.AttachedCharacterMesh();
			attachedAmmo.item = this;
			attachedAmmo.GameObject = GetProjItemInstance().SpawnCollectMesh(null);
			Character.AddAvatarObject(attachedAmmo, itemData.attachToRighthand.Get() ? Character.GetLeftHand().name : Character.GetRightHand().name);
			GetProjItemInstance().OnProjectileCreate(Character, attachedAmmo.GameObject, enchantmentInstances);
		}

		public void AimEnd(bool attackSuccess)
		{
			if(aimSource != null)
				SoundManager.StopPooledClip(aimSource);
			if (attachedAmmo != null)
			{
				Character.RemoveAvatarObject(attachedAmmo);
				GetProjItemInstance().OnProjectileDestroy(attachedAmmo.GameObject);
				attachedAmmo = null;
			}
		}

		/// <summary>
		/// Aiming needs ammo in the projectile slot, the same check made by AttackTrigger and
		/// GetAIValue.
		/// </summary>
		public bool AllowAim()
		{
			if (!inventory.OwnerChar.IsSlotEquipped(itemData.projectileSlot.Get()))
				return false;
			return true;
		}
		#endregion

		public override string GetTooltipItemType()
		{
			return itemData.itemTypeTooltip.Get();
		}

		public override void CalculateStats()
		{
			// Each chance is a random value from its range, or 0 when the range is missing. Damage
			// is a uniform roll between min and max, rounded: a roll of 12.37 between 10 and 14
			// stores 12.
			critChance = itemData.criticalHitChanceRange?.Get()?.GetRandomValue() ?? 0;
			stunChance = itemData.stunChanceRange?.Get()?.GetRandomValue() ?? 0;
			bleedChance = itemData.bleedChanceRange?.Get()?.GetRandomValue() ?? 0;
			damageStat = Mathf.Round(UnityEngine.Random.Range(itemData.damageMin.Get(), itemData.damageMax.Get()));
		}

		protected override float ModifyMovementSpeed(float speed)
		{
			// While the hand state is Aiming the aim multiplier applies, and in any other state
			// the move multiplier applies. Either one applies only with an aiming handler and an
			// unsheathed bow.
			var stateHandler = this.stateHandler as AimingItemHandStateHandler;
			speed = base.ModifyMovementSpeed(speed);
			if (stateHandler != null && !IsSheathed())
			{
				if (stateHandler.state == ItemHandStateHandler.State.Aiming)
					speed *= itemData.aimMoveSpeedMult.Get();
				else
					speed *= itemData.moveSpeedMult.Get();
			}
			return speed;
		}

		/// <summary>
		/// Stats are rolled once on creation. LoadState overwrites them for saved items.
		/// </summary>
		public override void CreateState()
		{
			base.CreateState();
			CalculateStats();
		}

		public override ItemState SaveState()
		{
			// The base returns null for an item that isn't stolen, so a new EquipItemState is
			// created; this override therefore always returns a state.
			var es = base.SaveState();
			if(es == null)
            {
				es = new EquipItem.EquipItemState();
				es.isStolen = isStolen;
			}
			var state = es as EquipItem.EquipItemState;
			state.stats["damageStat"] = damageStat;
			state.stats["critChance"] = critChance;
			state.stats["stunChance"] = stunChance;
			state.stats["bleedChance"] = bleedChance;
			return state;
		}

		/// <summary>
		/// The state must be a non-null EquipItemState. Each stat is restored only if its key is
		/// present, so a missing key keeps the rolled value.
		/// </summary>
		public override void LoadState(ItemState state)
		{
			base.LoadState(state);
			var s = state as EquipItem.EquipItemState;

			if (s.stats.ContainsKey("damageStat"))
			{
				damageStat = s.stats["damageStat"];
			}
			if (s.stats.ContainsKey("critChance"))
			{
				critChance = s.stats["critChance"];
			}
			if (s.stats.ContainsKey("stunChance"))
			{
				stunChance = s.stats["stunChance"];
			}
			if (s.stats.ContainsKey("bleedChance"))
			{
				bleedChance = s.stats["bleedChance"];
			}
		}

		public override float GetStealthHitChance()
        {
			return itemData.stealthHitChance.Get();
        }

		/// <summary>
		/// Without an owner only the bow's own damage counts. With one, the equipped ammo's basic
		/// damage is added.
		/// </summary>
		public override float GetEquipValue()
		{
			if (Character == null)
				return damageStat;
			float ammoDmg = GetProjItemInstance()?.GetBasicDamageValue() ?? 0;
			return damageStat + ammoDmg;
		}

		public override float GetBasicDamageValue()
		{
			// Scaled by the balance sheet multiplier when the owner misses the minimum marksman
			// skill from GetMinimumStat.
			return damageStat * (PassesMinimumStat(Character) ? 1 : RPGBalanceSheet.Instance.bowDamageMinimumSkillMultiplier);
		}

		/// <summary>
		/// For player attackers, base damage is scaled by marksman and then by agility, each as
		/// value × mult + add. For example, damage 10 with marksman 20, mult 0.05 and add 1 becomes
		/// 20 before agility. Ammo damage is added after that scaling. Next come the
		/// NPC-versus-player multiplier, the minimum-skill penalty, the modifier stacks, falloff,
		/// the character multiplier and the NPC multiplier, in that order.
		/// </summary>
		float CalculateDamage(DamageContext context, ArrowItem projectileItem)
		{
			float agility = context.attacker.Stats.attributes.stats[CoreStats.agility].Value;
			float marksman = context.attacker.Stats.skills.stats[CoreStats.marksman].Value;

			float damage = damageStat;

			if(context.attacker is PlayerCharacter)
            {
				damage *= marksman * RPGBalanceSheet.Instance.bowDamageSkillMult + RPGBalanceSheet.Instance.bowDamageSkillAdd;
				damage *= agility * RPGBalanceSheet.Instance.bowDamageAttributeMult + RPGBalanceSheet.Instance.bowDamageAttributeAdd;
			}

			float ammoDmg =  projectileItem?.CalculateDamage(context) ?? 0;
            damage += ammoDmg;

			if(context.attacker is NonPlayerCharacter && context.victim is PlayerCharacter)
            {
				damage *= RPGBalanceSheet.Instance.bowDamageNpcMult;
            }

			damage *= PassesMinimumStat(Character) ? 1f : RPGBalanceSheet.Instance.bowDamageMinimumSkillMultiplier;

			damage = ModifyDamageOut.RunStack(damage, context);
			damage = ModifyDamageOutSimple.RunStack(damage);

			// Falloff applies only for player owners, and only when the context has a hit
			// position. A zero position counts as no position.
			if (Character != null && Character is PlayerCharacter && context.DamagePosition != Vector3.zero)
			{
				Vector3 position = context.DamagePosition;

				float distance = Vector3.Distance(Character.transform.position, position);
				damage = ProjectileSettings.CalculateDamageFalloff(damage, distance, itemData.damageFalloffDistance.Get(), itemData.damageFalloff.Get());
			}

			if (Character != null)
			{
				damage *= Character.characterData.startingAttributes.Get().damageMultiplier;
			}

			// An NPC owner hitting the player gets both bowDamageNpcMult and npcBowDamageMult,
			// which come from two different balance assets.
			if(Character is NonPlayerCharacter)
            {
				damage *= RPGBalance.Instance.npcBowDamageMult;
            }

			return damage;
		}

		public override (string, int) GetMinimumStat()
        {
			return (CoreStats.marksman, itemData.minimumSkill.Get());
        }

		protected override bool EnableSpawningOnSheath()
		{
			return true;
		}

		/// <summary>
		/// Removes the held ammo when the bow is sheathed mid-aim, so no visual stays on the hand.
		/// </summary>
		public override void Sheath()
		{
			base.Sheath();
			if (attachedAmmo != null && attachedAmmo.GameObject != null)
			{
				if(Character != null)
					Character.RemoveAvatarObject(attachedAmmo);
				GetProjItemInstance().OnProjectileDestroy(attachedAmmo.GameObject);
				attachedAmmo = null;
			}
		}

        /// <summary>
        /// Same cleanup as Sheath, except that OnProjectileDestroy is called only while an owner is
        /// present.
        /// </summary>
        public override void OnUnEquip(bool mute)
        {
            base.OnUnEquip(mute);
			if (attachedAmmo != null && attachedAmmo.GameObject != null)
			{
				if (Character != null)
				{
					Character.RemoveAvatarObject(attachedAmmo);
					GetProjItemInstance().OnProjectileDestroy(attachedAmmo.GameObject);
				}
				attachedAmmo = null;
			}
		}

		/// <summary>
		/// Needs ammo equipped. Each shot charges stamina and spawns the ammo's projectile prefab
		/// at the shoot position with a Rigidbody, a trigger collider and a mass-scaled copy of the
		/// settings. The projectile is fired along the owner's aim direction.
		/// </summary>
		public void AttackTrigger()
		{
			if (!inventory.OwnerChar.IsSlotEquipped(itemData.projectileSlot.Get()))
				return;

			Character.Stats.AddStamina(-itemData.shootStaminaMultiplier.Get() * RPGBalanceSheet.Instance.staminaBowCost);
			IsThrowing = true;

			Vector3 shootPosition = GetShootLocation();
			Vector3 direction = inventory.OwnerChar.GetAimDirection();

			ArrowItemData projectileData = GetProjItemInstance().itemData;

			GameObject projectileObject = UnityEngine.Object.Instantiate(projectileData.projectilePrefab.Get());
			projectileObject.transform.position = shootPosition;
			projectileObject.AddComponent<Rigidbody>();

			Projectile projectile = projectileObject.AddComponent<Projectile>();
			var shotSettings = (ProjectileSettings)SerializationUtility.CreateCopy(projectileData.projectileSettings.Get());
			shotSettings.mass *= itemData.ammoMassMultiplier.Get();
			projectile.settings = shotSettings;
			var collider = projectileObject.AddComponent<BoxCollider>();
			collider.isTrigger = true;

			var projectileItem = GetProjItemInstance();

			// The instance removed from the bottom of the stack becomes the projectile's item, so
			// pickups and hit effects refer to that exact instance. IsShot is set before the
			// removal.
			if (!noRequirements)
            {
				projectileItem.IsShot = true;
                projectileItem = (ArrowItem)inventory.OwnerChar.Inventory.RemoveItemFromBottomOfStack(projectileItem, true);
			}

			// Pickup respawn is set up only when the ammo data asks for a static visual on hit.
			if(projectileData.spawnVisualOnHitStatic.Get())
            {
				if(!noRequirements && projectileData.respawnItemPickupChance.Get() > 0)
                {
					projectile.EnablePickupSpawning(projectileItem, projectileData.respawnItemPickupChance.Get() / 100);
				}
				projectile.EnableSpawnMeshVisualOnHit(projectileData.spawnVisualOnHitCharacter.Get(), projectileData.projectilePrefab.Get());
            }
			if(projectileData.addItemToInventoryChance.Get() > 0)
            {
				projectile.EnableAddToInventory(projectileItem, projectileData.addItemToInventoryChance.Get() / 100);
			}
			projectile.ShootWithDirection(direction);
			// The lambda captures this projectile and its ammo instance, so each hit is resolved
			// with the arrow that was actually fired.
			projectile.OnHit += (Vector3 position, IDamagable damagable, CharacterBase hitCharacter) => OnProjectileHit(position, damagable, hitCharacter, projectile, projectileItem);
			projectile.owner = Character;
			projectile.EnableSpawnMeshVisualOnHit(false, projectileData.GetPickupPrefab());
			projectileItem.OnProjectileCreate(Character, projectile.gameObject, enchantmentInstances);

			SoundManager.PlayAudioAtPoint(itemData.onAttackSound.Get(), Character.avatar.FindBoneFromList(GetHandBone()).position);
		}

		/// <summary>
		/// Ignores hits after the bow has lost its owner, and hits on characters the owner may not
		/// damage. A damagable target gets a full context, damage, and stun and bleed rolls. Other
		/// hits still raise the events with a bare context.
		/// </summary>
		public void OnProjectileHit(Vector3 position, IDamagable damagable, CharacterBase hitCharacter, Projectile projectile, ArrowItem projectileItem)
		{
			if (Character == null)
				return;
			if(hitCharacter != null && !Character.AllowedToDamage(hitCharacter))
            {
				return;
            }

			DamageContext context = new DamageContext { isProjectile = true };

			if (damagable != null)
			{
				context.attacker = Character;
				context.victim = hitCharacter;
				context.attackingItem = this;

				// The modified crit chance is stored on the context before CalculateDamage reads
				// that same context.
				context.criticalHitChanceMultiplier = ModifyCritChance.RunStack(critChance);

				context.criticalHitDamageMultiplier = itemData.critDamageMult.Get();
				context.allowStealthHit = true;
				var damage = CalculateDamage(context, projectileItem);
				// DamagePoint's return value replaces the computed damage, so stun and bleed rolls
				// happen only if the target actually took damage.
				if (damage > 0) damage = damagable.DamagePoint(damage, position, context);
				if (damage > 0 && hitCharacter != null)
				{
					if (UnityEngine.Random.value < ModifyStunChance.RunStack(stunChance))
					{
						// Players get their own stun duration.
						float stunTime = hitCharacter is PlayerCharacter ? RPGBalance.Instance.playerStunTime : RPGBalance.Instance.basicStunTime;

						hitCharacter.Stun(position, context, stunTime);
					}

					if (UnityEngine.Random.value < ModifyBleedChance.RunStack(bleedChance))
					{
						var statusEffect = itemData.bleedStatusEffect.Get();
						// Bleed level is the configured level times bleedMultiplier. Lifetime and
						// stack mode are kept as configured.
						var le = new LeveledStatusEffect(statusEffect.StatusEffect, statusEffect.Level * itemData.bleedMultiplier.Get(), statusEffect.Lifetime, statusEffect.StackMode);
						hitCharacter.ApplyEffect(le, Character, StatusEffectVisibility.ShowEverywhere);
					}
                }
			}

			// Reports the hit character when there is one, and the damagable object otherwise.
			OnDamageTarget?.Invoke(hitCharacter == null ? damagable : hitCharacter, context);

			OnProjectileHitEvent?.Invoke(position, damagable, hitCharacter);
			projectileItem?.TriggerHit(position, damagable, hitCharacter, context);
			projectileItem.OnProjectileDestroy(projectile?.gameObject);
		}

		/// <summary>
		/// Damage always shows. Crit rows appear only when both crit chance and crit damage are
		/// above zero. Bleed chance appears only when both bleed chance and bleed damage are above
		/// zero. Stun appears whenever its chance is.
		/// </summary>
		public override List<ItemStatInfo> GetItemStatInfos()
        {
			var baseInfo = base.GetItemStatInfos();
			var dmg = ItemStatInfo.GetComparisonTooltip<BowItem>(this, it => it.GetBasicDamageValue(), "Damage", indent: -1).Indent(-1).LargeText();
			var cc = ItemStatInfo.GetComparisonTooltip<BowItem>(this, 
				it => Mathf.RoundToInt(ModifyCritChance.RunStack(it.critChance) * 100), 
				"Crit Chance", "%", indent: -1);
			var ccd = ItemStatInfo.GetComparisonTooltip<BowItem>(this, it => Mathf.RoundToInt(it.itemData.critDamageMult.Get() * 100), "Crit Damage", "%", indent: -1);

			var be = ItemStatInfo.GetComparisonTooltip<BowItem>(this,
				it => Mathf.RoundToInt(ModifyBleedChance.RunStack(it.bleedChance) * 100),
				"Bleed Chance", "%", indent: -1);
			var bde = ItemStatInfo.GetComparisonTooltip<BowItem>(this, it => Mathf.RoundToInt(CalculateBleedDamage(it.itemData.bleedStatusEffect.Get(), it.itemData.bleedMultiplier.Get())), 
				"Bleed Damage", "", indent: -1);

			var se = ItemStatInfo.GetComparisonTooltip<BowItem>(this,
				it => Mathf.RoundToInt(ModifyStunChance.RunStack(it.stunChance) * 100),
				"Stun Chance", "%", indent: -1);

			baseInfo.Add(dmg);

			if (cc.ShowsValueGreaterThanZero() && ccd.ShowsValueGreaterThanZero())
			{
				baseInfo.Add(cc);
				baseInfo.Add(ccd);
			}

			if (be.ShowsValueGreaterThanZero() && bde.ShowsValueGreaterThanZero())
			{
				baseInfo.Add(be);
			}

			if (se.ShowsValueGreaterThanZero())
				baseInfo.Add(se);

			return baseInfo;
		}

		/// <summary>
		/// Needs an inventory with an owner. The result is null when the projectile slot is empty
		/// or holds something other than an ArrowItem.
		/// </summary>
		private ArrowItem GetProjItemInstance()
        {
			return inventory.OwnerChar.equippedItems.GetItem(itemData.projectileSlot.Get()) as ArrowItem;
        }
	}
}
