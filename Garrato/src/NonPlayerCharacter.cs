/*
 * Runs a spawned non-player character. Each frame it returns the character to its last grounded
 * point if it passes ±500 on Y, then runs the AI controller and a throttled auto-greeting check
 * while the character is alive and not in dialog. Dialog opens either from that check or from the
 * player's Talk interaction. Both paths call TriggerDialogStart, force the dialog graphs to run,
 * and hand them to the player with TriggerDialogComplete as the callback. SpawnCharacter
 * instantiates the race prefab, wires the data, navigator and avatar, and calls Init. CreateState
 * or LoadState then builds the AI and merchant controllers, and SaveState writes the AI, merchant
 * and kill-timer state back. OwnedObject answers faction- and character-based ownership and
 * legality questions.
 */
using Garrato.AI;
using Garrato.Animation;
using Garrato.Dialog;
using Garrato.Item;
using Garrato.RecordSystem;
using Sirenix.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Enumerable = System.Linq.Enumerable;
using Object = UnityEngine.Object;

namespace Garrato
{
	[SelectionBase]
	public class NonPlayerCharacter : CharacterBase, IQuickLootable
	{
		/// <summary>
		/// Null until Init runs. IsStealthAttack and the gizmo drawing both read it.
		/// </summary>
		public NPCSensors sensorsController { get; private set; }

		/// <summary>
		/// TriggerDialogStart invokes this with PlayerCharacter.instance, not with the interactor.
		/// </summary>
		public Action<CharacterBase> OnDialogStart;

		public Action<CharacterBase> OnDialogEnd;

		/// <summary>
		/// Raised through TriggerAIData with an id and an untyped payload.
		/// </summary>
		public Action<string, object> OnAIData;

		/// <summary>
		/// True while AutoAttackDelayed holds the button down. AutoAttack refuses to start while it
		/// is set.
		/// </summary>
		private bool isAutoAttacking;
		public bool RanAutoTeleport { get; set; }

		[NonSerialized] public bool isLootable = true;

		[NonSerialized] public bool isIdle = true;

		[NonSerialized] public float verticalAimAngle;

		[NonSerialized] public bool isCowering;

		[NonSerialized] public bool disableDeadBodyContainer;

		/// <summary>
		/// When true, OnDespawn teleports the character to simpleTravelLocation's position and map.
		/// </summary>
		private bool enableSimpleTravel;
		public AI.CharacterAIController aiController { get; private set; }
		public PickpocketController pickpocketController { get; private set; }

		public MerchantController merchantController { get; private set; }

		public CharacterKillTimerController KillTimerController { get; private set; }

		/// <summary>
		/// DestroyOnDeath passes a base of 2 seconds through this stack and waits for the result
		/// before creating the corpse.
		/// </summary>
		public EventStack<float> DeathWaitTime = new EventStack<float>();

		public EventStack<float> YellingMultiplierModifier = new EventStack<float>();

		private WorldPosition simpleTravelLocation;

		/// <summary>
		/// Set through SetAIActive. While true, Update skips the AI controller and the greeting
		/// check.
		/// </summary>
		private bool disableAI;

		private bool disableNavigation;
		/// <summary>
		/// Time.time of the last greeting attempt. It is reset to 0 when the player leaves range,
		/// so the next approach is checked at once.
		/// </summary>
		private float lastAutoGreetingCheck;

		protected override bool EnableLevelUp => false;

		/// <summary>
		/// Any current AI target counts as battle mode, whatever the base class reports.
		/// </summary>
		public override bool IsInBattleMode
		{
			get
			{
				if (aiController != null && aiController.Targetter.CurrentTarget != null)
				{
					return true;
				}

				return base.IsInBattleMode;
			}
		}

		#region ProfilerMarkers

		private static readonly ProfilerMarker npcAIMarker = new ProfilerMarker("NPC AI");
		private static readonly ProfilerMarker autoGreetingCheckMarker = new ProfilerMarker("Auto Greeting Check");
		private static readonly ProfilerMarker npcSpawnMarker = new ProfilerMarker("NPC Spawn");

		#endregion

