/*
 * Runs a lockable, ownable scene door that players and moving humanoid NPCs can open, or that can
 * act as a portal to a connected location. IComponentSaver.Init sets up the lock, finds the
 * outline renderer, registers the open, close and instant clips on the legacy Animation, and hooks
 * child colliders; CreateState or LoadState then set the saved open, lock and destroyed state.
 * Interaction goes through GetInteractionData to OnInteract, which handles keys and lockpicking
 * before toggling between OpenDoorIfUnlocked and CloseDoor. A non-instant toggle turns the
 * colliders into triggers and disables the navmesh cut, then ExecuteAfterAnimation restores them
 * once the clip ends. Navigation batching switches every enabled collider off in PreBatch and back
 * on in PostBatch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garrato.RecordSystem;
using Drawing;
using Garrato.Utility;
using System;
using NodeCanvas.Tasks.Actions;
using Garrato.UI;
using UnityStandardAssets.Effects;
using Pathfinding;
using Unity.Mathematics;

namespace Garrato
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(StaticSaveComponent))]
	public class Door : MonoBehaviourGizmos, IInteractable, INamedObject, IInstanceRecordSceneObject, IOwnable, IComponentSaver, INavigationBatched
	{
		/// <summary>
		/// Chooses which pair of open/close clips Init registers and which clip length times the
		/// wait in OpenDoorIfUnlocked and CloseDoor.
		/// </summary>
		public bool openLeft = true;
        public bool flipInside;

        public OwnedObject owner;

		public LevelValue level = new LevelValue();
		/// <summary>
		/// Initialized in Init with lockSettings, level, transform and owner; its locked flag
		/// drives the interaction text, the navmesh cut and the saved isUnlocked value.
		/// </summary>
		public Lock doorLock = new Lock();

        /// <summary>
        /// When true, interacting teleports the player; OpenDoorIfUnlocked, CloseDoor and NPC
        /// opening all return early, and GetDoorName reports the destination.
        /// </summary>
        public bool enablePortal;
		[SerializeField]
        public RecordReference recordReference;
        [SerializeField]
        [RecordReferenceInfo(typeof(PortalRecord), new[] { nameof(recordReference) }, addLoadButton = true)]
        public RecordReference connectedPortal;

        public string portalFriendlyName = "NONE";
        public bool portalHiddenOnMap = true;

        public string doorName = "Door";
		public string openName = "Open ";
		public string closeName = "Close ";

        /// <summary>
        /// Local-space point whose world position is the portal record's position; the record's
        /// rotation is derived from it.
        /// </summary>
        public Vector3 offset;

		public List<RaltadexAudioClip> openSounds;
		public List<RaltadexAudioClip> closeSounds;

        public VisualEffect damageVisualEffect;
        public VisualEffect destructVisualEffect;

        public Transform hideOnDestroy;
        public Transform showOnDestroy;

		public bool enableAnimation;
		public UnityEngine.Animation animator;
        public AnimationClip openLeftAnimation;
		public AnimationClip closeLeftAnimation;
        public AnimationClip openRightAnimation;
        public AnimationClip closeRightAnimation;
		public AnimationClip lockAnimation;
        public AnimationClip teleportAnimation;

		public OcclusionPortal occlusionPortal;
		public NavmeshCut navmeshCutter;
		/// <summary>
		/// World-unit distance from the door pivot beyond which Update closes a door that a tracked
		/// NPC opened.
		/// </summary>
		public float npcDoorCloseDistance = 1f;
		public bool enableNPCOpen = false;
		public bool disableLockFromInside = true;

        [SerializeField, HideInInspector]
		private string trySaveGuid;
        string IInstanceRecordSceneObject.savedGuid { get => trySaveGuid; set => trySaveGuid = value; }
        System.Type IInstanceRecordSceneObject.RecordType => typeof(PortalRecord);
        string IInstanceRecordSceneObject.SubTable => "portals";

        RecordReference IInstanceRecordSceneObject.Reference { get => recordReference; set => recordReference = value; }
		GameObject IInstanceRecordSceneObject.GameObject => gameObject;
		bool IInstanceRecordSceneObject.Enable => enablePortal;

        Vector3 IInstanceRecordSceneObject.Position { get => transform.TransformPoint(offset); }
		Vector3 IInstanceRecordSceneObject.Scale { get => Vector3.one; }
		/// <summary>
		/// Heights are zeroed, so the rotation is yaw only and points from the offset point toward
		/// the pivot; with the pivot at (0,0,0) and the offset point at (0,0,-1) the direction is
		/// (0,0,1), giving the identity rotation.
		/// </summary>
		Quaternion IInstanceRecordSceneObject.Rotation => 
			Quaternion.LookRotation((new Vector3(transform.position.x, 0, transform.position.z) - new Vector3(transform.TransformPoint(offset).x, 0, transform.TransformPoint(offset).z)));
        
		void IInstanceRecordSceneObject.SetEditorHoverState(EditorHoverUtility.EditorHoverState hovered)
        {
            editorHovered = hovered;
        }

        void IInstanceRecordSceneObject.PrepareHover(bool initialize)
        {
		}
		OwnedObject IOwnable.OwnedObject {
			get
			{
				return owner;
			}
		}

        /// <summary>
        /// Disables only colliders that are currently enabled and remembers them, so PostBatch
        /// re-enables exactly those and leaves any collider that was already off untouched;
        /// PostBatch relies on this list, so the two calls must come in this order.
        /// </summary>
        void INavigationBatched.PreBatch(List<CellData> cells)
        {
            disabledColliders = new List<Collider>();
            var colliders = gameObject.GetComponentsInChildren<Collider>();
            foreach (var c in colliders) {
                if (c.enabled) {
                    disabledColliders.Add(c);
                    c.enabled = false;
                }
            }
        }
        void INavigationBatched.PostBatch(List<CellData> cells)
        {
            foreach (var c in disabledColliders) {
                c.enabled = true;
            }
        }

        /// <summary>
        /// Returns false when the scene is not valid, otherwise true when the scene name lacks the
        /// "cell_" prefix.
        /// </summary>
        private bool IsNotInCell()
        {
			if (!gameObject.scene.IsValid()) return false;
            return !gameObject.scene.name.StartsWith("cell_");
        }

		public LockSettings lockSettings;

        /// <summary>
        /// Order matters here: the outline renderer is looked up first, and if neither this object
        /// nor a child has a MeshRenderer the method returns early, skipping the clip registration,
        /// the occlusion update and collider collection below.
        /// </summary>
        void IComponentSaver.Init()
        {
            doorLock.Initialize(lockSettings, level, transform, owner);

            var mesh = GetComponent<MeshRenderer>();
            if (mesh != null) {
                meshRenderer = mesh;
            } else {
                var subMesh = GetComponentInChildren<MeshRenderer>();
                if (subMesh == null)
                {
                    Debug.LogWarning("Door cannot find mesh renderer " + gameObject);
                    return;
                }
                meshRenderer = subMesh;
            }
            
            // The renderer's object is moved to the game's door layer.
            meshRenderer.gameObject.layer = GarratoGame.doorLayer;

            if (animator != null && enableAnimation)
            {
                // Stops the Animation from playing its default clip on enable; clips are only
                // played by name from OpenDoorIfUnlocked, CloseDoor and OnInteract.
                animator.playAutomatically = false;
                if (openLeft) {
                    animator.AddClip(openLeftAnimation, "openAnimation");
                    animator.AddClip(closeLeftAnimation, "closeAnimation");

                    // The instant clips cover a frame near the end of each clip; for a 1 s clip at
                    // 30 fps, RoundToInt(30) - 2 = 28, so openInstantAnimation spans frames 28 to
                    // 29 and snaps the door to an almost-final pose.
                    int openInstantFrame = Mathf.RoundToInt(openLeftAnimation.frameRate * openLeftAnimation.length) - 2;
                    animator.AddClip(openLeftAnimation, "openInstantAnimation", openInstantFrame, openInstantFrame + 1);
                    int closeInstantFrame = Mathf.RoundToInt(closeLeftAnimation.frameRate * closeLeftAnimation.length) - 2;
                    animator.AddClip(closeLeftAnimation, "closeInstantAnimation", closeInstantFrame, closeInstantFrame + 1);
                }
                else {
                    animator.AddClip(openRightAnimation, "openAnimation");
                    animator.AddClip(closeRightAnimation, "closeAnimation");

                    // Same frame calculation as the left branch, but here the range starts and
                    // ends on the same frame.
                    int openInstantFrame = Mathf.RoundToInt(openRightAnimation.frameRate * openRightAnimation.length) - 2;
                    animator.AddClip(openRightAnimation, "openInstantAnimation", openInstantFrame, openInstantFrame);
                    int closeInstantFrame = Mathf.RoundToInt(closeRightAnimation.frameRate * closeRightAnimation.length) - 2;
                    animator.AddClip(closeRightAnimation, "closeInstantAnimation", closeInstantFrame, closeInstantFrame);
                }

                // The lock and teleport clips are optional and only registered when assigned.
                if (lockAnimation != null)
                    animator.AddClip(lockAnimation, "lockAnimation");
                if (teleportAnimation != null)
                    animator.AddClip(teleportAnimation, "teleportAnimation");
            }

            // Sets the occlusion portal to match the initial closed state.
            UpdateOcclusionPortal();


            // Collects every non-trigger collider in the hierarchy, including this object's own,
            // so SetCollisionEnabled can later turn them into triggers and back.
            attachedColliders = new List<Collider>();

            var colliders = GetComponentsInChildren<Collider>();
            foreach (var collider in colliders)
            {
                if (!collider.isTrigger)
                {
                    // Child colliders get a CollisionHook that forwards to this door's handlers;
                    // the root collider needs none, because Unity delivers its messages to this
                    // component's own OnCollisionEnter, OnTriggerEnter and
                    // OnControllerColliderHit.
                    if (collider.gameObject != gameObject)
                    {
                        var hook = collider.gameObject.AddComponent<CollisionHook>();
                        hook.OnCollisionEnterHook += OnCollisionEnter;
                        hook.OnTriggerEnterHook += OnTriggerEnter;
                        hook.OnControllerColliderHitHook += OnControllerColliderHit;

                        // Add a kinematic rigid body to all colliders except for the parent one, the parent one drives all child colliders.
                        var rb = collider.gameObject.AddComponent<Rigidbody>();
                        rb.isKinematic = true;
                    }

                    attachedColliders.Add(collider);
                }
            }
        }

        /// <summary>
        /// A fresh state only syncs the navmesh cut with the lock, so a door that starts locked
        /// blocks pathfinding.
        /// </summary>
        void IComponentSaver.CreateState()
        {
            UpdateNavmeshCutter();
        }

        ComponentState IComponentSaver.SaveState(SaveReason reason)
        {
            return new DoorState()
            {
                isDestroyed = isDestructed,
                isOpen = isOpen,
                isUnlocked = !doorLock.locked,
            };
        }

        /// <summary>
        /// To reopen a door that was saved open, the lock is cleared first so OpenDoorIfUnlocked's
        /// lock check passes, and then restored from isUnlocked; a door saved open and locked
        /// therefore loads open with its lock back on.
        /// </summary>
        void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason)
        {
            var state = saveData as DoorState;
            if (state == null) return;

            if (state.isOpen) {
                doorLock.locked = false;

                // Instant, and counted as a player open, so there is no sound and no animation
                // delay.
                OpenDoorIfUnlocked(true, true);
            }
            
            doorLock.locked = !state.isUnlocked;

            if (attachedDestructable != null && !doorLock.locked) {
                attachedDestructable.enabled = false;
            }

            // DestroyDoor unlocks the door, so a destroyed door always loads unlocked whatever
            // isUnlocked held.
            if (state.isDestroyed) {
                DestroyDoor(true);
            }

            // Runs last so the navmesh cut reflects the final lock state after the open and
            // destroy steps.
            UpdateNavmeshCutter();
        }

        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0;
        }

        /// <summary>
        /// The three collision entry points all funnel into OnCollisionHit with the other object.
        /// </summary>
        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            OnCollisionHit(hit.controller.gameObject);
        }

        private void OnTriggerEnter(Collider collider)
        {
            OnCollisionHit(collider.gameObject);
        }


        private void OnCollisionEnter(Collision collision)
        {
            OnCollisionHit(collision.gameObject);
        }

        /// <summary>
        /// Warns only in edit mode because at runtime UpdateNavmeshCutter enables the cutter
        /// according to the lock.
        /// </summary>
        private void OnValidate()
        {
            if (!UnityEngine.Application.isPlaying && navmeshCutter != null && navmeshCutter.isActiveAndEnabled) {
                Debug.LogError("Navmesh cutter is active on door. Disable it in prefab.", this.gameObject);
            }
        }


        /// <summary>
        /// Only a closed, animated, non-portal door with NPC opening enabled reacts, and only to a
        /// moving humanoid NPC; that NPC is remembered so Update can close the door once it walks
        /// away, and the open is flagged as non-player so the lock still applies.
        /// </summary>
        private void OnCollisionHit(GameObject other)
        {
            if (isOpen || !enableNPCOpen || !enableAnimation  || enablePortal) return;

            var npc = other.GetComponentInParent<NonPlayerCharacter>();
            if (npc != null && npc.IsMoving && npc.characterData.isHumanoid.Get())
            {
                trackingNPC = npc;
                OpenDoorIfUnlocked(false, false);
            }
        }

        private void Update()
        {
            // Only NPC-opened doors auto-close; with the default distance of 1, an NPC standing
            // 1.5 units from the pivot makes this close the door.
            if (enableNPCOpen && trackingNPC != null && isOpen && !playerOpened)
            {
                if (Vector3.Distance(trackingNPC.transform.position, transform.position) > npcDoorCloseDistance)
                    CloseDoor();
            }
        }

        /// <summary>
        /// Destroys the door and broadcasts a destroy message with the player as the source, at the
        /// door's position.
        /// </summary>
        private void OnDoorDestroy()
        {
            DestroyDoor(false);

            DestroyAIMessage message = new DestroyAIMessage();
            message.ownable = this;

            CharacterManager.Instance.SendVisualAIMessage(PlayerCharacter.instance, transform.position, message);
        }

        /// <summary>
        /// Unlocks the door, swaps the intact visual for the destroyed one, and leaves the
        /// occlusion portal permanently open.
        /// </summary>
        private void DestroyDoor(bool instant = false)
        {
            doorLock.locked = false;

            if (hideOnDestroy != null) {
                hideOnDestroy.gameObject.SetActive(false);
            }

            if (showOnDestroy != null) {
                showOnDestroy.gameObject.SetActive(true);
            }

            isDestructed = true;
            UpdateOcclusionPortal();
        }

        /// <summary>
        /// A destroyed door always keeps its occlusion portal open; otherwise the portal follows
        /// isOpen.
        /// </summary>
        private void UpdateOcclusionPortal()
        {
            if(occlusionPortal != null)
            {
                if (isDestructed)
                {
                    occlusionPortal.open = true;
                }
                else
                {
                    occlusionPortal.open = isOpen;
                }
            }
        }

        /// <summary>
        /// Returns false for any position, so every lock check that consults it treats the lock as
        /// in force.
        /// </summary>
        private bool IgnoreLockDueToInside(Vector3 playerPosition)
        {
            return false;
        }

        GameObject IInteractable.GameObject => gameObject;
        /// <summary>
        /// The logical state flips when an animation starts, not when it ends.
        /// </summary>
        private bool isOpen = false;
		private bool isDestructed;
		private MeshRenderer meshRenderer;
		/// <summary>
		/// The pending ExecuteAfterAnimation coroutine; it is stopped when a new open or close
		/// begins, so an older one cannot restore colliders halfway through the new animation.
		/// </summary>
		private Coroutine animationUpdateDelay;
		private List<Collider> attachedColliders;

		private CharacterBase trackingNPC;
		private float trackingTime;
		/// <summary>
		/// Set when the player opens the door, which stops Update from auto-closing it after an NPC
		/// passes.
		/// </summary>
		private bool playerOpened;

		private SimpleDestructable attachedDestructable;

		/// <summary>
		/// Builds the hover label as the door name plus the lock's suffix, and outlines the door in
		/// red when it is locked and the owner marks the interactor's use as illegal.
		/// </summary>
		InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
		{
			InteractionBaseData data = new InteractionBaseData();
			data.enabled = true;

            if (!IgnoreLockDueToInside(interactor.transform.position))
            {
                data.name = GetDoorName() + doorLock.GetSuffix(interactor);
            }
            else
            {
                data.name = GetDoorName();
            }
			
			data.outlineRenderer = meshRenderer;

            // Naughty
            if(doorLock.locked && owner != null && owner.IsIlligal(interactor))
            {
                data.outlineColor = InteractionOutlineColor.red;
            }
            else
            {
                data.outlineColor = InteractionOutlineColor.white;
            }
			return data;
		}

		/// <summary>
		/// A locked door shows the lock's own action text; an unlocked one shows closeName or
		/// openName depending on isOpen, and either way a click goes to OnInteract.
		/// </summary>
		InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
		{
			InteractionData data = new InteractionData();
			data.enabled = true;

			if (doorLock.locked && !IgnoreLockDueToInside(interactor.transform.position))
			{
				data.value = doorLock.GetInteractionText(interactor);

                // Naughty
                if (doorLock.locked && owner != null && owner.IsIlligal(interactor))
                {
                    data.illegal = true;
                }
            }
			else
			{
				if (isOpen)
				{
					data.value = closeName;
				}
				else
				{
					data.value = openName;
				}
			}
			data.onInteract += OnInteract;

			return data;
		}

		InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
		{
			// No alt interact
			return new InteractionData();
		}

		/// <summary>
		/// With IgnoreLockDueToInside returning false, a locked door returns early for players and
		/// NPCs alike: locked &amp;&amp; (!isPlayer || true) is simply locked.
		/// </summary>
		private void OpenDoorIfUnlocked(bool instant = false, bool isPlayer = true)
		{
			if (!enableAnimation || enablePortal || (doorLock.locked && (!isPlayer || !IgnoreLockDueToInside(PlayerCharacter.instance.transform.position))) || isOpen) return;

			isOpen = true;
			// The occlusion portal opens at once, so what lies behind is visible while the door
			// swings; CloseDoor instead waits for the clip to end.
			UpdateOcclusionPortal();
            if (instant)
            {
                // Sample applies the pose in the same frame, and returning here skips the sound,
                // so loading a saved open door is silent.
                animator.Play("openInstantAnimation");
                animator.Sample();
                return;
            }
            else
            {
                animator.Play("openAnimation");

                if (animationUpdateDelay != null)
                    StopCoroutine(animationUpdateDelay);

                var animation = openLeft ? openLeftAnimation : openRightAnimation;

                if (animation != null)
                {
                    if (navmeshCutter != null)
                        navmeshCutter.enabled = false;
                    // During the animation the colliders are triggers and the navmesh cut is off;
                    // the coroutine, called with isClosed false, keeps them as triggers once the
                    // door is open.
                    SetCollisionEnabled(false);
                    animationUpdateDelay = StartCoroutine(ExecuteAfterAnimation(animation.length, false));
                }
            }

            SoundManager.PlayAudioAtPoint(openSounds, transform.position, MixerGroup.sfx);
        }

        /// <summary>
        /// The occlusion portal closes only after the close clip finishes, or immediately when the
        /// close is instant or there is no clip; an instant close also skips the collider changes
        /// and the sound.
        /// </summary>
        private void CloseDoor(bool instant = false)
        {
            if (!enableAnimation || enablePortal || !isOpen) return;

            isOpen = false;

            if (instant)
            {
                UpdateOcclusionPortal();
                animator.Play("closeInstantAnimation");
                return;
            }
            else
            {

                animator.Play("closeAnimation");

                if (animationUpdateDelay != null)
                    StopCoroutine(animationUpdateDelay);

                var animation = openLeft ? closeLeftAnimation : closeRightAnimation;

                if (animation == null)
                {
                    UpdateOcclusionPortal();
                }
                else
                {
                    if (navmeshCutter != null)
                        navmeshCutter.enabled = false;
                    SetCollisionEnabled(false);
                    // When the clip ends, colliders become solid again and the navmesh cut follows
                    // the lock.
                    animationUpdateDelay = StartCoroutine(ExecuteAfterAnimation(animation.length, true));
                }
            }

            SoundManager.PlayAudioAtPoint(closeSounds, transform.position, MixerGroup.sfx);

            trackingNPC = null;
		}

		/// <summary>
		/// Lock handling comes first: a held key that unlocks sends a lockpick AI message; if that
		/// fails, a lockpick is tried if allowed, and a failed pick ends the interaction; otherwise
		/// the lock clip plays and the interaction ends. Success in either branch falls through to
		/// the portal and toggle steps below.
		/// </summary>
		private void OnInteract(CharacterBase interactor)
		{
            if (doorLock.locked && !IgnoreLockDueToInside(interactor.transform.position))
			{
                if (doorLock.HasKey(interactor) != null && doorLock.TryUnlock(interactor, GetDoorName()))
                {
					LockpickAIMessage message = new LockpickAIMessage();
					message.ownable = this;


					CharacterManager.Instance.SendVisualAIMessage(PlayerCharacter.instance, transform.position, message);


					if (attachedDestructable != null)
                    {
                        attachedDestructable.enabled = false;
                    }
                }
                else if (doorLock.CanLockpick())
                {
                    if (!doorLock.TryLockpick(interactor, GetDoorName()))
                    {
                        return;
                    }
                }
                else if (enableAnimation && animator != null)
                {
                    animator.Play("lockAnimation");
                    return;
                }
			}

            // Portal doors play the open sound and teleport; the toggle below then returns early
            // because enablePortal is set.
            if (enablePortal)
            {
                SoundManager.PlayAudio(openSounds, MixerGroup.sfx);
                UsePortal();
            }

            // Records whether the player owns this open, so Update only auto-closes doors the
            // player did not open.
            if(isOpen)
			{
                playerOpened = false;
				CloseDoor();
            }
            else
            {
                playerOpened = true;
				OpenDoorIfUnlocked();
            }

            trackingNPC = null;
		}

		/// <summary>
		/// Only a locked door can be broken: success plays the destruction effect and destroys it,
		/// failure plays the damage effect, and an unlocked door does nothing.
		/// </summary>
		private void OnTryDestroy(CharacterBase interactor)
		{
            if (doorLock.locked)
            {
                if(doorLock.TryBreak(interactor, GetDoorName()))
                {
                    destructVisualEffect.PlayEffect(transform.position, null);
                    OnDoorDestroy();
                    return;
                }

                damageVisualEffect.PlayEffect(transform.position, null);
            }
		}

		/// <summary>
		/// Disabling makes the colliders triggers, so characters can pass through but trigger
		/// events still reach OnTriggerEnter; destroyed colliders in the list are skipped.
		/// </summary>
		private void SetCollisionEnabled(bool enabled)
		{
			foreach (var collider in attachedColliders)
			{
				if (collider != null)
					collider.isTrigger = !enabled;
			}
		}

		/// <summary>
		/// The cut is on only while the door is locked, so pathfinding treats locked doors as
		/// blocked and unlocked ones as passable whether they are open or closed.
		/// </summary>
		private void UpdateNavmeshCutter()
		{
			if (navmeshCutter != null)
				navmeshCutter.enabled = doorLock.locked;
		}

		/// <summary>
		/// Waits the clip length in scaled game time, then updates the occlusion portal, sets
		/// collider solidity to isClosed and resyncs the navmesh cut.
		/// </summary>
		private IEnumerator ExecuteAfterAnimation(float delay, bool isClosed)
		{
			yield return new WaitForSeconds(delay);
			UpdateOcclusionPortal();
			SetCollisionEnabled(isClosed);
			UpdateNavmeshCutter();
		}

        string INamedObject.GetName() { return GetDoorName(); }


        private Garrato.RecordSystem.EditorHoverUtility.EditorHoverState editorHovered;
        private List<Collider> disabledColliders;

        /// <summary>
        /// A non-portal door uses doorName; a portal uses the destination cell's name, then the
        /// map's doorLocationName, and falls back to doorName when the record, the destination or
        /// both names are missing.
        /// </summary>
        private string GetDoorName()
        {
            if (!enablePortal)
                return doorName;

            var record = (PortalRecord)recordReference.GetRecord();

            var data = record?.GetConnectedLocation();

            if (data == null)
                return doorName;

            var cell = data.mapdata.GetClosestCellByGlobalPosition(data.position);

            if (!string.IsNullOrEmpty(cell.cellSettings.cellname))
                return cell.cellSettings.cellname;

            if (string.IsNullOrEmpty(cell.map.mapSettings.doorLocationName))
                return doorName;

            return cell.map.mapSettings.doorLocationName;
        }

        /// <summary>
        /// Logs an error and stops when the reference or the connected location is missing, or when
        /// quick play is on, in which case the player also gets a message; otherwise the player is
        /// teleported to the connected location's position and map.
        /// </summary>
        private void UsePortal()
        {
            if (recordReference == null)
            {
                Debug.LogError("Door is missing portal record!");
                return;
            }

            var record = (PortalRecord)recordReference.GetRecord();

            var data = record.GetConnectedLocation();

            if (data == null)
            {
                Debug.LogError("No interconnected portal record");
                return;
            }

            if (GarratoGame.QuickPlayModeEnabled())
            {
                MessagingSystem.SendLegacyMessage(new GenericMessage { content = "Cannot use portals in quickplay" });
                Debug.LogError("Shouldn't use portals in quickplay!");
                return;
            }

            PlayerCharacter.instance.TeleportFar(data.position, data.mapdata, false);
        }

		// Save State
		[System.Serializable]
		class DoorState : ComponentState
		{
			/// <summary>
			/// Saved as isUnlocked rather than locked; LoadState inverts it back into
			/// doorLock.locked.
			/// </summary>
			public bool isUnlocked;
			public bool isOpen;
			public bool isDestroyed;
		}
	}
}
