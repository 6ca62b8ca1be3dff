/*
 * Runs the player-controlled character on top of the shared character base. It adds camera-aware
 * eye, shot and aim geometry, plus ten movement controllers in first- and third-person pairs, and
 * player-only features: cheats, resting, waiting, fast travel, dropping items and interaction.
 * Init clones every controller and starts a line-of-sight poll. UpdateWhichController then picks
 * the active controller from the climbing, swimming, overriding and flying states and the camera
 * mode, and Update and FixedUpdate forward to it. SaveState and LoadState carry dialog state and
 * seen tutorials through PlayerState. The poll raises detect start and stop events when the set of
 * NPCs that can see the player changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garrato;
using Garrato.AI;
using Garrato.Animation;
using Garrato.Avatar;
using Garrato.Dialog;
using Garrato.Item;
using Garrato.RecordSystem;
using Garrato.UI;
using Garrato.Utilities;
using Garrato.Utility;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;

namespace Garrato
{
	[SelectionBase]
	[ScanClassForReload]
	public class PlayerCharacter : CharacterBase
	{
		/// <summary>
		/// Static handle read by instanceRecord and OpenDuelInventory.
		/// </summary>
		[ClearOnReload]
		public static PlayerCharacter instance;

		public static bool debugFillStats = false;

		/// <summary>
		/// Written into PlayerState by SaveState. LoadState restores it and falls back to an empty
		/// list when the saved value is null.
		/// </summary>
		[NonSerialized]
		public List<string> seenTutorials = new List<string>();

		/// <summary>
		/// NPCs that could see the player at the last line-of-sight poll. Each poll replaces the
		/// whole list, and comparing against it is what decides whether a start or stop event
		/// fires.
		/// </summary>
		[NonSerialized]
		public List<CharacterBase> characters_los = new List<CharacterBase>();

		/// <summary>
		/// Recreated in CreateState, replaced by the saved instance in LoadState and handed to
		/// PlayerState in SaveState.
		/// </summary>
		private EnteredDialogState enteredDialogState = new EnteredDialogState();

		[SerializeField]
		private float dropItemDistance = 2f;

		[SerializeField]
		public RuntimeAnimatorController firstPersonController;

		[Header("Avatar Masks")]
		[SerializeField]
		private AvatarSlotMask firstPersonAvatarMask;

		[SerializeField]
		private AvatarSlotMask thirdPersonAvatarMask;

		[Header("Avatar Forms")]
		[SerializeField]
		private CharacterAvatarForm firstPersonAvatarForm;

		/// <summary>
		/// One form of this pair is applied by OnEnableCamera, depending on the camera mode.
		/// </summary>
		[SerializeField]
		private CharacterAvatarForm thirdPersonAvatarForm;

		[Header("Dodging")]
		[SerializeField]
		public DodgeAction dodgeAction;

		[Header("Attack Pause")]
		[SerializeField]
		private float damagePauseLength = 0.1f;

		[SerializeField]
		private float damagePauseTime = 0.1f;

		[Header("Controllers")]
		[SerializeField]
		private PlayerController walkControllerFP;

		[SerializeField]
		private PlayerController walkControllerTP;

		[SerializeField]
		private PlayerController swimControllerFP;

		[SerializeField]
		private PlayerController swimControllerTP;

		[SerializeField]
		private PlayerController overridingControllerFP;

		[SerializeField]
		private PlayerController overridingControllerTP;

		[SerializeField]
		private PlayerController flyingControllerFP;

		[SerializeField]
		private PlayerController flyingControllerTP;

		[SerializeField]
		private PlayerController ladderControllerFP;

		[SerializeField]
		private PlayerController ladderControllerTP;

		[SerializeField]
		private AnimationClipSelection deathAnimation;

		[SerializeField]
		private Navigator navigatorAsset;

		[SerializeField]
		private PlayerLookat playerLookat;

		[Header("Resting")]
		[SerializeField]
		private float restDialogDelay = 2f;

		[SerializeField]
		private float waitFadeDelay = 1f;

		[SerializeField]
		private float waitFadeSpeed = 3f;

		[SerializeField]
		private float waitDelay = 1f;

		[SerializeField]
		public float doubleClickSpeed = 0.5f;

		[NonSerialized]
		public bool isFlying;

		[Header("Other")]
		[SerializeField]
		private float swimmingSlopeLimit = 75f;

		[NonSerialized]
		public Vector3 lastCameraDirection;

		[NonSerialized]
		public Vector3 lastCharacterDirection;

		/// <summary>
		/// Raised by the line-of-sight poll when an NPC newly sees the player. OnNPCDetectStop is
		/// raised when an NPC that saw the player at the last poll no longer does.
		/// </summary>
		public Action<CharacterBase> OnNPCDetectStart;

		public Action<CharacterBase> OnNPCDetectStop;

		/// <summary>
		/// Seconds between line-of-sight polls.
		/// </summary>
		private const float updateLOSCharactersDelay = 1f;

		/// <summary>
		/// Handle kept so Revive can stop a running poll before starting a new one, leaving only
		/// one poll alive.
		/// </summary>
		private Coroutine npcLineOfSightRoutine;

		/// <summary>
		/// Guards the enable and disable paths so the ×50 and ÷50 speed changes always come in
		/// pairs.
		/// </summary>
		private bool cheatMode;

		/// <summary>
		/// Slope limit in effect before swimming began, restored by OnEndSwimming.
		/// </summary>
		private float previousSlopeLimit;

		/// <summary>
		/// Raised by TriggerQuickslotSelect with the chosen slot index.
		/// </summary>
		public Action<int> OnQuickSlotSelect;

		public Action<BaseItem, int, Container> OnStealFromContainer;

		/// <summary>
		/// In the editor this always reads the record through the game's record reference, even
		/// when a live instance exists. In builds it uses the live instance's record and falls back
		/// only when instance is null.
		/// </summary>
		public static PlayerRecord instanceRecord
		{
			get
			{
				if (Application.isEditor)
				{
					return GarratoGame.instance.playerRecordReference.GetRecord() as PlayerRecord;
				}
				if (instance == null)
				{
					return GarratoGame.instance.playerRecordReference.GetRecord() as PlayerRecord;
				}
				return instance.Record as PlayerRecord;
			}
		}

		/// <summary>
		/// Changed only through SwitchControllers, which runs the switch-off and switch-on hooks.
		/// </summary>
		public PlayerController currentController { get; private set; }

		public PlayerCharacterInput inputManager { get; private set; }

		public PlayerCameraController cameraController { get; private set; }

		public bool hasTriedMoving { get; set; }

		public EnteredDialogState EnteredDialogState => enteredDialogState;

		public PlayerLookat PlayerLookat => playerLookat;

		/// <summary>
		/// Delegates to the active controller, so it is valid only after Init has selected one.
		/// </summary>
		public override bool IsMoving => currentController.IsMoving;

		/// <summary>
		/// Sprinting also needs stamina strictly above zero, so at exactly 0 stamina the player
		/// cannot sprint even if the base allows it.
		/// </summary>
		public override bool IsSprintingAndAllowedTo => base.IsSprintingAndAllowedTo && Stats.stamina.Value > 0f;

		public GameGUIManager GameUI => GarratoGame.instance.gameUI;

		/// <summary>
		/// In first person the eye is the first-person camera itself. In third person the base
		/// class's eye position is used instead.
		/// </summary>
		public override Vector3 EyePosition
		{
			get
			{
				if (cameraController.firstPerson)
				{
					return cameraController.FirstPersonCamera.transform.position;
				}
				return base.EyePosition;
			}
		}

		public override Vector3 EyeDirection
		{
			get
			{
				if (cameraController.firstPerson)
				{
					return cameraController.FirstPersonCamera.transform.forward;
				}
				return base.EyeDirection;
			}
		}

		/// <summary>
		/// Unlike EyePosition, third person reports the third-person camera here, not the base
		/// value.
		/// </summary>
		public override Vector3 CameraPosition
		{
			get
			{
				if (cameraController.firstPerson)
				{
					return cameraController.FirstPersonCamera.transform.position;
				}
				return cameraController.ThirdPersonCamera.transform.position;
			}
		}

		public override Vector3 CameraDirection
		{
			get
			{
				if (cameraController.firstPerson)
				{
					return cameraController.FirstPersonCamera.transform.forward;
				}
				return cameraController.ThirdPersonCamera.transform.forward;
			}
		}

		/// <summary>
		/// Started by StartResting, so the rest panel opens restDialogDelay seconds after resting
		/// begins.
		/// </summary>
		private IEnumerator StartRestingDelay()
		{
			yield return new WaitForSeconds(restDialogDelay);
			GarratoGame.instance.gameUI.restPanel.OpenLayer();
		}

		/// <summary>
		/// Runs after Wait has started fading to black. Dividing by 24 and then by 60 turns minutes
		/// into days, so the time value counts days: 90 minutes adds 90/1440 = 0.0625.
		/// </summary>
		private IEnumerator WaitRoutine(int minutes)
		{
			yield return new WaitForSeconds(waitFadeDelay);
			float time = TimeManager.Instance.GetTime() + (float)minutes / 24f / 60f;
			TimeManager.Instance.SetTime(time);
			yield return new WaitForSeconds(waitDelay);
			// The fade back in lasts waitFadeDelay seconds.
			GarratoGame.instance.DisableLoadScreen(false);
			GarratoGame.instance.gameUI.FadeOutFromBlack(waitFadeDelay);
		}

		public override void Start()
		{
			base.Start();
		}

		/// <summary>
		/// Null-checked because physics steps can run before a controller has been chosen.
		/// </summary>
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (currentController != null)
			{
				currentController.FixedUpdate();
			}
		}

		public override void Update()
		{
			base.Update();
			// The active controller ticks before the quick-slot controller on each frame.
			currentController.Update();
			QuickSlotController.Update();
		}

		/// <summary>
		/// In cinematic mode the base position is used. First person shoots from the eye. In third
		/// person the shot starts on the camera's forward line at the same distance the hand is
		/// from the camera, so a hand 3 units from the camera gives a point 3 units along the
		/// camera's forward.
		/// </summary>
		public override Vector3 GetShootPosition(bool leftHand)
		{
			if (Utilities.Cinematics.IsCinematicMode)
			{
				return base.GetShootPosition(leftHand);
			}
			if (cameraController.firstPerson)
			{
				return EyePosition;
			}
			Vector3 position = ((!leftHand) ? GetRightHand().position : GetLeftHand().position);
			float handDistance = Vector3.Distance(CameraManager.CurrentCamera.transform.position, position);
			position = CameraManager.CurrentCamera.transform.position + handDistance * CameraManager.CurrentCamera.transform.forward;
			return position;
		}

		/// <summary>
		/// First person never strafes. Third person defers to the base rule.
		/// </summary>
		public override bool CanStrafe()
		{
			if (cameraController.firstPerson)
			{
				return false;
			}
			return base.CanStrafe();
		}

		public override string GetAnalyticsName()
		{
			return "Player";
		}

		/// <summary>
		/// Gizmos are drawn only in third person.
		/// </summary>
		public override void DrawRuntimeGizmos()
		{
			if (!cameraController.firstPerson)
			{
				base.DrawRuntimeGizmos();
			}
		}

		/// <summary>
		/// A new stun is ignored while one is already active, so the camera shakes once per stun.
		/// </summary>
		public override void Stun(Vector3 position, DamageContext context, float stunTime)
		{
			if (!IsStunned)
			{
				base.Stun(position, context, stunTime);
				cameraController.StunShake();
			}
		}

		/// <summary>
		/// The shake happens only if the player is still alive after the base has applied the
		/// damage.
		/// </summary>
		public override void TriggerLimitedEffectDamage(float damage)
		{
			base.TriggerLimitedEffectDamage(damage);
			if (!Dead)
			{
				cameraController.DamageShake(damage);
			}
		}

		/// <summary>
		/// Any hit with a known attacker moves the enemy health bar focus to that attacker, unless
		/// the player died from it.
		/// </summary>
		public override void OnDamage(float damage, DamageContext context)
		{
			base.OnDamage(damage, context);
			if (!Dead && context.attacker != null)
			{
				SetFocusedTarget(context.attacker);
			}
		}

		/// <summary>
		/// Effect-form damage gets no shake on this path.
		/// </summary>
		public override void OnDamagePoint(float damage, Vector3 position, DamageContext context)
		{
			base.OnDamagePoint(damage, position, context);
			if (!Dead && context.damageForm != DamageForm.effect)
			{
				cameraController.DamageShake(damage);
			}
		}

		/// <summary>
		/// The camera is forced to third person before the base death handling runs. The death
		/// animation then holds its final pose because stopOnFinish is false.
		/// </summary>
		public override void OnDeath(DamageContext context)
		{
			cameraController.EnableCamera(toFirstPerson: false);
			base.OnDeath(context);
			GameUI.deathLayer.OpenLayer();
			avatar.characterAnimator.PlayOverridingAnimation(deathAnimation, 0.1f, stopOnFinish: false, null, null);
		}

		/// <summary>
		/// Only physical melee hits cause the hit pause. The coroutine restores the old scale only
		/// if the scale still equals damagePauseTime, so a scale change made during the pause by
		/// something else is left alone. On restore, fixedDeltaTime is set to oldTime times the
		/// master fixed step.
		/// </summary>
		public override void OnAttack(IDamagable victim, DamageContext context)
		{
			SetFocusedTarget(victim);
			if (context.damageForm == DamageForm.physical && !context.isProjectile && damagePauseTime != 1f)
			{
				float oldTime = Time.timeScale;
				Time.timeScale = damagePauseTime;
				CoroutineManager.RunDelayingCoroutine(damagePauseLength, delegate
				{
					if (Time.timeScale == damagePauseTime)
					{
						Time.timeScale = oldTime;
						Time.fixedDeltaTime = oldTime * GarratoMaster.fixedDeltaTime;
					}
				});
			}
		}

		/// <summary>
		/// Full-pivot controllers aim along the body. Otherwise the aim takes pitch and roll from
		/// the camera and yaw from the body, so a camera pitched 30° down aims 30° down in whatever
		/// direction the body faces.
		/// </summary>
		public override Vector3 GetAimDirection()
		{
			if (currentController.fullPivotMode)
			{
				return base.transform.forward;
			}
			Vector3 cameraAngles = cameraController.currentCamera.transform.rotation.eulerAngles;
			Vector3 bodyAngles = base.transform.rotation.eulerAngles;
			Quaternion aimRotation = Quaternion.Euler(cameraAngles.x, bodyAngles.y, cameraAngles.z);
			return aimRotation * Vector3.forward;
		}

		/// <summary>
		/// Button 0 maps to primary and 1 to secondary, and other buttons are ignored. Swimming,
		/// overriding or having no hand handler suppresses the input entirely.
		/// </summary>
		public void OnControllerMouseDown(int mouse)
		{
			if (!IsSwimming && !IsOverriding && CurrentHandStateHandler != null)
			{
				if (mouse == 0)
				{
					CurrentHandStateHandler.PrimaryDown();
				}
				else if (mouse == 1)
				{
					CurrentHandStateHandler.OnSecondaryDown();
				}
			}
		}

		/// <summary>
		/// Mirrors OnControllerMouseDown for button release, with the same swimming and overriding
		/// gates.
		/// </summary>
		public void OnControllerMouseUp(int mouse)
		{
			if (!IsSwimming && !IsOverriding && CurrentHandStateHandler != null)
			{
				if (mouse == 0)
				{
					CurrentHandStateHandler.PrimaryUp();
				}
				else if (mouse == 1)
				{
					CurrentHandStateHandler.OnSecondaryUp();
				}
			}
		}

		public void ToggleCheatMode()
		{
			if (cheatMode)
			{
				DisableCheatMode();
			}
			else
			{
				EnableCheatMode();
			}
		}

		/// <summary>
		/// Without the cheatMode guard, a second enable would compound the boost to ×2500. The
		/// controller is reselected after isFlying is set so that flying takes effect at once.
		/// </summary>
		public void EnableCheatMode()
		{
			if (!cheatMode)
			{
				Stats.speedBoost *= 50f;
				GodMode = true;
				isFlying = true;
				UpdateWhichController();
				cheatMode = true;
				Debug.Log("Enabling Cheat Mode");
			}
		}

		/// <summary>
		/// Divides the boost by the same factor used by EnableCheatMode. Other changes to
		/// speedBoost made in between therefore survive the round trip.
		/// </summary>
		public void DisableCheatMode()
		{
			if (cheatMode)
			{
				Stats.speedBoost /= 50f;
				GodMode = false;
				isFlying = false;
				UpdateWhichController();
				cheatMode = false;
				Debug.Log("Disabling Cheat Mode");
			}
		}

		/// <summary>
		/// Order matters. Every serialized controller is replaced by a clone before Init is called
		/// on it, so per-player state never writes into the referenced originals. The avatar is set
		/// up next. EnableCamera must then leave a current controller, because the following lines
		/// use it without a null check.
		/// </summary>
		public override void Init()
		{
			base.Init();
			if (navigatorAsset != null)
			{
				personalNavigator = UnityEngine.Object.Instantiate(navigatorAsset);
				personalNavigator.Init(this, base.gameObject);
			}
			cameraController = GetComponent<PlayerCameraController>();
			inputManager = GetComponent<PlayerCharacterInput>();
			walkControllerFP = UnityEngine.Object.Instantiate(walkControllerFP);
			walkControllerTP = UnityEngine.Object.Instantiate(walkControllerTP);
			swimControllerFP = UnityEngine.Object.Instantiate(swimControllerFP);
			swimControllerTP = UnityEngine.Object.Instantiate(swimControllerTP);
			overridingControllerFP = UnityEngine.Object.Instantiate(overridingControllerFP);
			overridingControllerTP = UnityEngine.Object.Instantiate(overridingControllerTP);
			flyingControllerFP = UnityEngine.Object.Instantiate(flyingControllerFP);
			flyingControllerTP = UnityEngine.Object.Instantiate(flyingControllerTP);
			ladderControllerFP = UnityEngine.Object.Instantiate(ladderControllerFP);
			ladderControllerTP = UnityEngine.Object.Instantiate(ladderControllerTP);
			walkControllerFP.Init(this, firstPerson: true);
			walkControllerTP.Init(this, firstPerson: false);
			swimControllerFP.Init(this, firstPerson: true);
			swimControllerTP.Init(this, firstPerson: false);
			overridingControllerFP.Init(this, firstPerson: true);
			overridingControllerTP.Init(this, firstPerson: false);
			flyingControllerFP.Init(this, firstPerson: true);
			flyingControllerTP.Init(this, firstPerson: false);
			ladderControllerFP.Init(this, firstPerson: true);
			ladderControllerTP.Init(this, firstPerson: false);
			avatar.bodySkin = characterData.Race.bodySkin.Get();
			avatar.SetAvatarOwner(this);
			avatar.Initiate();
			cameraController.EnableCamera(cameraController.firstPerson, force: true);
			currentController.loadMode = true;
			currentController.OnSwitch();
			// Both subscriptions here are made once per Init.
			GarratoSettings.AddToSettingsChange(OnSettingsChange);
			// Detection polling starts in Init, stops once Dead is true and is started again by
			// Revive.
			npcLineOfSightRoutine = StartCoroutine(UpdateNPCLineOfSight());
			EnemyTracker.OnBattleModeChange += TriggerBattleAngryFace;
		}

		/// <summary>
		/// New-game setup. The creation data applies items, attributes, race skill modifiers and
		/// faction relationships, and then the inventory is auto-equipped and quick-slotted. With
		/// no creation data, only those last two steps and the shared setup run.
		/// </summary>
		public override void CreateState()
		{
			base.CreateState();
			if (GarratoGame.ControlPositionEnabled())
			{
				isFlying = true;
				UpdateWhichController();
			}
			enteredDialogState = new EnteredDialogState();
			GarratoGame.instance.PlayerLoad(this);
			PlayerCreationSelection creationData = ((PlayerRecord)Record).CreationData;
			if (creationData != null)
			{
				Inventory.AddItems(creationData.items, tracked: true, mute: true);
				Stats.attributes = creationData.creationState.attributes;
				RacePreset.StatModifier[] skillModifiers = creationData.creationState.race.skillModifiers;
				foreach (RacePreset.StatModifier statModifier in skillModifiers)
				{
					// Race modifiers are added to the base values on top of whatever the stats
					// already hold.
					Stats.skills.GetStat(statModifier.stat).BaseValue += statModifier.modifier;
				}
				foreach (Faction notJoinedFaction in creationData.notJoinedFactions)
				{
					// Factions not joined get their relationship first, then joined factions get
					// theirs, so a faction listed in both ends with both amounts added.
					notJoinedFaction.AddRelationship(Record, RPGBalance.Instance.creationNotJoinFactionRelationship, mute: true);
				}
				foreach (Faction joinedFaction in creationData.joinedFactions)
				{
					joinedFaction.AddRelationship(Record, RPGBalance.Instance.creationJoinFactionRelationship, mute: true);
				}
			}
			AutoEquipInventory();
			AutoQuickslot();
		}

		/// <summary>
		/// Fills up to ten quick slots with quick-usable items, leaving out melee and bow items.
		/// Items are sorted by stack count, largest first. LINQ ordering is stable, so ties keep
		/// inventory order. Slots are numbered 1 to 9 for the first nine items, and the tenth item
		/// goes to slot 0.
		/// </summary>
		public void AutoQuickslot()
		{
			List<ItemStack> list = new List<ItemStack>();
			foreach (ItemStack stack in Inventory.Stacks)
			{
				if (stack.Item is IQuickslotItem && (stack.Item as IQuickslotItem).EnableQuickUse(isPlayer: true) && !(stack.Item is MeleeItem) && !(stack.Item is BowItem))
				{
					list.Add(stack);
				}
			}
			list = list.OrderByDescending((ItemStack q) => q.Count).ToList();
			for (int j = 0; j < Math.Min(list.Count, 10); j++)
			{
				int index = ((j + 1 != 10) ? (j + 1) : 0);
				QuickSlotController.AddShortcut(index, new QuickSlot(list[j]));
			}
		}

		/// <summary>
		/// The state must be a PlayerState: the as-cast gives null for any other type, and the next
		/// line dereferences it.
		/// </summary>
		public override void LoadState(CharacterBaseState state, SaveReason reason)
		{
			base.LoadState(state, reason);
			PlayerState playerState = state as PlayerState;
			enteredDialogState = playerState.enteredDialogState;
			seenTutorials = ((playerState.seenTutorials != null) ? playerState.seenTutorials : new List<string>());
			GarratoGame.instance.PlayerLoad(this);
		}

		/// <summary>
		/// Routes through the overload so the player fields are written before the base fills in
		/// the rest.
		/// </summary>
		public override CharacterBaseState SaveState(SaveReason saveReason)
		{
			PlayerState playerState = new PlayerState();
			return SaveState(playerState, saveReason);
		}

		/// <summary>
		/// The direct cast throws if the state is not a PlayerState. seenTutorials is stored by
		/// reference, so the saved state and this character share one list.
		/// </summary>
		public override CharacterBaseState SaveState(CharacterBaseState state, SaveReason saveReason)
		{
			PlayerState playerState = (PlayerState)state;
			playerState.enteredDialogState = enteredDialogState;
			playerState.seenTutorials = seenTutorials;
			return base.SaveState(state, saveReason);
		}

		/// <summary>
		/// Switching to the controller that is already active does nothing. Otherwise the old
		/// controller is switched off before the new one is switched on and its view reset.
		/// </summary>
		public void SwitchControllers(PlayerController controller)
		{
			if (!(currentController == controller))
			{
				if (currentController != null)
				{
					currentController.OnSwitchOff();
				}
				currentController = controller;
				currentController.OnSwitch();
				currentController.ResetView();
			}
		}

		/// <summary>
		/// Scene gravity passes through the stat modifier stack first and is then scaled by the
		/// active controller's multiplier.
		/// </summary>
		public override Vector3 GetGravity()
		{
			Vector3 original = Physics.gravity;
			return Stats.ModifyGravity.RunStack(original) * currentController.GetGravityMultiplier();
		}

		public override void EquipItem(ItemSlotType slot, EquipItem item, bool mute = false)
		{
			base.EquipItem(slot, item, mute);
		}

		public override void UnequipItem(EquipItem item, bool mute = false)
		{
			base.UnequipItem(item, mute);
		}

		/// <summary>
		/// Analytics get the amount before the base applies it.
		/// </summary>
		public override void AddMoney(int value)
		{
			AnalyticsUtil.SubmitGoldEconomyEvent(GameAnalyticsSDK.GAResourceFlowType.Source, value);
			base.AddMoney(value);
		}

		/// <summary>
		/// The requested amount is reported, not the value the base returns.
		/// </summary>
		public override int RemoveMoney(int value)
		{
			AnalyticsUtil.SubmitGoldEconomyEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, value);
			return base.RemoveMoney(value);
		}

		/// <summary>
		/// The weapon is sheathed and the camera is locked in third person, with the previous
		/// first-person flag saved so StopResting can restore it. The rest panel opens later,
		/// through the delay coroutine.
		/// </summary>
		public override void StartResting()
		{
			if (CurrentItemHandStateHandler != null)
			{
				CurrentItemHandStateHandler.ForceSheath();
			}
			IsResting = true;
			cameraController.lockedInThirdPerson = true;
			cameraController.wasInFirstPerson = cameraController.firstPerson;
			cameraController.EnableCamera(toFirstPerson: false);
			StartCoroutine(StartRestingDelay());
			base.StartResting();
			avatar.characterAnimator.ForceUpdateValues();
		}

		/// <summary>
		/// IsOverriding is cleared before the base runs, and the controller is reselected
		/// afterwards so it matches the post-rest state.
		/// </summary>
		public override void StopResting()
		{
			GarratoGame.instance.gameUI.restPanel.CloseLayer();
			cameraController.lockedInThirdPerson = false;
			if (cameraController.wasInFirstPerson)
			{
				cameraController.EnableCamera(toFirstPerson: true);
			}
			IsOverriding = false;
			base.StopResting();
			UpdateWhichController();
		}

		/// <summary>
		/// The slope limit is saved before it is replaced, so OnEndSwimming can restore it.
		/// </summary>
		public override void OnStartSwimming()
		{
			base.OnStartSwimming();
			if (CurrentItemHandStateHandler != null)
			{
				CurrentItemHandStateHandler.ForceSheath();
			}
			previousSlopeLimit = Navigator.SlopeLimit;
			Navigator.SlopeLimit = swimmingSlopeLimit;
			UpdateWhichController();
		}

		public override void OnEndSwimming()
		{
			base.OnEndSwimming();
			Navigator.SlopeLimit = previousSlopeLimit;
			UpdateWhichController();
		}

		/// <summary>
		/// The base may refuse the climb, so the player reacts only when IsClimbing actually became
		/// true.
		/// </summary>
		public override void EnterClimbing(IClimbable climbable)
		{
			base.EnterClimbing(climbable);
			if (IsClimbing)
			{
				if (CurrentItemHandStateHandler != null)
				{
					CurrentItemHandStateHandler.ForceSheath();
				}
				UpdateWhichController();
			}
		}

		/// <summary>
		/// The controller is reselected only if the base actually ended the climb.
		/// </summary>
		public override void LeaveClimbing(IClimbable climbable, bool climbUp)
		{
			base.LeaveClimbing(climbable, climbUp);
			if (!IsClimbing)
			{
				UpdateWhichController();
			}
		}

		public void EnableInput()
		{
			currentController.EnableInput();
			inputManager.EnableInput();
		}

		public void DisableInput()
		{
			currentController.DisableInput();
			inputManager.DisableInput();
		}

		/// <summary>
		/// Priority order is climbing, swimming, overriding, flying, then walking, each paired with
		/// the camera mode. For example, climbing while cheat-flying in third person selects the
		/// third-person ladder controller.
		/// </summary>
		public void UpdateWhichController()
		{
			if (IsClimbing)
			{
				if (cameraController.firstPerson)
				{
					SwitchControllers(ladderControllerFP);
				}
				else
				{
					SwitchControllers(ladderControllerTP);
				}
			}
			else if (IsSwimming)
			{
				if (cameraController.firstPerson)
				{
					SwitchControllers(swimControllerFP);
				}
				else
				{
					SwitchControllers(swimControllerTP);
				}
			}
			else if (IsOverriding)
			{
				if (cameraController.firstPerson)
				{
					SwitchControllers(overridingControllerFP);
				}
				else
				{
					SwitchControllers(overridingControllerTP);
				}
			}
			else if (isFlying)
			{
				if (cameraController.firstPerson)
				{
					SwitchControllers(flyingControllerFP);
				}
				else
				{
					SwitchControllers(flyingControllerTP);
				}
			}
			else if (cameraController.firstPerson)
			{
				SwitchControllers(walkControllerFP);
			}
			else
			{
				SwitchControllers(walkControllerTP);
			}
		}

		/// <summary>
		/// The navigator is disabled after the overriding controller takes over.
		/// </summary>
		public override void EnableOverriding(IOverrider overrider)
		{
			base.EnableOverriding(overrider);
			UpdateWhichController();
			Navigator.Disable();
		}

		/// <summary>
		/// The navigator is re-enabled after the controller has been reselected.
		/// </summary>
		public override void DisableOverriding()
		{
			base.DisableOverriding();
			UpdateWhichController();
			Navigator.Enable();
		}

		private void TriggerBattleAngryFace(bool trigger)
		{
			if (trigger)
			{
				avatar.SetExpression(ExpressionAnimator.Expression.angry);
			}
			else
			{
				avatar.SetExpression(ExpressionAnimator.Expression.idle);
			}
		}

		/// <summary>
		/// The stolen check is made on each stack's item, and every item in a flagged stack is
		/// collected. Removal happens after the loop so the inventory is not changed while it is
		/// being enumerated. Returns true if anything was removed.
		/// </summary>
		public bool RemoveStolenGoods()
		{
			List<BaseItem> list = new List<BaseItem>();
			foreach (ItemStack stack in Inventory.Stacks)
			{
				if (!stack.Item.isStolen)
				{
					continue;
				}
				foreach (BaseItem stolenItem in stack.Items)
				{
					list.Add(stolenItem);
				}
			}
			foreach (BaseItem item in list)
			{
				Inventory.RemoveSpecificItem(item);
			}
			return list.Count > 0;
		}

		/// <summary>
		/// Time advances with distance: daysPerUnit × 1440 is half a minute per unit, so 1000 units
		/// adds about 0.347 days, roughly 500 minutes.
		/// </summary>
		public void FastTravel(Vector3 position, MapData map = null)
		{
			float distance = Vector3.Distance(Transform.position, position);
			float daysPerUnit = 0.0003472222f;
			float newTime = TimeManager.Instance.GetTime() + daysPerUnit * distance;
			TimeManager.Instance.SetTime(newTime);
			TeleportFar(position, map, reloadNPCs: false);
		}

		/// <summary>
		/// Uses the first location with a matching ID across all maps, in map order. Returns false
		/// when nothing matches.
		/// </summary>
		public bool FastTravel(string locationID)
		{
			foreach (MapData map in WorldManager.instance.worldData.maps)
			{
				foreach (Location location in map.locations)
				{
					if (!(location.locationID != locationID))
					{
						FastTravel(location.fastTravelPosition, map);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The fade to black starts at once, and WaitRoutine advances the clock after
		/// waitFadeDelay.
		/// </summary>
		public void Wait(int minutes)
		{
			GarratoGame.instance.gameUI.FadeInToBlack(waitFadeSpeed);
			StartCoroutine(WaitRoutine(minutes));
		}

		/// <summary>
		/// Quick-play mode skips every loading step. When the target map differs, the current map
		/// is switched and the actual move is run by the world streamer's callback. On the same map
		/// the load screen is shown, NPCs are optionally respawned, the player is moved, and the
		/// load screen is hidden at once when there is no streamer or UpdateStreamer returns false.
		/// </summary>
		public override void TeleportFar(Vector3 position, MapData map = null, bool reloadNPCs = false)
		{
			if (GarratoGame.QuickPlayModeEnabled())
			{
				base.TeleportFar(position, map);
				return;
			}
			if (map != WorldManager.instance.currentMap && map != null)
			{
				WorldManager.instance.currentMap = map;
				if (WorldStreamer.instance != null)
				{
					WorldStreamer.instance.OverrideUpdateStreamer(position, delegate
					{
						base.TeleportFar(position, map);
					});
				}
				return;
			}
			GarratoGame.instance.EnableLoadScreen();
			if (reloadNPCs)
			{
				foreach (CharacterBase character in WorldSingleton<CharacterManager>.Instance.GetCharacters())
				{
					NPCRecord npcRecord = (NPCRecord)character.Record;
					npcRecord.Despawn();
					npcRecord.Spawn(SaveReason.Loading);
				}
			}
			base.TeleportFar(position, map);
			if (WorldStreamer.instance == null || !WorldStreamer.instance.UpdateStreamer())
			{
				GarratoGame.instance.DisableLoadScreen();
			}
		}

		/// <summary>
		/// Rotation goes through the active controller rather than the transform.
		/// </summary>
		public override void SetRotation(Vector3 rotation)
		{
			currentController.SetRotation(Quaternion.Euler(rotation));
		}

		/// <summary>
		/// Nothing happens while the weapon is mid-sheath, mid-unsheath or aiming. Unsheathing is
		/// also blocked by controllers that disallow it, but sheathing is always allowed.
		/// </summary>
		public void SheathToggle()
		{
			if (!(CurrentItemHandStateHandler == null) && CurrentItemHandStateHandler.state != ItemHandStateHandler.State.IsSheathing && CurrentItemHandStateHandler.state != ItemHandStateHandler.State.IsUnsheathing && CurrentItemHandStateHandler.state != ItemHandStateHandler.State.Aiming)
			{
				if (CurrentItemHandStateHandler.state == ItemHandStateHandler.State.Sheathed)
				{
					if (!currentController.disallowUnsheathing)
					{
						CurrentItemHandStateHandler.UnSheath();
					}
				}
				else
				{
					CurrentItemHandStateHandler.Sheath();
				}
			}
		}

		/// <summary>
		/// Crouching is allowed only when the active controller permits it. Disabling goes straight
		/// to the base.
		/// </summary>
		public override void EnableCrouching()
		{
			if (currentController.enableCrouching)
			{
				base.EnableCrouching();
			}
		}

		public override void DisableCrouching()
		{
			base.DisableCrouching();
		}

		public override bool EnableJumpingAndFallingAnims()
		{
			return currentController.enablingJumpingAndFalling;
		}

		/// <summary>
		/// Footsteps stay silent until hasTriedMoving has been set.
		/// </summary>
		public override void PlayFootstep()
		{
			if (hasTriedMoving)
			{
				base.PlayFootstep();
			}
		}

		/// <summary>
		/// The left-hand inventory comes from the static instance, not from this object.
		/// </summary>
		public void OpenDuelInventory(Inventory inventory, string inventoryName, DuelInventoryUI.DuelInventoryUIActions actions = null, bool enableTakeAll = true)
		{
			GameUI.duelInventoryUI.Open(instance.Inventory, inventory, inventoryName, actions, enableTakeAll);
		}

		public void CloseDuelInventory()
		{
			GameUI.duelInventoryUI.CloseLayer();
		}

		public void OpenTrainMenu(CharacterBase trainer, List<StatType> stats, Action<bool> onComplete)
		{
			GameUI.trainPanel.Open(trainer, stats, onComplete);
		}

		public void OpenTradeInventory(Inventory inventory, Action<bool> onComplete)
		{
			GameUI.merchantInventoryPanel.Open(Inventory, inventory, onComplete);
		}

		public void OpenDialogInstances(IDialogOwner dialogOwner, List<DialogFlowGraph> dialogInstances, Action<bool> onFinish = null)
		{
			GameUI.dialogPanel.Open(dialogOwner, dialogInstances, delegate(bool success)
			{
				onFinish?.Invoke(success);
			});
		}

		/// <summary>
		/// Items that disallow removal are ignored silently. Otherwise the player is asked for a
		/// count, starting from the full stack size, and the drop plus onComplete run only from
		/// that callback.
		/// </summary>
		public void DropItem(BaseItem item, Action onComplete = null, bool removeFromInventory = true)
		{
			if (item.AllowRemoval())
			{
				int count = Inventory.GetStack(item).Count;
				InventoryUI.TryAskTransferCount(count, delegate(int finalCount)
				{
					DropItemInternal(item, finalCount, removeFromInventory);
					onComplete?.Invoke();
				});
			}
		}

		/// <summary>
		/// Layer mask 1 hits only Unity's Default layer. With dropItemDistance 2, a wall 2.5 ahead
		/// places the item at the wall. If nothing is hit within 3, the item goes 2 units along the
		/// camera's forward.
		/// </summary>
		private void DropItemInternal(BaseItem item, int count, bool removeFromInventory)
		{
			RaycastHit hitInfo;
			int layerMask = 1;
			if (removeFromInventory)
			{
				Inventory.RemoveItem(item, count);
			}
			ItemPickup itemPickup = BaseItem.SpawnPickupItem(item, null, enablePhysics: true, null, null);
			itemPickup.count = count;
			if (Physics.Raycast(cameraController.currentCamera.transform.position, cameraController.currentCamera.transform.forward, out hitInfo, dropItemDistance * 1.5f, layerMask))
			{
				itemPickup.transform.position = hitInfo.point;
			}
			else
			{
				itemPickup.transform.position = cameraController.currentCamera.transform.position + dropItemDistance * cameraController.currentCamera.transform.forward;
			}
			WorldManager.instance.currentMap.MoveGameObjectToCell(itemPickup.gameObject);
		}

		/// <summary>
		/// Uses the object's primary interaction.
		/// </summary>
		public bool InteractWith(IInteractable obj)
		{
			return InteractWith(obj, false);
		}

		/// <summary>
		/// Returns false while loading or while time is stopped, or when the chosen interaction is
		/// disabled. The action comes from whatever playerLookat currently reports.
		/// </summary>
		public bool InteractWith(IInteractable obj, bool alt)
		{
			if (GarratoGame.instance.IsLoadingOrTimeStopped)
			{
				return false;
			}
			playerLookat.GetCurrentLookatInteractData(out var _, out var primaryInteractData, out var altInteractData);
			InteractionData interactionData = (alt ? altInteractData : primaryInteractData);
			if (!interactionData.enabled)
			{
				return false;
			}
			interactionData.onInteract?.Invoke(this);
			return true;
		}

		/// <summary>
		/// Self, null and targets without health-bar data never take the focus.
		/// </summary>
		private void SetFocusedTarget(IDamagable target)
		{
			if ((target as CharacterBase) != this && target != null && target.GetHealthbarData() != null)
			{
				GameUI.hudLayer.enemyHealthbarUI.SetFocusedTarget(target);
			}
		}

		/// <summary>
		/// Clears the focus only when the enemy that stopped being aware is the one currently
		/// shown.
		/// </summary>
		private void OnEnemyStopAware(CharacterBase enemy)
		{
			if (GameUI.hudLayer.enemyHealthbarUI.TargetDamagable == enemy)
			{
				GameUI.hudLayer.enemyHealthbarUI.DisableFocusedTarget();
			}
		}

		/// <summary>
		/// For example, if NPC A was in the list and only NPC B can see the player now, B raises a
		/// start event, A raises a stop event, and the list becomes just B. NPCs that vanished from
		/// the character manager raise no stop event. The loop exits when Dead is true.
		/// </summary>
		private IEnumerator UpdateNPCLineOfSight()
		{
			while (!Dead)
			{
				List<CharacterBase> list = new List<CharacterBase>();
				foreach (CharacterBase character in WorldSingleton<CharacterManager>.Instance.GetCharacters())
				{
					NonPlayerCharacter nonPlayerCharacter = character as NonPlayerCharacter;
					if (!(nonPlayerCharacter == null))
					{
						if (nonPlayerCharacter.sensorsController.CanSeeCharacterExpensive(this))
						{
							list.Add(nonPlayerCharacter);
							if (!characters_los.Contains(nonPlayerCharacter))
							{
								OnNPCDetectStart?.Invoke(nonPlayerCharacter);
							}
						}
						else if (characters_los.Contains(nonPlayerCharacter))
						{
							OnNPCDetectStop?.Invoke(nonPlayerCharacter);
						}
					}
				}
				characters_los = list;
				yield return new WaitForSeconds(updateLOSCharactersDelay);
			}
		}

		/// <summary>
		/// The navigator is re-created from the asset, and any running poll is stopped before a new
		/// one starts.
		/// </summary>
		public void Revive()
		{
			Dead = false;
			avatar.SetEyesOpen(isOpen: true);
			if (navigatorAsset != null)
			{
				personalNavigator = UnityEngine.Object.Instantiate(navigatorAsset);
				personalNavigator.Init(this, base.gameObject);
			}
			avatar.DisableRagdoll();
			GameUI.deathLayer.CloseLayer();
			if (npcLineOfSightRoutine != null)
			{
				StopCoroutine(npcLineOfSightRoutine);
			}
			npcLineOfSightRoutine = StartCoroutine(UpdateNPCLineOfSight());
		}

		/// <summary>
		/// Rotation, layer and character data are set before Init so setup sees them, and
		/// teleporting happens after Init. A null instanceData gets a fresh default.
		/// </summary>
		public static PlayerCharacter SpawnPlayer(Vector3 position, Quaternion rotation, MapData map, CharacterData characterData, CharacterInstanceData instanceData = null)
		{
			GameObject playerObject = UnityEngine.Object.Instantiate(GarratoGame.instance.playerPrefab);
			playerObject.transform.rotation = rotation;
			playerObject.layer = GarratoGame.playerLayer;
			PlayerCharacter player = playerObject.GetComponent<PlayerCharacter>();
			if (characterData != null)
			{
				player.characterData = characterData;
			}
			player.characterInstanceData = instanceData ?? new CharacterInstanceData();
			player.avatar.SetSkinnedMeshLayer(GarratoGame.playerLayer);
			player.Init();
			player.TeleportFar(position, map);
			return player;
		}

		/// <summary>
		/// Called after a camera mode change. It reselects the controller and applies the matching
		/// mask and form, then reapplies the battle expression.
		/// </summary>
		public void OnEnableCamera()
		{
			UpdateWhichController();
			avatar.SetMask(cameraController.firstPerson ? firstPersonAvatarMask : thirdPersonAvatarMask);
			avatar.SetForm(cameraController.firstPerson ? firstPersonAvatarForm : thirdPersonAvatarForm);
			TriggerBattleAngryFace(IsInBattleMode);
		}

		public void TriggerQuickslotSelect(int index)
		{
			OnQuickSlotSelect?.Invoke(index);
		}

		/// <summary>
		/// The race's stealth-hit sound plays on the UI mixer group, except for effect damage or
		/// when there is no victim.
		/// </summary>
		public override void OnStealthAttack(DamageContext context)
		{
			base.OnStealthAttack(context);
			CharacterBase victim = context.victim;
			if (victim != null && context.damageForm != DamageForm.effect)
			{
				SoundManager.PlayAudio(victim.characterData.Race.stealthHitSounds.Get(), MixerGroup.ui, 1f, loop: false, null);
			}
		}

		/// <summary>
		/// Inversion flips the sign, so a sensitivity of 2 with Y inverted gives a YSensitivity of
		/// -2.
		/// </summary>
		private void OnSettingsChange()
		{
			cameraController.UpdateCameraCullDist(cameraController.currentCamera);
			GameSettings settings = GarratoSettings.currentGameSettings;
			inputManager.mouseLook.XSensitivity = settings.invertMouseX ? -settings.mouseSensitivity : settings.mouseSensitivity;
			inputManager.mouseLook.YSensitivity = settings.invertMouseY ? -settings.mouseSensitivity : settings.mouseSensitivity;
		}

		/// <summary>
		/// Raises the base class's pickpocket event on behalf of callers.
		/// </summary>
		public void TriggerOnPickpocket(BaseItem item, bool isAdded, CharacterBase target, ItemTakeEventType eventType)
		{
			OnPickpocketItem?.Invoke(item, isAdded, target, eventType);
		}

		/// <summary>
		/// Raises the base class's container item event on behalf of callers, passing the stolen
		/// flag through.
		/// </summary>
		public void TriggerOnContainerItem(BaseItem item, bool isAdded, Container target, ItemTakeEventType eventType, bool stolen = false)
		{
			OnContainerItem?.Invoke(item, isAdded, target, eventType, stolen);
		}
	}
}