		public override void Update()
		{
			// Recovery runs before base.Update, even while loading. A zero lastSurfacePoint means
			// no grounded point has been recorded yet, so no teleport is tried.
			if (transform.position.y < -500f)
			{
				Debug.LogError($"NPC {Record.GetFriendlyName()} has fallen through the world.");
				if (lastSurfacePoint != Vector3.zero)

					TeleportClose(lastSurfacePoint + Vector3.up * 0.5f);
			}

			if (transform.position.y > 500f)
			{
				Debug.LogError($"NPC {Record.GetFriendlyName()} has fallen above the world.");
				if (lastSurfacePoint != Vector3.zero)
					TeleportClose(lastSurfacePoint + Vector3.up * 0.5f);
			}

			// Only grounded frames update the recovery point used above.
			if (Navigator != null && Navigator.IsGrounded)
			{
				lastSurfacePoint = transform.position;
			}

			base.Update();
			// The AI and greetings below pause while loading or while time is stopped.
			if (GarratoGame.instance.IsLoadingOrTimeStopped)
				return;

			// The AI halts on death, when disabled, and during the death-wait phase.
			if (aiController != null && !Dead && !disableAI && !Stats.DeathWaiting)
			{
				using (npcAIMarker.Auto())
				{
					aiController.Update();
				}

				// No greeting is attempted while a dialog is already open.
				if (!DialogActive)
				{
					using (autoGreetingCheckMarker.Auto())
					{
						UpdateAutoGreetingCheck();
					}
				}
			}
		}

		/// <summary>
		/// force bypasses only the time throttle, not the distance or disable checks. A
		/// customDistance of -1 selects RPGBalance's autoDialogDistance.
		/// </summary>
		public void UpdateAutoGreetingCheck(bool force = false, float customDistance = -1f)
		{
			if (SpawnSettings?.disableGraphs ?? false)
				return;

			if (GarratoGame.instance.isPaused)
				return;

			if (PlayerCharacter.instance == null)
				return;

			// A blackboard flag named DisableDialog suppresses greetings, but only if the variable
			// exists.
			var blackboard = this.blackboard;
			if (blackboard.ContainsVariable("DisableDialog") &&
			    blackboard.GetValue<bool>("DisableDialog"))
				return;

			var playerCharacter = PlayerCharacter.instance;

			if (Vector3.Distance(playerCharacter.transform.position, transform.position) >
			    (customDistance == -1f ? RPGBalance.Instance.autoDialogDistance : customDistance))
			{
				lastAutoGreetingCheck = 0f;
				return;
			}

			// Example: with a delay of 2 and a last check at 10, calls before Time.time 12 return
			// here.
			if (!force && lastAutoGreetingCheck + RPGBalance.Instance.autoDialogCheckDelay > Time.time)
				return;

			// The timestamp is set before the greeting-existence test, so an NPC without a
			// greeting still waits out the delay between checks.
			lastAutoGreetingCheck = Time.time;

			if (!graphLazyRunner.DialogAutoGreetingExists())
				return;

			TriggerDialogStart();
			graphLazyRunner.ForceAllGraphsRunning(typeof(DialogFlowGraph));
			playerCharacter.OpenDialogInstances(this, graphLazyRunner.RunningDialogGraphs, TriggerDialogComplete);
		}

		public void ForceSheathAllHandItems()
		{
			if (CurrentHandStateHandler != null && CurrentHandStateHandler is ItemHandStateHandler itemHandler)
			{
				itemHandler.ForceSheath(null);
			}
		}

		/// <summary>
		/// Returns false without attacking if an auto attack is running, no weapon is in the Weapon
		/// slot, or its hand state is busy.
		/// </summary>
		public virtual bool AutoAttack(float aimTime)
		{
			if (isAutoAttacking)
				return false;

			var item = (PrimaryHandItem) equippedItems.GetItem(ItemSlotType.Weapon);
			if (item == null)
				return false;

			if (item.stateHandler.IsBusy())
				return false;

			item.AutoAttack(aimTime);
			return true;
		}

