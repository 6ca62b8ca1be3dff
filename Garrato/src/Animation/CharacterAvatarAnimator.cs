using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garrato.Avatar;
using Garrato.Item;
using Animancer;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace Garrato.Animation
{
    /// <summary>
    /// Runs the Animancer layers for one avatar: layer 0 holds the base controller, handLayerIndex
    /// the held item's controller, and overrideLayerIndex single override clips.
    /// </summary>
    public class CharacterAvatarAnimator : MonoBehaviour
    {
        public CharacterBase character;
        public Animator animator;
        public AnimancerComponent animancer;
        public bool isFalling;
        public bool isJumping;
        /// <summary>
        /// These static indexes are shared by every avatar. Changing one moves that layer for all
        /// characters.
        /// </summary>
        public static int handLayerIndex = 1;
        public static int overrideLayerIndex = 2;
        public float velocitySmooth = 0.1f;
        /// <summary>
        /// A local velocity whose x and z both stay within this value counts as standing still in
        /// GetSmartVelocity.
        /// </summary>
        public float velocityMovementCheck = 0.75f;

        public bool IsPlayingSpawnAnimation { get; private set; }

        private Dictionary<string, int> cachedHashes = new Dictionary<string, int>();
        private bool legacyFootstepMode = true;

        public void SetBoolProperty(string key, bool value)
        {
            // Only this setter checks that the base playable is valid. The float and other setters
            // call it without checking.
            if (!BaseControllerState.Playable.IsValid())
                return;

            BaseControllerState.Playable.SetBool(GetCachedHash(key), value);
            var hand = GetCurrentHandler();
            // Every parameter is sent to the base controller and to the held item's controller, so
            // both stay in step.
            hand?.ControllerState?.Playable.SetBool(GetCachedHash(key), value);
        }

        public void SetFloatProperty(string key, float value)
        {
            BaseControllerState.Playable.SetFloat(GetCachedHash(key), value);
            var hand = GetCurrentHandler();
            hand?.ControllerState?.Playable.SetFloat(GetCachedHash(key), value);
        }

        private Coroutine fadeHandCoroutine;
        public void SetHandStateController(RuntimeAnimatorController controller, float fadeDuration)
        {
            // The hand ControllerState is made once and reused after that: later calls stop it,
            // swap the controller and restart it from time 0.
            if (handStateControllerState == null)
                handStateControllerState = new ControllerState(controller);
            else
            {
                handStateControllerState.Stop();
                handStateControllerState.Controller = controller;
            }
            animancer.Layers[handLayerIndex].Play(handStateControllerState).Time = 0;
            animancer.Layers[handLayerIndex].StartFade(1, fadeDuration);

            if (fadeHandCoroutine != null)
                StopCoroutine(fadeHandCoroutine);

            // After the hand layer has fully faded in, layer 0 is set to weight 0. A new call
            // cancels a pending coroutine, so only the latest fade time counts.
            fadeHandCoroutine = StartCoroutine(OnHandStateFadeOut(fadeDuration));
        }

        public void DisableHandStateController(float fadeDuration)
        {
            // Layer 0 is put back to full weight before the hand layer fades out, so the base pose
            // shows at once. The coroutine is stopped so it cannot zero layer 0 again.
            baseControllerState.Play();
            animancer.Layers[0].SetWeight(1);
            animancer.Layers[handLayerIndex].StartFade(0, fadeDuration);

            if (fadeHandCoroutine != null)
                StopCoroutine(fadeHandCoroutine);
        }

        private IEnumerator OnHandStateFadeOut(float fadeDuration)
        {
            yield return new WaitForSeconds(fadeDuration);
            animancer.Layers[0].SetWeight(0);
        }

        private ControllerState baseControllerState;
        public ControllerState BaseControllerState { get { return baseControllerState; } }
        public ControllerState GetHandStateController()
        {
            return handStateControllerState;
        }

        /// <summary>
        /// Animator.StringToHash is called only once for each parameter name. Later lookups read
        /// the dictionary.
        /// </summary>
        private int GetCachedHash(string stringValue)
        {
            if (!cachedHashes.ContainsKey(stringValue))
                cachedHashes[stringValue] = Animator.StringToHash(stringValue);

            return cachedHashes[stringValue];
        }

        private Garrato.Avatar.CharacterAvatar avatar;

        /// <summary>
        /// Initialize an animation controller and set up the animator and the basics that need to be set up.
        /// </summary>
        /// <param name="avatar">The avatar these animations are going to be controlling.</param>
        /// <param name="rigObject">The rig, a child gameobject of the avatar where the mesh, skeleton and  animator is located.</param>
        /// <param name="baseController">The character's default animation controller.</param>
        public void Init(Garrato.Avatar.CharacterAvatar avatar, GameObject rigObject, RuntimeAnimatorController baseController)
        {
            this.avatar = avatar;
            animator = rigObject.GetComponent<Animator>();
            if (animator == null)
                animator = rigObject.AddComponent<Animator>();
            // Unscaled time wins over the race's physics setting when the update mode is chosen.
            var usePhysicsGraph = avatar.AvatarOwner.CharacterData.Race.animatePhysics.Get();
            animator.applyRootMotion = true; // If this is off the avatar won't move around in the game world.
            animator.updateMode = avatar.unscaledTime ? AnimatorUpdateMode.UnscaledTime : usePhysicsGraph ? AnimatorUpdateMode.AnimatePhysics : AnimatorUpdateMode.Normal; // The update mode controls how and when the animator updates itself
            // Keeping the controller state when disabled means Show and Hide do not reset
            // parameters or states.
            animator.keepAnimatorControllerStateOnDisable = true;
            animator.stabilizeFeet = avatar.enableFeetStability;
            animancer = rigObject.GetComponent<AnimancerComponent>();
            if (animancer == null)
                animancer = rigObject.AddComponent<AnimancerComponent>();
            animancer.Animator = animator;
            // Animancer uses the same update mode as the Animator, so both update in the same
            // loop.
            animancer.UpdateMode = animator.updateMode;
            animancer.Layers[0].SetWeight(1);
            var playerCharacter = avatar.TryGetCharacter() as PlayerCharacter;
            // A first-person player gets the first-person controller as its base. Update swaps the
            // controller later if the camera mode changes.
            if (playerCharacter != null && playerCharacter.cameraController.firstPerson)
            {
                baseControllerState = new ControllerState(playerCharacter.firstPersonController);
            }
            else
            {
                baseControllerState = new ControllerState(baseController);
            }
            baseControllerState.Weight = 1;
            animancer.Layers[0].Play(baseControllerState);
            // This reads the character field and not the avatar, so character must already be set.
            // Calling Init more than once adds the handlers again.
            character.OnStunStateChange += OnStunStateChange;
            character.OnSwimStateChange += OnSwimStateChange;
            character.OnCrouchStateChange += OnCrouchStateChange;
            character.OnClimbStateChange += OnClimbStateChange;
            character.OnRestStateChange += OnRestStateChange;
            character.OnDeathEvent += OnDeath;
            var npc = character as NonPlayerCharacter;
            // Only non-player characters have a cower state to pass on.
            if (npc != null) npc.OnCowerStateChange += OnCowerStateChange;
        }

        /// <summary>
        /// Run everytime the player spawns or changes avatar (such as entering 3rd person mode)
        /// </summary>
        public void CreateState()
        {
            var animation = character.characterData.Race.spawnAnimation.Get();
            if (animation != null)
            {
                IsPlayingSpawnAnimation = true;
                // The spawn clip reuses the single override ClipState, so it replaces any override
                // already on that layer.
                if (overridingState == null)
                    overridingState = new ClipState(animation);
                else
                    overridingState.Clip = animation;
                animancer.Layers[overrideLayerIndex].Play(overridingState);
                animancer.Layers[overrideLayerIndex].SetWeight(1);
                // OnEnd handlers are added here and in PlayOverridingAnimation, always to the same
                // state object.
                overridingState.Events.OnEnd += () =>
                {
                    StopOverridingAnimation(0.5f);
                    IsPlayingSpawnAnimation = false;
                };
            }
        }

        private ClipState overridingState;
        protected ControllerState handStateControllerState;
        
        /// <summary>
        /// Plays an animation on top of the main layers and overrides it using the override layer.
        /// </summary>
        /// <param name="animation">The animation clip that should be played.</param>
        /// <param name="fadeDuration">How long it should take for the animation to be fully playing.</param>
        /// <param name="stopOnFinish">Should this animation stop on its own when the animation is done, can be used for loops.</param>
        /// <param name="onStop">Called when its done playing</param>
        /// <returns>True if successful, false if no animation clip is found</returns>
        public bool PlayOverridingAnimation(AnimationClipSelection animation, float fadeDuration, bool stopOnFinish, Action onStop = null, AvatarMask mask = null)
        {
            // Returns false and changes nothing when the avatar has no clip for this selection.
            var animationClip = animation.GetClip(avatar);
            if (animationClip == null)
            {
                Debug.LogWarning("Could not find overriding clip");
                return false;
            }

            if (overridingState == null)
                overridingState = new ClipState(animationClip);
            else
                overridingState.Clip = animationClip;

            animancer.Layers[overrideLayerIndex].Play(overridingState);
            animancer.Layers[overrideLayerIndex].StartFade(1, fadeDuration);
            // A null mask removes any mask left on the override layer by an earlier call.
            animancer.Layers[overrideLayerIndex].SetMask(mask);
            // This clip replaces a spawn clip too, whose cleared end handler no longer ends it.
            overridingState.Events.OnEnd = null;
            IsPlayingSpawnAnimation = false;
            if (stopOnFinish)
            {
                // Handlers added to OnEnd on earlier calls are cleared above, so only this
                // override's onStop runs when its clip ends.
                overridingState.Events.OnEnd += () =>
                {
                    StopOverridingAnimation(fadeDuration);
                    onStop?.Invoke();
                };
            }

            return true;
        }

        public void StopOverridingAnimation(float fadeSpeed, AnimationClipSelection animation)
        {
            // Stops only when the override state is playing the clip this selection gives for the
            // current avatar.
            if (overridingState != null && overridingState.Clip == animation.GetClip(avatar))
                animancer.Layers[overrideLayerIndex].StartFade(0, fadeSpeed);
        }

        public void StopOverridingAnimation(float fadeSpeed)
        {
            if (overridingState != null)
                animancer.Layers[overrideLayerIndex].StartFade(0, fadeSpeed);
        }

        /// <summary>
        /// Show the character avatar, both cinematic mode and regular.
        /// </summary>
        public void Show()
        {
            animator.fireEvents = true;
            OnAvatarChange();
        }

        /// <summary>
        /// Hide the character avatar in both cinematic mode and 3rd person, disables animation callbacks from running.
        /// </summary>
        public void Hide()
        {
            // With fireEvents off, clip events no longer reach Event and the other handlers here.
            animator.fireEvents = false;
        }

        public void Rebind()
        {
            animator.Rebind();
            // Advancing the Animator by one frame right after Rebind applies a pose before the
            // hand handler refreshes its values.
            animator.Update(Time.deltaTime);
            if(GetCurrentHandler() != null)
                GetCurrentHandler().UpdateValues();
        }

        /// <summary>
        /// Sends the character's current dead, crouch, swim, climb, stun and rest flags to the
        /// controllers, e.g. after an avatar change. The climb-up flag is always set to false.
        /// </summary>
        public void ForceUpdateValues()
        {
            BaseControllerState.Playable.SetBool(GetCachedHash("dead"), character.Dead);
            var hand = GetCurrentHandler();
            hand?.ControllerState?.Playable.SetBool(GetCachedHash("dead"), character.Dead);
            OnCrouchStateChange(character.IsCrouching);
            OnSwimStateChange(character.IsSwimming);
            OnClimbStateChange(character.IsClimbing, false);
            OnStunStateChange(character.IsStunned);
            OnRestStateChange(character.IsResting);
        }

        private void OnStunStateChange(bool stunned)
        {
            SetBoolProperty("stunned", stunned);
        }

        private void OnSwimStateChange(bool swimming)
        {
            SetBoolProperty("swimming", swimming);
        }

        private void OnCowerStateChange(bool cowering)
        {
            SetBoolProperty("cowering", cowering);
        }

        private void OnClimbStateChange(bool climbing, bool climbUp)
        {
            SetBoolProperty("climbing", climbing);
            SetBoolProperty("climbup", climbUp);
        }

        private void OnCrouchStateChange(bool crouching)
        {
            SetBoolProperty("crouching", crouching);
        }

        private void OnRestStateChange(bool resting)
        {
            BaseControllerState.Playable.SetBool(GetCachedHash("resting"), resting);
            var hand = GetCurrentHandler();
            hand?.ControllerState?.Playable.SetBool(GetCachedHash("resting"), resting);
        }

        public void OnAvatarChange()
        {
            ForceUpdateValues();
            if(GetCurrentHandler() != null)
                GetCurrentHandler().OnAvatarChange();            
        }

        public void Play()
        {
            // When an override state exists, only the override is played and the base controller
            // is left as it is.
            if(overridingState != null)
            {
                overridingState.Play();
                return;
            }
            BaseControllerState.Play();
        }

        public void OnDeath(DamageContext context)
        {
            // Root motion is switched on so the death animation can move the body.
            animator.applyRootMotion = true;
            if(GetCurrentHandler() != null)
                GetCurrentHandler().OnDeath();
            // Jumping and falling are cleared before dead is set, so the base controller is not
            // held in an airborne state. These go to the base controller only.
            BaseControllerState.Playable.SetBool(GetCachedHash("jumping"), false);
            BaseControllerState.Playable.SetBool(GetCachedHash("falling"), false);
            BaseControllerState.Playable.SetBool(GetCachedHash("dead"), true);
            if(overridingState != null && overridingState.IsPlaying)
            {
                overridingState.Stop();
                // Setting weight to 0 as well as stopping means the override cannot keep covering
                // the death pose.
                overridingState.SetWeight(0);
            }
        }

        public void PlayBasicAttackAnim(float id)
        {
            if (character.Dead)
                return;
            BaseControllerState.Playable.SetTrigger(GetCachedHash("basic_attacking"));
            // The trigger and attack id go to the base controller only, not to the hand
            // controller.
            BaseControllerState.Playable.SetFloat(GetCachedHash("basic_attack_id"), id);
        }

        public void OnDamage()
        {
            if (character.Dead)
                return;
            BaseControllerState.Playable.SetTrigger(GetCachedHash("flinch"));
            var hand = GetCurrentHandler();
            hand?.ControllerState?.Playable.SetTrigger(GetCachedHash("flinch"));
        }

        private Vector3 smoothingVelocity;
        private Vector3 animMovement;

        private void FixedUpdate()
        {
            if (character == null)
                return;
            if (character.Dead)
                return;
            // Velocity is smoothed in FixedUpdate, so how smooth it is depends on the physics step
            // and not the frame rate.
            UpdateVelocity();
        }

        private Vector3 GetSmartVelocity()
        {
            Vector3 velocity = transform.InverseTransformDirection(character.Navigator?.Velocity ?? Vector3.zero);
            float dirVelocityModifier = 1;
            // Moving backward beyond the threshold flips the value negative, and the next check
            // sets it to 0 when both axes are inside the threshold.
            if (velocity.z < -velocityMovementCheck)
                dirVelocityModifier = -1;
            if (velocity.z >= -velocityMovementCheck && velocity.z <= velocityMovementCheck && velocity.x >= -velocityMovementCheck && velocity.x <= velocityMovementCheck)
                dirVelocityModifier = 0;
            // Sprinting gives 2 and anything else gives 1, so the result is always -2, -1, 0, 1 or
            // 2. For example, sprinting backward gives -2.
            float currentVelocity = (character.IsSprintingAndAllowedTo ? 2 : character.IsRunning ? 1 : 1) * dirVelocityModifier;
            return new Vector3(0, 0, currentVelocity);
        }

        private void UpdateVelocity()
        {
            Vector3 newVelocity = Vector3.zero;
            // While jumping, the target is zero, so forward velocity eases back toward 0 in the
            // air.
            if (!isJumping)
            {
                 newVelocity = GetSmartVelocity();
            }
            animMovement = Vector3.SmoothDamp(animMovement, newVelocity, ref smoothingVelocity, velocitySmooth);
            SetFloatProperty("forwardvelocity", animMovement.z);
        }

        private void Update()
        {
            if (character == null)
                return;

            var playerChar = avatar.TryGetCharacter() as PlayerCharacter;
            if(playerChar != null)
            {
                // Every frame, a player's base controller is checked against the camera mode, so
                // switching to or from first person swaps it without rebuilding the state.
                var baseController = playerChar.cameraController.firstPerson ? playerChar.firstPersonController : playerChar.characterData.Race.animator.Get();
                if(baseControllerState.Controller != baseController)
                    baseControllerState.Controller = baseController;
            }

            if (character.Dead)
                return;

            if (character.Navigator == null)
                return;

            var newVelocity = character.Navigator.Velocity;
            // Jumping starts on upward speed above 0.1 while not grounded. It ends only on landing
            // or when the character turns off jump and fall animations.
            if (newVelocity.y > 0.1f && !isJumping && !character.Navigator.IsGrounded && character.EnableJumpingAndFallingAnims())
            {
                isJumping = true;
            }
            else if (isJumping)
            {
                if (character.Navigator.IsGrounded || !character.EnableJumpingAndFallingAnims())
                {
                    isJumping = false;
                }
            }

            // Falling uses the same rules as jumping, with downward speed below -0.1.
            if (newVelocity.y < -0.1f && !isFalling && !character.Navigator.IsGrounded && character.EnableJumpingAndFallingAnims())
            {
                isFalling = true;
            }
            else if (isFalling)
            {
                if (character.Navigator.IsGrounded || !character.EnableJumpingAndFallingAnims())
                {
                    isFalling = false;
                }
            }
        }

        public HandStateHandler GetCurrentHandler()
        {
            // Only a PrimaryHandItem in the weapon slot has a hand state handler. Anything else
            // there counts as no handler.
            var item = character.equippedItems.GetItem(ItemSlotType.Weapon) as PrimaryHandItem;
            if (item != null)
                return item.stateHandler;
            return null;
        }

        /// <summary>
        /// Called by Unity's animator engine as playback hits an animation event in a clip
        /// </summary>
        /// <param name="animEvent">an event with input values</param>
        /// <remarks>
        /// Will play anything from the list of implemented functions inside this script.
        /// Is sent to the <see cref="HandStateHandler"/>.
        /// Supports IAnimationEventAsset objects that are  <see cref="AnimationEventAsset"/> . object with an optional a float and an int.
        /// Each animation clip can use a different asset, use the int to give additional control, such as played sound effect variation 
        /// or selecting an entry from a table.
        /// </remarks>
        public void Event(AnimationEvent animEvent)
        {
            // Events from clips with zero blend weight are dropped, so clips that are fading out
            // or blended away fire nothing.
            if (animEvent.animatorClipInfo.weight == 0)
                return;
            // New and prefered event system following Unity's recommendations
            if (animEvent.objectReferenceParameter is IAnimationEventAsset)
            {
                ((IAnimationEventAsset) animEvent.objectReferenceParameter).TriggerEvent(character);
                return;
            }

            // Depreciated support for older animation clips
            var smartAnimEvent = SmartAnimationEvent.BuildSmartEvent(animEvent);
            // Legacy events are matched on their id string. Anything unmatched goes to the current
            // hand handler if there is one.
            if (smartAnimEvent.eventID == "footstep")
            {
                if(!legacyFootstepMode) return;
                if(!FootstepPasses(animEvent)) return;
                // Legacy footsteps also need a clip weight above 0.1, so two blended walk clips do
                // not both play a step.
                if(animEvent.animatorClipInfo.weight <= 0.1f) return;
                character.PlayFootstep();
                return;
            }

            if (smartAnimEvent.eventID == "play_audio")
            {
                PlayAudio(animEvent.objectReferenceParameter as RaltadexAudioAsset, animEvent.animatorClipInfo.weight);
                return;
            }

            if (smartAnimEvent.eventID == "shake")
            {
                // Legacy shake events are not checked against the 0.05 weight limit that the
                // public Shake overload uses.
                Shake(animEvent.objectReferenceParameter as CameraShakeSetting, animEvent.floatParameter);
                return;
            }

            if (GetCurrentHandler() != null)
                GetCurrentHandler().OnEvent(smartAnimEvent);
        }

        /// <summary>
        /// Returns true if this footstep event matches. If the footstep event type doesn't match the feet's speed, the event should be ignored.
        /// </summary>
        private bool FootstepPasses(AnimationEvent animEvent)
        {
            // The intParameter is compared with the rounded speed tier: 1 for walk, 2 for sprint.
            // Backward movement gives a negative tier that no positive mode can match.
            int curRun = (int)Mathf.Round(GetSmartVelocity().z);
            var footStepMode = animEvent.intParameter;
            if (footStepMode == 0)
            {
                if(Application.isEditor)
                    Debug.LogWarning("Footstep event must have an integer value that controls its target speed.1 = walk, 2 = run (" + animEvent.animatorClipInfo.clip.name + ")");
                // A footstep event with mode 0 always passes, so older unmarked clips still make
                // sound.
                return true;
            }            
            if(footStepMode != curRun) 
                return false;
            return true;
        }

        public void PropEvent(AnimationEvent animEvent)
        {
            if (character.Overrider != null)
            {
                character.Overrider.OnPropEvent(animEvent.stringParameter);
            }
        }

        public void VFXEvent(AnimationEvent animEvent)
        {
            if (character.Overrider != null)
            {
                character.Overrider.OnVFXEvent(animEvent.stringParameter);
            }
        }

        /// <summary>
        /// Shake the camera, should use an object with a <see cref="CameraShakeSetting"/>.
        /// <remarks>
        /// If a <see cref="CameraShakeSetting"/> is not provided as an object the float value in the animation event will be used instead as the
        /// same power value for all axes.
        /// </remarks>
        /// </summary>
        /// <param name="animEvent">an animation event containing the required parameters</param>
        public void Shake(AnimationEvent animEvent)
        {
            if (animEvent.animatorClipInfo.weight < 0.05f)
                return;
            Shake(animEvent.objectReferenceParameter as CameraShakeSetting, animEvent.floatParameter);
        }

        private void Shake(CameraShakeSetting setting, float simpleValue)
        {
            if (setting == null)
            {
                // Without a setting, the float value is used as the strength on all three axes,
                // with fixed timings of 0.1.
                CameraShakePoint.ShakeAtPoint(transform.position, simpleValue, simpleValue, simpleValue, 0.1f, 0.1f);
                return;
            }

            setting.ShakeAtPoint(transform.position, transform.forward);
        }

        /// <summary>
        /// Play a footstep sound which is controlled by the <see cref="RaltadexAudioSettings"/>, the footstep event's integer value should be set to the desired speed before using.
        /// </summary>		
        public void OnFootstep(AnimationEvent animEvent)
        {
            if (!FootstepPasses(animEvent))
                return;
            character.PlayFootstep();
        }

        /// <summary>
        /// OnPlaySoundModern function: because the old animations had public void(int) this was needed which is confusing
        /// Please try to use modern syntax from now on and make this go away
        /// </summary>
        public void PlaySound(AnimationEvent animEvent)
        {
            PlayAudio(animEvent);
        }

        /// <summary>
        /// Play an audio asset, using an object with a <see cref="RaltadexAudioAsset"/>.
        /// </summary>
        /// <param name="animEvent">an animation event containing the required parameters</param>
        public void PlayAudio(AnimationEvent animEvent)
        {
            var asset = animEvent.objectReferenceParameter as RaltadexAudioAsset;
            if (asset == null)
            {
                Debug.LogError("PlayAudio function requires an RaltadexAudioAsset object as a parameter");
                return;
            }
            // The clip's blend weight is passed on as the playback volume, so a half-blended clip
            // plays at half volume.
            float volume = animEvent.animatorClipInfo.weight;
            PlayAudio(asset, volume);
        }

        private void PlayAudio(RaltadexAudioAsset asset, float volume)
        {
            // Sounds are skipped when the weight is 0.05 or less, and while the character is dead.
            if (volume <= 0.05f)
                return;
            if (character.Dead)
                return;
            asset.PlayAtPoint(transform.position, volume, MixerGroup.sfx);
        }

        public void PlayAudioList(AnimationEvent animEvent)
        {
            if (animEvent.objectReferenceParameter == null)
                return;
            var asset = animEvent.objectReferenceParameter as RaltadexAudioClipList;
            if (asset == null)
            {
                Debug.LogError("PlayAudioList function requires an RaltadexAudioClipList object as a parameter");
                return;
            }
            float volume = animEvent.animatorClipInfo.weight;
            if (volume <= 0.05f)
                return;
            SoundManager.PlayAudioAtPoint(asset.audioClips, transform.position, MixerGroup.sfx, volume);
        }

        private void OnAnimatorMove()
        {
            if (character != null)
            {
                // Root motion is applied only when there is a position change, so a rotation-only
                // frame does not turn the character.
                if (animator.deltaPosition != Vector3.zero)
                {
                    // Root motion moves the character's transform and not the rig, so the rig
                    // stays where it is relative to the character.
                    character.transform.position = character.transform.position + animator.deltaPosition; // Moves the character by the animator
                    character.transform.rotation = character.transform.rotation * animator.deltaRotation; // Rotates the character by the animator
                }
            }
        }
    }
}
