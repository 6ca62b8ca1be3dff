/*
 * Turns keyboard and mouse state into player actions once per frame. Update checks in order that
 * the HUD layer is open, that free camera isn't open with run held, and that the game isn't
 * loading, time-stopped or paused. A dead player only gets DeadInput; otherwise UnPausedInput
 * runs, and then GetMouseInput when the mouse is locked. UnPausedInput handles saving, interaction
 * and camera keys through UnPausedNonFreeCam only while the free camera layer is closed, then
 * sheathing, quick slots, crouch, jump and sprint. The disabledInput flag and the disableTime
 * deadline are the shared state that the public methods set and Update reads.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Garrato;
using Garrato.UI.Debugging;
using Garrato.Animation;
using Garrato.Item;
using Garrato.Utility;

namespace Garrato
{
	public class PlayerCharacterInput : MonoBehaviour {
		/// <summary>
		/// Taken from the same GameObject in Start; Update reads player.Dead without a null check,
		/// so a PlayerCharacter component must be present.
		/// </summary>
		private PlayerCharacter player;

		[Header("Settings")]
		public MouseLook mouseLook;
		
		private bool disabledInput;
		[System.NonSerialized]
		public Vector2 moveVector;
		[System.NonSerialized]
		public Vector2 lookVector;


		/// <summary>
		/// Game time (Time.time) before which GetMouseInput ignores mouse button presses and
		/// releases.
		/// </summary>
		private float disableTime;

		#region Getters and Setters
		public bool DisabledInput { get { return disabledInput; } }

		/// <summary>
		/// Reads through player on each access, so it is only usable after Start has run.
		/// </summary>
		QuickSlotController QuickSlotController {
			get {
				return player.QuickSlotController;
			}
		}
		UI.GameHUD gameplayLayerElements {
			get {
				return GarratoGame.instance.gameUI.hudLayer;
			}
		}


		#endregion
		
		void Start () {
			player = GetComponent<PlayerCharacter>();
		}
		
		public void DisableInput () {
			disabledInput = true; //use when you want to prevent player input
		}


		public void EnableInput () {
			disabledInput = false;
		}

		/// <summary>
		/// Example: called with delay 0.5 at Time.time 10, so mouse buttons are ignored until 10.5.
		/// Repeated calls replace the deadline rather than extend it.
		/// </summary>
		public void PauseMouseInput(float delay) {
			disableTime = Time.time + delay;
		}
		
		/// <summary>
		/// Returns true only when the player is alive, input is enabled and the game is not paused.
		/// </summary>
		bool AllowUnpausedInput() {
			if (player.Dead || disabledInput || GarratoGame.instance.isPaused) {
				return false;
			}
			else {
				return true;
			}
		}


		void DeadInput() {
			// Holding LeftAlt blocks the quickload key, the same rule as in UnPausedNonFreeCam.
			// The most recent save for this character is reloaded.
			if(InputManager.GetKeyDown("quickload") && !Input.GetKey(KeyCode.LeftAlt)) {
				GlobalSaveManager.Instance.LoadRecentFile(true, player.characterData.CharName);
			}
			else if(Input.GetKeyDown(KeyCode.F8) && Debug.isDebugBuild) {
				GarratoMaster.PlayGame();
			}
		}


		void UnPausedNonFreeCam() {
			bool isMouseLocked = GarratoGame.instance.isMouseLocked;
			
			if(player == null) { return; }
			if(player.currentController == null) { return; }

			// Each debug key returns at once, so nothing later in this method runs on that frame.
			if (Debug.isDebugBuild) {
				if (Input.GetKeyDown(KeyCode.F4)) {
					RecordingDebugger.TriggerToggleRecording();
					return;
				}
				if (Input.GetKeyDown(KeyCode.F6) && Input.GetKey(KeyCode.LeftShift)) {
					GlobalSaveManager.Instance.DebugSave();
					return;
				}
				else if (Input.GetKeyDown(KeyCode.F6) && Input.GetKey(KeyCode.LeftControl)) {
					GlobalSaveManager.Instance.QuickSave();
					return;
				}
				else if (Input.GetKeyDown(KeyCode.F7)) {
					GlobalSaveManager.Instance.AnalyzeDebugSave();
					return;
				}
				else if (Input.GetKeyDown(KeyCode.F8)) {
					GarratoMaster.PlayGame();
					return;
				}
				else if (Input.GetKeyDown(KeyCode.Z)) {
					player.isFlying = !player.isFlying;
					player.UpdateWhichController();
					return;
				}
			}

			if (InputManager.GetKeyDown("quickload") && !Input.GetKey(KeyCode.LeftAlt)) {
				GlobalSaveManager.Instance.LoadRecentFile(true, player.characterData.CharName);
			}

			// Scrolling zooms the third-person camera only when neither the quick loot list nor
			// the quick slot UI is shown.
			if ((Input.mouseScrollDelta.y != 0 && !gameplayLayerElements.lookAtUI.QuickLootVisible() && !gameplayLayerElements.lookAtUI.quickSlotUIIsOpen) && isMouseLocked){
				player.cameraController.ChangeThirdPersonDist(Input.mouseScrollDelta.y);
			}
			if (InputManager.GetKeyDown("rest") && isMouseLocked) {
				player.StartResting();
			}
			// Resting cancels the save silently; overriding movement or any nearby character with
			// a relationship of -3 or lower shows a message instead. Example: a relationship of -3
			// blocks the save and -2.5 does not. Each of these returns skips the rest of this
			// method for the frame.
			if (InputManager.GetKeyDown("quicksave") && isMouseLocked) {
				if (player.IsResting) {
					return;
				}
				if (player.IsOverriding) {
					MessagingSystem.SendLegacyMessage(new UI.GenericMessage() {content="Can only save when on solid ground"});
					return;
				}

				var enemies = WorldSingleton<CharacterManager>.Instance.GetCharactersInArea(transform.position, RPGBalance.Instance.restEnemyDistance);

				foreach(var enemy in enemies) {
					if(enemy.Relationships.CalculateRelationship(player) <= -3f) {
						MessagingSystem.SendLegacyMessage(new UI.GenericMessage() {content="Cannot save when enemies are nearby"});
						return;
					}
				}
				GlobalSaveManager.Instance.QuickSave();
			}


			if (InputManager.GetKeyDown("interact") && !InputManager.IsInputButtonUsed("interact") && isMouseLocked) {
				bool quickLooted = false;
				// When the quick loot list is shown and its target is primary, interact picks the
				// selected loot item instead of calling InteractWith.
				if(gameplayLayerElements.lookAtUI.QuickLootVisible()) {
					if(player.PlayerLookat.currentLookAt is IQuickLootable && (player.PlayerLookat.currentLookAt as IQuickLootable).QuickLootPrimary) {
						InputManager.UseInputButton("altInteract");

						gameplayLayerElements.lookAtUI.quickLootMenu.OnSelectItem();
						quickLooted = true;
					}
				}
			
				if(!quickLooted && player.PlayerLookat.currentLookAt != null) {
					player.InteractWith(player.PlayerLookat.currentLookAt);
				}
				// Marked used whether or not anything was interacted with.
				InputManager.UseInputButton("interact");
			}

			if (InputManager.GetKeyDown("altInteract") && !InputManager.IsInputButtonUsed("altInteract") && isMouseLocked) {
				bool quickLooted = false;
				// Mirror of the interact branch: quick loot answers alt interact only when the
				// target is not primary. InteractWith gets true otherwise.
				if(gameplayLayerElements.lookAtUI.QuickLootVisible()) {
					if(player.PlayerLookat.currentLookAt is IQuickLootable && !(player.PlayerLookat.currentLookAt as IQuickLootable).QuickLootPrimary) {
						// UnPausedInput checks this same used flag before toggling sheath, so this
						// method must run before that check.
						InputManager.UseInputButton("altInteract");

						gameplayLayerElements.lookAtUI.quickLootMenu.OnSelectItem();
						quickLooted = true;
					}
				}
				if(!quickLooted && player.PlayerLookat.currentLookAt != null) {
					InputManager.UseInputButton("altInteract");

					player.InteractWith(player.PlayerLookat.currentLookAt, true);
				}
			}


			// Full pivot rotation lasts while mousePivot is held, in third person only.
			if (InputManager.GetKeyDown("mousePivot") && isMouseLocked && !player.cameraController.firstPerson){
				player.currentController.EnableFullPivotRot();
			}
			if (InputManager.GetKeyUp("mousePivot") && isMouseLocked && !player.cameraController.firstPerson){
				player.currentController.DisableFullPivotRot();
			}
			if (InputManager.GetKeyDown("toggleCamera") && isMouseLocked) {
				if(player.CurrentItemHandStateHandler == null) {
					player.cameraController.ToggleCameraMode();
					return;
				}
				// The camera mode changes with no hand state handler, or only when the item is
				// fully sheathed or unsheathed; any other state leaves it unchanged.
				if(player.CurrentItemHandStateHandler.state == ItemHandStateHandler.State.Sheathed ||
					player.CurrentItemHandStateHandler.state == ItemHandStateHandler.State.Unsheathed) {
					player.cameraController.ToggleCameraMode();
				}
			}
		
		}

		void UnPausedInput() {
			bool isMouseLocked = GarratoGame.instance.isMouseLocked;
			
			if(player == null)
				return;
			if(player.currentController == null)
				return;
			
			// With the free camera open, saving, interaction and camera keys are skipped, but the
			// movement keys below still apply.
			if (!IsFreeCamOpen()) {
				UnPausedNonFreeCam();
			}
			
			if (InputManager.GetKeyDown("altInteract") && !InputManager.IsInputButtonUsed("altInteract") && isMouseLocked){
				InputManager.UseInputButton("altInteract");
				player.SheathToggle();
			}

			if (isMouseLocked) {
				QuickslotInput();
			}

			if (InputManager.GetKeyDown("crouch") && isMouseLocked){
				if(player.IsCrouching) {
					player.DisableCrouching();
				}
				else {
					player.EnableCrouching();
				}
			}
			
			// This is deactivating jump, extra check before we allow player to jump again
			if (!player.currentController.jump && isMouseLocked){
				// The jump request is only written while it is false, so a pending request stays
				// set until the controller clears it.
				player.currentController.jump = InputManager.GetKeyDown("jump");
			}
			
			// Sprint turns on in the frame run is pressed and stays on until run is no longer
			// held.
			if (InputManager.GetKeyDown("run")) {
				player.IsSprinting = true;
			}
			else if(!InputManager.IsKeyDown("run")) {
				player.IsSprinting = false;
			}

			// Sprinting always wins over crouching, and IsRunning is its inverse.
			if (player.IsSprinting && player.IsCrouching) {
				player.DisableCrouching();
			}
			
			player.IsRunning = !player.IsSprinting;
		}
		
		void Update () {
			// Holding run while the free camera is open blocks all player input in this method.
			if (!GarratoGame.instance.gameUI.hudLayer.isOpen || (IsFreeCamOpen() && InputManager.IsKeyDown("run"))) {
				return;
			}
			if (GarratoGame.instance.IsLoadingOrTimeStopped || GarratoGame.instance.isPaused) {
				return;
			}

			if (player.Dead) {
				DeadInput();
			}
			// A dead player gets DeadInput and nothing else; disabled input blocks everything
			// here.
			if(player.Dead || disabledInput) {
				return;
			}

			UnPausedInput();
		
			if (GarratoGame.instance.isMouseLocked) {
				GetMouseInput();
			}
		}

		void QuickslotInput() {
			// Quick slots are skipped while overriding, or while free camera is enabled and
			// LeftShift is held. Keys quickslot0 to quickslot9 map to slot indices 0 to 9, and
			// several pressed in one frame all fire in order.
			if(PlayerCharacter.instance.IsOverriding || (GarratoGame.instance.freeCameraEnabled && Input.GetKey(KeyCode.LeftShift))) {
				return;
			}
			if (InputManager.GetKeyDown("quickslot0")) {
				QuickSlotController.QuickUseShortcut(0);
			}
			if (InputManager.GetKeyDown("quickslot1")) {
				QuickSlotController.QuickUseShortcut(1);
			}
			if (InputManager.GetKeyDown("quickslot2")) {
				QuickSlotController.QuickUseShortcut(2);
			}
			if (InputManager.GetKeyDown("quickslot3")) {
				QuickSlotController.QuickUseShortcut(3);
			}
			if (InputManager.GetKeyDown("quickslot4")) {
				QuickSlotController.QuickUseShortcut(4);
			}
			if (InputManager.GetKeyDown("quickslot5")) {
				QuickSlotController.QuickUseShortcut(5);
			}
			if (InputManager.GetKeyDown("quickslot6")) {
				QuickSlotController.QuickUseShortcut(6);
			}
			if (InputManager.GetKeyDown("quickslot7")) {
				QuickSlotController.QuickUseShortcut(7);
			}
			if (InputManager.GetKeyDown("quickslot8")) {
				QuickSlotController.QuickUseShortcut(8);
			}
			if (InputManager.GetKeyDown("quickslot9")) {
				QuickSlotController.QuickUseShortcut(9);
			}
			// Ability slots are read by the key names the HUD shows for them.
			for (int i = 0; i < CharacterAbilityController.maxSlotCount; i++) {
				// abilityKeyMapping needs at least maxSlotCount entries; index i triggers ability
				// slot i.
				if (Input.GetKeyDown(CharacterAbilityController.abilityKeyMapping[i])) {
					player.AbilityController.TriggerSlot(i);
				}
			}
		}
		bool IsFreeCamOpen() {
			return GarratoGame.instance.gameUI.freeCameraLayer.isOpen;
		}
		void GetMouseInput() {
			// Mouse buttons are ignored while the quick slot UI is open or before disableTime.
			// Presses and releases are handled per button, so primary and secondary are
			// independent.
			if(gameplayLayerElements.lookAtUI.quickSlotUIIsOpen) {
				return;
			}
			
			if(Time.time < disableTime) {
				return;
			}

			if (InputManager.GetKeyDown("mousePrimary")) {
				player.OnControllerMouseDown(ControllerDirectionType.Primary);
			}
			else if(InputManager.GetKeyUp("mousePrimary")) {
				player.OnControllerMouseUp(ControllerDirectionType.Primary);
			}

			if (InputManager.GetKeyDown("mouseSecondary")) {
				player.OnControllerMouseDown(ControllerDirectionType.Secondary);
			}
			else if(InputManager.GetKeyUp("mouseSecondary")) {
				player.OnControllerMouseUp(ControllerDirectionType.Secondary);
			}
		}
	}
}