		/// <summary>
		/// Presses primary, polls every 0.05 s until waitTime passes, and releases early if the
		/// item is unequipped or the character dies. A waitTime of 0 holds for one frame. The
		/// release is skipped if the item is unequipped or the character is dead, but the flag is
		/// still cleared once waiting ends.
		/// </summary>
		public virtual IEnumerator AutoAttackDelayed(PrimaryHandItem item, float waitTime)
		{
			isAutoAttacking = true;
			item.stateHandler.PrimaryDown();

			var startTime = Time.time;
			if (waitTime == 0)
			{
				yield return null;
			}
			else
			{
				while (Time.time < startTime + waitTime && item.equipped && Alive)
					yield return new WaitForSeconds(0.05f);
			}

			if (item.equipped && Alive)
				item.stateHandler.PrimaryUp();
			isAutoAttacking = false;
		}

		/// <summary>
		/// Returns the inventory item of type T with the highest GetAIValue that passes filter. The
		/// first candidate is accepted at any value, even a negative one. After that, only a
		/// strictly higher value replaces it, so ties keep the earlier stack. Example: values 3, 5,
		/// 5 select the second stack.
		/// </summary>
		public T GetBestItem<T>(bool isEnemy, Func<T, bool> filter = null) where T : class, IAIItem
		{
			T bestItem = null;
			float bestValue = 0f;

			foreach (ItemStack itemStack in Inventory.Stacks)
			{
				if (!(itemStack.Item is T item))
					continue;

				float value = item.GetAIValue(isEnemy);

				// The filter is evaluated only for items that would become the new best.
				if (bestItem != null && !(value > bestValue))
					continue;

				if (filter?.Invoke(item) ?? true)
				{
					bestItem = item;
					bestValue = value;
				}
			}

			return bestItem;
		}

		/// <summary>
		/// Same selection as the generic overload, but it returns the BaseItem whose IAIItem scored
		/// highest.
		/// </summary>
		public BaseItem GetBestItem(bool isEnemy, Func<IAIItem, bool> filter = null)
		{
			BaseItem bestItem = null;
			float bestValue = 0f;

			foreach (ItemStack itemStack in Inventory.Stacks)
			{
				BaseItem parentItem = itemStack.Item;
				if (!(parentItem is IAIItem item))
					continue;

				float value = item.GetAIValue(isEnemy);

				if (bestItem != null && !(value > bestValue))
					continue;

				if (filter?.Invoke(item) ?? true)
				{
					bestItem = parentItem;
					bestValue = value;
				}
			}

			return bestItem;
		}

		/// <summary>
		/// Equips the item if needed. Primary hand items are unsheathed only when requested and
		/// currently Sheathed.
		/// </summary>
		public void AIEquipItem(EquipItem item, bool unsheath)
		{
			if (!item.equipped)
				item.Equip(false);

			if (item is PrimaryHandItem primaryHandItem)
			{
				if (unsheath)
				{
					if (primaryHandItem.stateHandler.state == ItemHandStateHandler.State.Sheathed)
						primaryHandItem.stateHandler.UnSheath();
				}
			}
		}

		/// <summary>
		/// Only a PlayerCharacter interactor opens dialog, through the same path as the auto
		/// greeting.
		/// </summary>
		private void OnInteract(CharacterBase interactor)
		{
			if (SpawnSettings?.disableGraphs ?? false)
				return;

			if (!graphLazyRunner.DialogTopicOrGreetingExists(true))
				return;

			if (interactor is not PlayerCharacter playerCharacter)
				return;

			TriggerDialogStart();
			graphLazyRunner.ForceAllGraphsRunning(typeof(DialogFlowGraph));
			playerCharacter.OpenDialogInstances(this, graphLazyRunner.RunningDialogGraphs, TriggerDialogComplete);
		}

		/// <summary>
		/// Also records the choice in disableNavigation, even when there is no navigator.
		/// </summary>
		public void SetNavigatorActive(bool setActive)
		{
			if (Navigator != null)
			{
				if (!setActive)
					Navigator.Disable();
				else
					Navigator.Enable();
			}

			disableNavigation = !setActive;
		}

		/// <summary>
		/// Disabling stops the navigator. Enabling does not clear Navigator.IsStopped.
		/// </summary>
		public void SetAIActive(bool setActive)
		{
			if (Navigator != null && !setActive)
				Navigator.IsStopped = true;

			disableAI = !setActive;
		}

		/// <summary>
		/// Turns off the navigator's own rotation updates before applying the explicit rotation,
		/// and they stay off afterwards.
		/// </summary>
		public override void SetRotation(Vector3 rotation)
		{
			if (Navigator != null)
				Navigator.UpdateRotation = false;
			base.SetRotation(rotation);
		}

		#region Init

		/// <summary>
		/// SpawnCharacter calls this after assigning avatar, which avatar.Initiate needs. The kill
		/// timer component is created here, so LoadState and SaveState depend on Init having run
		/// first.
		/// </summary>
		public override void Init()
		{
			base.Init();
			avatar.Initiate();
			avatar.ScheduleRefreshClothing();
			avatar.ScheduleRefreshSkinnedMeshes();
			sensorsController = new NPCSensors(this);

			pickpocketController = new PickpocketController(this);

			CharacterManager.Instance.AddCharacter(this);

			KillTimerController = gameObject.AddComponent<CharacterKillTimerController>();
			KillTimerController.Init(this);

			StartWalk();
		}

		/// <summary>
		/// Path for a fresh character, the alternative to LoadState. Money moves into the inventory
		/// as the gold item and is zeroed, so the amount lives only in the inventory.
		/// </summary>
		public override void CreateState()
		{
			base.CreateState();

			Inventory.AddItemData(GarratoMasterData.Instance.goldItem, Money, true, true);
			Money = 0;

			// An AI controller exists only when the character data has a state graph. Other
			// members check it for null.
			if (characterData.stateGraph.Get() != null)
			{
				aiController = new CharacterAIController();
				aiController.Init(this);
				aiController.CreateState();
			}

			AutoEquipInventory();

			merchantController = new MerchantController(this);
			merchantController.CreateState();

			// The global AI and navigation switches are applied after the controllers exist.
			if (GarratoGame.instance.disableAI)
				SetAIActive(false);
			if (GarratoGame.instance.disableNavigation)
				SetNavigatorActive(false);

			InitializePrebuiltStatusEffects();
		}

		/// <summary>
		/// Restore path. The cast throws if the state is not an NPCState. Merchant and AI
		/// controllers are rebuilt from the saved data instead of created fresh.
		/// </summary>
		public override void LoadState(CharacterBaseState state, SaveReason reason)
		{
			base.LoadState(state, reason);
			var npcState = (NPCState) state;

			merchantController = new MerchantController(this);
			merchantController.LoadState(npcState.merchantState, reason);
			KillTimerController.LoadState(npcState.killTimerState);

			if (characterData.stateGraph.Get() != null)
			{
				aiController = new CharacterAIController();
				aiController.Init(this);
				aiController.LoadState(npcState.aiManagerState);
			}

			AutoEquipInventory();

			if (GarratoGame.instance.disableAI)
				SetAIActive(false);
			if (GarratoGame.instance.disableNavigation)
				SetNavigatorActive(false);

			InitializePrebuiltStatusEffects();
		}

		public override CharacterBaseState SaveState(SaveReason saveReason)
		{
			NPCState state = new NPCState();
			return SaveState(state, saveReason);
		}

		/// <summary>
		/// Fills the NPC fields, then lets the base class fill the same object. aiManagerState
		/// keeps its default when there is no AI controller.
		/// </summary>
		public override CharacterBaseState SaveState(CharacterBaseState state, SaveReason saveReason)
		{
			NPCState npcState = (NPCState) state;

			//Save
			if (aiController != null)
				npcState.aiManagerState = aiController.SaveState();

			npcState.merchantState = merchantController.SaveState(saveReason);
			npcState.killTimerState = KillTimerController.SaveState();

			return base.SaveState(state, saveReason);
		}

		/// <summary>
		/// Removal from CharacterManager is skipped while quitting or reloading.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (aiController != null)
				aiController.Destroy();

			if (!WorldSingleton<CharacterManager>.IsQuittingOrReloading)
				CharacterManager.Instance.RemoveCharacter(this);
		}

		public override void OnDespawn()
		{
			base.OnDespawn();

			if (enableSimpleTravel)
				TeleportFar(simpleTravelLocation.position, simpleTravelLocation.map);
		}

		#endregion

		/// <summary>
		/// Sensor gizmos appear only when ForceEnableGizmos is set.
		/// </summary>
		public override void DrawRuntimeGizmos()
		{
			if (aiController != null)
				aiController.DrawGizmos();
			if (sensorsController != null && ForceEnableGizmos)
				sensorsController.DrawGizmos();

			base.DrawRuntimeGizmos();
		}

		#region Interaction

		public override InteractionBaseData GetBaseInteractionData(CharacterBase interactor)
		{
			InteractionBaseData interactionData = new InteractionBaseData();
			interactionData.enabled = true;

			interactionData.name = GetVisualName();

			// Icons are cached for lastHasDialogCheckTime plus 50 ms of unscaled time. Example:
			// with a check time of 0.5, icons fetched at 10.0 are reused until 10.55.
			if (lastHasIconsTime + RPGBalance.Instance.lastHasDialogCheckTime + 0.050f > Time.unscaledTime)
			{
				interactionData.icons = lastIconsValue;
			}
			else
			{
				lastIconsValue = graphLazyRunner.GetTopicIcons(true);
				lastHasIconsTime = Time.unscaledTime;
				interactionData.icons = lastIconsValue;
			}

			return interactionData;
		}

		public override InteractionData GetInteractionData(CharacterBase interactor)
		{
			InteractionData interactionData = new InteractionData();

			// A dead, busy, death-waiting or interactor-less call gets a default InteractionData.
			if (interactor == null || Dead || IsBusy || Stats.DeathWaiting)
				return interactionData;

			// Pickpocketing takes priority over Talk whenever it is allowed.
			if (pickpocketController.CanPickpocket())
			{
				interactionData.enabled = true;
				interactionData.value = "Pickpocket";
				interactionData.illegal = true;
				interactionData.onInteract += (_) => { pickpocketController.OpenPickpocket(); };
			}
			else
			{
				bool noTopics = false;
				// lastHasTopicsValue caches noTopics, on the same timing as the icon cache.
				if (lastHasTopicsTime + RPGBalance.Instance.lastHasDialogCheckTime + 0.050f > Time.unscaledTime)
				{
					noTopics = lastHasTopicsValue;
				}
				else
				{
					noTopics = (SpawnSettings?.disableGraphs ?? false) || !graphLazyRunner.DialogTopicOrGreetingExists(true);
					lastHasTopicsValue = noTopics;
					lastHasTopicsTime = Time.unscaledTime;
				}

				// Talk is still returned without topics, but disabled.
				interactionData.enabled = !noTopics;
				interactionData.value = "Talk";
				interactionData.onInteract += OnInteract;
			}

			return interactionData;
		}

		/// <summary>
		/// Scales the facing's X and Z by the cosine of verticalAimAngle and uses its sine for Y.
		/// Example: 30° gives y 0.5 and horizontal parts times 0.866. The result is unit length
		/// when forward is horizontal.
		/// </summary>
		public override Vector3 GetAimDirection()
		{
			float y = Mathf.Sin(Mathf.Deg2Rad * verticalAimAngle);
			float hyp = Mathf.Cos(Mathf.Deg2Rad * verticalAimAngle);
			return new Vector3(Transform.forward.x * hyp, y, Transform.forward.z * hyp);
		}

		/// <summary>
		/// The result is unit length only if xzDirection is unit length.
		/// </summary>
		public Vector3 GetAimDirection(Vector2 xzDirection)
		{
			float y = Mathf.Sin(Mathf.Deg2Rad * verticalAimAngle);
			float hyp = Mathf.Cos(Mathf.Deg2Rad * verticalAimAngle);
			return new Vector3(xzDirection.x * hyp, y, xzDirection.y * hyp);
		}

		/// <summary>
		/// Measures the pitch from eye height over the horizontal distance. Example: a target 10 m
		/// away and 10 m higher gives 45°.
		/// </summary>
		public void SetAimDirection(Vector3 targetPosition)
		{
			float hyp = Vector3.Distance(EyePosition,
				new Vector3(targetPosition.x, EyePosition.y, targetPosition.z));
			float oppo = targetPosition.y - EyePosition.y;
			verticalAimAngle = Mathf.Atan(oppo / hyp) * Mathf.Rad2Deg;
		}

		#endregion

		/// <summary>
		/// No stealth hit if there is no attacker, the NPC is attacking, or the context forbids it.
		/// An item's stealth chance is rolled against Random.value, and the hit then also requires
		/// that the NPC cannot see the attacker.
		/// </summary>
		public override bool IsStealthAttack(float damage, DamageContext context)
		{
			if (context.attacker == null || aiController.isAttacking || !context.allowStealthHit)
				return false;

			if (context.attackingItem != null)
			{
				var chance = context.attackingItem.GetStealthHitChance();
				if (UnityEngine.Random.value > chance)
				{
					return false;
				}
			}

			return !sensorsController.CanSeeCharacterExpensive(context.attacker, false, 0.2f);
		}

		/// <summary>
		/// Head look is turned off before the base death handling. The AI is destroyed, the ragdoll
		/// takes over, and DestroyOnDeath removes the object later.
		/// </summary>
		public override void OnDeath(DamageContext context)
		{
			DisableHeadLookat();
			base.OnDeath(context);

			if (aiController != null)
				aiController.Destroy();

			avatar.EnableRagdoll();

			StartCoroutine(DestroyOnDeath());
		}

		/// <summary>
		/// Walk, run and sprint each set both flags, so only one mode is ever active.
		/// </summary>
		public void StartWalk()
		{
			IsRunning = false;
			IsSprinting = false;
		}

		public void StartRun()
		{
			IsSprinting = false;
			IsRunning = true;
		}

		public void StartSprint()
		{
			IsSprinting = true;
			IsRunning = false;
		}

		private IEnumerator DestroyOnDeath()
		{
			// The body container is created only after this delay, unless disableDeadBodyContainer
			// is set, and the GameObject is destroyed in either case.
			yield return new WaitForSeconds(DeathWaitTime.RunStack(2f));

			if (!disableDeadBodyContainer)
				DeadBodyContainer.CreateDeadBody(this);
			Destroy(gameObject);
		}

		/// <summary>
		/// The current AI target may always be damaged. Otherwise the relationship must be -3 or
		/// lower, so -4 allows damage and -2 does not.
		/// </summary>
		public override bool AllowedToDamage(CharacterBase victim)
		{
			if (victim == null)
				return false;

			if (aiController.Targetter.CurrentTarget == victim)
				return true;

			return Relationships.CalculateRelationship(victim) <= -3;
		}

		public override void Stun(Vector3 position, DamageContext context, float stunTime)
		{
			base.Stun(position, context, stunTime);
			DisableHeadLookat();
		}

		/// <summary>
		/// Listeners are notified even when the value does not change.
		/// </summary>
		public void SetCowerState(bool isCowering)
		{
			this.isCowering = isCowering;
			OnCowerStateChange?.Invoke(this.isCowering);
		}

		/// <summary>
		/// Last position where the navigator was grounded. Update teleports back just above it.
		/// </summary>
		private Vector3 lastSurfacePoint;

		/// <summary>
		/// Runs from both CreateState and LoadState. Entries without a StatusEffect are skipped.
		/// </summary>
		private void InitializePrebuiltStatusEffects()
		{
			foreach (var effect in characterData.statusEffects.Get())
			{
				if (effect.StatusEffect == null)
					continue;

				ApplyEffect(effect, this, StatusEffectVisibility.ShowEverywhere, false);
			}
		}

		#region Static

		/// <summary>
		/// When a parent is given, the character is placed at the parent's origin and position is
		/// ignored. The prefab comes from the race before any forceRace override, while the
		/// navigator, skin, animator and form read the race after it.
		/// </summary>
		public static NonPlayerCharacter SpawnCharacter(
			Vector3 position,
			CharacterData characterData,
			CharacterInstanceData instanceData,
			Transform parent = null,
			SpawnCharacterSettings settings = null)
		{
			//Instantiate prefab
			GameObject instance = Instantiate(characterData.Race.characterPrefab.Get());
			instance.name = characterData.CharName;

			//set layer
			instance.layer = GarratoGame.npcLayer;

			//Set position
			if (parent != null)
			{
				instance.transform.parent = parent;
				instance.transform.localPosition = Vector3.zero;
			}
			else
			{
				instance.transform.position = position;
			}

			//Get Character script
			NonPlayerCharacter character = instance.GetComponent<NonPlayerCharacter>();

			//Set Character Data
			character.characterData = characterData;
			// Null instance data is replaced with an empty instance.
			character.characterInstanceData = instanceData ?? new CharacterInstanceData();

			// An element reactor is added only if the prefab lacks one.
			var reactor = instance.GetComponent<ChemistryEngine.CharacterElementReactor>();
			if (reactor == null)
				reactor = instance.AddComponent<ChemistryEngine.CharacterElementReactor>();
			reactor.character = character;

			//Add personal navigator
			if (settings?.forceRace != null)
				characterData.ForceOverrideRace(settings?.forceRace);

			if (characterData.Race.defaultNavigator.Get() != null)
			{
				character.personalNavigator = Object.Instantiate(characterData.Race.defaultNavigator.Get());
				character.personalNavigator.Init(character, instance);
			}

			//Setup Avatar
			var avatar = instance.GetComponentInChildren<Avatar.CharacterAvatar>();
			avatar.bodySkin = characterData.Race.bodySkin.Get();
			avatar.controller = characterData.Race.animator.Get();

			avatar.SetAvatarOwner(character);
			avatar.SetSkinnedMeshLayer(GarratoGame.npcLayer);
			avatar.SetForm(characterData.Race.avatarForm.Get());
			character.avatar = avatar;
			// SpawnSettings is assigned before Init, so Init and later state creation can read it.
			character.SpawnSettings = settings;
			character.Init();

			return character;
		}

		#endregion

		public void TriggerAIData(string id, object data)
		{
			OnAIData?.Invoke(id, data);
		}

		public void TriggerDialogStart()
		{
			OnDialogStart?.Invoke(PlayerCharacter.instance);
		}

		/// <summary>
		/// success is ignored. The AI re-evaluates its target once dialog ends.
		/// </summary>
		public void TriggerDialogComplete(bool success)
		{
			OnDialogEnd?.Invoke(PlayerCharacter.instance);
			var ai = aiController;
			if (ai != null)
				ai.Targetter.RecalculateTarget();
		}

		#region IQuicklootable

		/// <summary>
		/// Caches used by the interaction queries to limit graph evaluation.
		/// </summary>
		private float lastHasIconsTime = 0;
		private List<Sprite> lastIconsValue;
		private float lastHasTopicsTime = 0;
		private bool lastHasTopicsValue = false;

		/// <summary>
		/// Quick loot is pickpocketing, so it is always flagged illegal and routed to
		/// pickpocketController.
		/// </summary>
		bool IQuickLootable.QuickLootEnabled => pickpocketController.CanPickpocket();
		bool IQuickLootable.QuickLootIlligal => true;
		string IQuickLootable.QuickLootInteractionText => "Take Selected Item";
		bool IQuickLootable.QuickLootPrimary => true;

		Inventory IQuickLootable.QuickLootInventory => Inventory;

		Action<ItemStack> IQuickLootable.OnItemSelectAction => pickpocketController.OnQuicklootPickpocket;

		Func<ItemStack, bool> IQuickLootable.HideQuickLootItem => pickpocketController.HidePickpocketItem;

		#endregion

		public Action<bool> OnCowerStateChange;
	}
	
	/// <summary>
	/// Owner lists by faction and by character record, used to decide ownership and whether taking
	/// something is illegal.
	/// </summary>
	[Serializable]
	public class OwnedObject
	{
		public List<Faction> factionOwners = new List<Faction>();

		[RecordReferenceInfo(typeof(CharacterRecord))]
		public List<RecordReference> characterOwners = new List<RecordReference>();

		/// <summary>
		/// Finds the lowest relationship between any of the interactor's factions and any owner
		/// faction, and treats a value below 2 as enemy. Example: values 5 and 1 give true.
		/// Character owners are ignored, and no defined relationship gives false.
		/// </summary>
		public bool IsOwnedByEnemy(CharacterBase interactor)
		{
			float? bestRelationship = null;
			if (interactor.Relationships.Factions != null && factionOwners != null)
			{
				foreach (var faction in interactor.Relationships.Factions)
				{
					foreach (var factionOwner in factionOwners)
					{
						float? relationship = faction.GetRelationship(factionOwner);
						if (relationship != null)
						{
							if (bestRelationship != null)
							{
								if (relationship < bestRelationship)
								{
									bestRelationship = relationship;
								}
							}
							else
								bestRelationship = relationship;
						}
					}
				}
			}

			if (bestRelationship != null && bestRelationship < 2f)
				return true;

			return false;
		}

		/// <summary>
		/// Returns the first character owner's spawned character, or null if there are no owners or
		/// it is not spawned.
		/// </summary>
		public CharacterBase GetSingleOwner()
		{
			if (characterOwners.Count > 0)
				return characterOwners[0].GetRecord<CharacterRecord>()?.SpawnedCharacter;
			else
				return null;
		}

		/// <summary>
		/// Legal when there are no owners, when the character belongs to an owning faction with
		/// bounty enabled, or when the character is a listed owner. A null factionOwners returns
		/// false before character owners are checked.
		/// </summary>
		public bool IsIlligal(CharacterBase character)
		{
			if (factionOwners == null)
				return false;

			if (factionOwners.Count == 0 && characterOwners.Count == 0)
				return false;

			foreach (var faction in factionOwners)
			{
				if (character.Relationships.Factions.Contains(faction) && faction.enableBounty)
					return false;
			}

			foreach (var characterOwner in characterOwners)
			{
				if (characterOwner.RecordID.Equals(character.Record.id))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Faction membership counts whether or not the faction has bounty enabled.
		/// </summary>
		public bool IsOwnedBy(CharacterBase character)
		{
			if (factionOwners != null)
			{
				foreach (var faction in factionOwners)
				{
					if (character.Relationships.Factions.Contains(faction))
					{
						return true;
					}
				}
			}
			if (characterOwners != null)
			{
				foreach (var characterOwner in characterOwners)
				{
					if (characterOwner.RecordID.Equals(character.Record.id))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Applies owners to another owned object
		/// </summary>
		public void ApplyOwnersTo(OwnedObject ownedObject)
		{
			// Appends to the existing owners without removing duplicates.
			if (ownedObject == null)
				return;

			ownedObject.factionOwners.AddRange(factionOwners);
			ownedObject.characterOwners.AddRange(characterOwners);
		}

		/// <summary>
		/// Applies owners to a GameObject
		/// </summary>
		public static void ApplyOwnersTo(OwnedObject from, GameObject to)
		{
			if (to == null || from == null)
				return;

			// Every IOwnable on the object or its active children receives the owners.
			var ownables = to.GetComponentsInChildren<IOwnable>();
			foreach (var ownable in ownables)
			{
				from.ApplyOwnersTo(ownable.OwnedObject);
			}
		}

		/// <summary>
		/// Adds the owner's record reference on each call, so repeated calls add duplicates.
		/// </summary>
		public static void ApplyOwnerTo(CharacterBase owner, GameObject to)
		{
			if (to == null || owner == null)
				return;

			var ownables = to.GetComponentsInChildren<IOwnable>();
			foreach (var ownable in ownables)
			{
				ownable.OwnedObject.characterOwners.Add(owner.Record.GetReference());
			}
		}

		[Serializable]
		public class ObjectOwnerState
		{
			public List<Faction> factionOwners;
			public List<RecordReference> characterOwners;
		}

		/// <summary>
		/// The state holds the same list instances, so later edits to this object show up in it.
		/// </summary>
		public ObjectOwnerState SaveState()
		{
			return new ObjectOwnerState()
			{
				factionOwners = factionOwners,
				characterOwners = characterOwners,
			};
		}

		/// <summary>
		/// A null list in the save keeps the current list.
		/// </summary>
		public void LoadState(ObjectOwnerState saveData)
		{
			if (saveData == null)
				return;

			if (saveData.factionOwners != null)
				factionOwners = saveData.factionOwners;
			if (saveData.characterOwners != null)
				characterOwners = saveData.characterOwners;
		}
	}
}
