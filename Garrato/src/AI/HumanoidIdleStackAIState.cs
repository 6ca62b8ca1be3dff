/*
 * Runs a humanoid NPC's idle behaviour. Entering marks the character idle, sheathes hand items,
 * starts walking, seeds blackboard defaults, subscribes to dialog and targetter events, and swaps
 * the enemy visibility requirement. Each frame it runs the idle stack and mirrors "DisableDialog"
 * into IsBusy. It also periodically decides whether to greet the nearby player, plays idle voice
 * lines between those checks, and faces the greeting partner. StartGreet saves navigation state
 * and halts the navigator, while StopGreet restores that state with the same pause flag. A new
 * target writes the "detected" keys that other states read.
 */
using Garrato.Avatar;
using Animancer;
using RG.ImGui;
using UnityEngine;
using UnityEngine.AI;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/States/Humanoid Idle Stack")]
    [System.Serializable]
    public class HumanoidIdleStackAIState : IdleStackAIState
    {
        [Header("Idle Voice")]
        [SerializeField]
        private float idleVoiceDelay = 10f;

        [Header("Vision")]
        [SerializeField]
        private float enemyVisionRequirement = 0.2f;

        [Header("Greeting")]
        [SerializeField]
        private float greetingRotateSpeed = 3f;

        /// <summary>
        /// Pause flag passed to both SaveNavigationState and LoadNavigationState.
        /// </summary>
        [SerializeField]
        private bool greetingPausesStack = true;

        [SerializeField]
        private float greetingDelay = 3f;

        /// <summary>
        /// Compared against Random.Range(0, 1), so 1 always passes, 0 never does, and 0.5 passes
        /// about half the checks.
        /// </summary>
        [SerializeField]
        private float greetingProbability = 1f;

        /// <summary>
        /// Used twice: the player must be within this distance to be greeted, and the head only
        /// tracks the partner while within it.
        /// </summary>
        [SerializeField]
        private float greetingRange = 3f;

        [SerializeField]
        private float greetingFocusDelay = 2f;

        [SerializeField]
        private float greetingRepeatDelay = 15f;

        /// <summary>
        /// Non-null means a greeting is in progress; StartGreet only ever sets it to the player.
        /// </summary>
        private CharacterBase greetingPartner;

        /// <summary>
        /// Starting at -1 lets the first check run once Time.time exceeds greetingDelay - 1, e.g.
        /// after 2 seconds with a delay of 3.
        /// </summary>
        private float checkGreetingDelayTime = -1f;

        /// <summary>
        /// Starting at -1 allows the first greeting once Time.time exceeds 14 with a repeat delay
        /// of 15.
        /// </summary>
        private float lastGreeting = -1f;

        private float originalVisionRequirement;

        /// <summary>
        /// -1 marks the timer as not started; Update sets it on its first frame without a greeting
        /// check.
        /// </summary>
        private float idleVoiceTime = -1f;

        /// <summary>
        /// Fixed-size buffer sized to the game's maximum character count.
        /// </summary>
        private CharacterBase[] charBuffer = new CharacterBase[GarratoGame.maxCharacters];

        public override void OnEnter()
        {
            base.OnEnter();
            base.Character.isIdle = true;
            // Only a starting value; Update overwrites IsBusy every frame from "DisableDialog".
            base.Character.IsBusy = false;
            base.Character.ForceSheathAllHandItems();
            base.Character.StartWalk();
            base.Character.avatar.SetExpression(ExpressionAnimator.Expression.idle);
            base.Character.OnDialogStart += CharacterOwner_OnDialogStart;
            base.Character.OnDialogEnd += CharacterOwner_OnDialogEnd;
            // Defaults are only written when missing, so values set by other states survive
            // re-entry.
            if (!base.Blackboard.ContainsVariable<bool>("DisableDialog"))
            {
                base.Blackboard.SetValue("DisableDialog", value: false);
            }
            if (!base.Blackboard.ContainsVariable<bool>("DisableGreeting"))
            {
                base.Blackboard.SetValue("DisableGreeting", value: false);
            }
            if (!base.Blackboard.ContainsVariable<bool>("DisableIdleRotation"))
            {
                base.Blackboard.SetValue("DisableIdleRotation", value: false);
            }
            if (!base.Blackboard.ContainsVariable<CharacterAvatar.LookAtMode>("HeadLookAtMode"))
            {
                base.Blackboard.SetValue("HeadLookAtMode", CharacterAvatar.LookAtMode.upperbody);
            }
            // The handler reacts only to a non-null new target, so losing a target leaves the
            // detected keys unchanged.
            base.Character.aiController.Targetter.OnTargetChange += OnTargetterValueChange;
            // Visibility requirement is swapped while idle; the original is restored on leave only
            // if nothing else changed it meanwhile.
            originalVisionRequirement = base.Character.aiController.Targetter.enemyVisibilityRequirement;
            base.Character.aiController.Targetter.enemyVisibilityRequirement = enemyVisionRequirement;
        }

        public override void OnLeave(bool destroyed)
        {
            base.OnLeave(destroyed);
            if (destroyed)
            {
                return;
            }
            base.Character.OnDialogStart -= CharacterOwner_OnDialogStart;
            base.Character.OnDialogEnd -= CharacterOwner_OnDialogEnd;
            base.Character.DisableHeadLookat();
            base.Character.isIdle = false;
            base.Character.aiController.Targetter.OnTargetChange -= OnTargetterValueChange;
            if (base.Character.aiController.Targetter.enemyVisibilityRequirement == enemyVisionRequirement)
            {
                base.Character.aiController.Targetter.enemyVisibilityRequirement = originalVisionRequirement;
            }
        }

        private void OnTargetterValueChange(CharacterBase newTarget, CharacterBase oldTarget)
        {
            if (newTarget != null)
            {
                Debug.Log("Enemy Seen");
                base.Blackboard.SetValue("detected", value: true);
                base.Blackboard.SetValue("detectedPosition", newTarget.transform.position);
                base.Blackboard.SetValue("detectedSecretCharacter", newTarget);
            }
        }

        public override void DrawStateGizmos()
        {
            Drawing.Draw.Label2D(Character.EyePosition, "Idle", Color.green);
        }

        public override void DrawDearDebugger()
        {
            base.DrawDearDebugger();
            global::ImGuiNET.ImGui.Text("Greeting:" + ((greetingPartner != null) ? greetingPartner.characterData.CharName : "None"));
        }

        private ExpressionAnimator.Expression GetExpressionWith(CharacterBase character)
        {
            float relationship = base.Character.Relationships.CalculateRelationship(character);
            if (relationship > 2f)
            {
                return ExpressionAnimator.Expression.happy;
            }
            if (relationship > 0f)
            {
                return ExpressionAnimator.Expression.pleasant;
            }
            if (relationship > -1f)
            {
                return ExpressionAnimator.Expression.idle;
            }
            return ExpressionAnimator.Expression.dislike;
        }

        public override void Update()
        {
            Manager.IdleStack?.Update();
            // Relies on OnEnter having seeded "DisableDialog", so the key is always present here.
            base.Character.IsBusy = Blackboard.GetValue<bool>("DisableDialog");
            // Greeting is re-evaluated once every greetingDelay seconds; the idle voice timer only
            // advances on frames without that check.
            if (Time.time > checkGreetingDelayTime + greetingDelay)
            {
                checkGreetingDelayTime = Time.time;
                // Short-circuit order: the random roll first, then the blackboard flag, and only
                // then the expensive sight check inside CheckGreetPlayer.
                bool shouldGreet = Random.Range(0f, 1f) < greetingProbability && !Blackboard.GetValue<bool>("DisableGreeting") && CheckGreetPlayer();
                if (shouldGreet && greetingPartner == null)
                {
                    // A new greeting needs greetingRepeatDelay seconds since the last one, and
                    // dialog start also resets that clock.
                    if (Time.time > lastGreeting + greetingRepeatDelay)
                    {
                        StartGreet(false);
                    }
                }
                else if (!shouldGreet && greetingPartner != null)
                {
                    // Any failed evaluation ends an active greeting, including a failed random
                    // roll when greetingProbability is below 1.
                    StopGreet();
                }
            }
            else
            {
                if (idleVoiceTime == -1f)
                {
                    idleVoiceTime = Time.time;
                }
                // E.g. with a delay of 10, a voice line plays on the first frame more than 10
                // seconds after the timer started, then the timer restarts.
                if (Time.time > idleVoiceTime + idleVoiceDelay)
                {
                    base.Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.idle);
                    idleVoiceTime = Time.time;
                }
            }
            // The body only turns for greetingFocusDelay seconds after a greeting begins; head
            // look continues while within range.
            if (greetingPartner != null && !Blackboard.GetValue<bool>("DisableIdleRotation") && Time.time < lastGreeting + greetingFocusDelay)
            {
                CharacterAIUtility.TurnTowardsTarget(base.Character, greetingPartner.transform.position, greetingRotateSpeed, 0.1f);
            }
            // Returns with no head look when there is no partner or the partner is out of greeting
            // range.
            if (!(greetingPartner != null) || !(Vector3.Distance(greetingPartner.transform.position, base.Character.transform.position) < greetingRange))
            {
                return;
            }
            // Read each frame, so changes to "HeadLookAtMode" take effect immediately.
            CharacterAvatar.LookAtMode lookAtMode = Blackboard.GetValue<CharacterAvatar.LookAtMode>("HeadLookAtMode");
            base.Character.SetHeadLookat(lookAtMode, greetingPartner.EyePosition);
        }

        private bool CheckGreetPlayer()
        {
            // Only the player is ever considered as a greeting partner.
            CharacterBase player = PlayerCharacter.instance;
            if (player == null)
            {
                return false;
            }
            if (Vector3.Distance(base.Character.transform.position, player.Transform.position) > greetingRange)
            {
                return false;
            }
            // An unseen player is only skipped when crouching; a standing player in range is
            // greeted even out of sight.
            if (!base.Character.sensorsController.CanSeeCharacterExpensive(player, false, 0.2f) && player.IsCrouching)
            {
                return false;
            }
            // Any negative relationship suppresses greeting; zero still greets.
            if (base.Character.Relationships.CalculateRelationship(player) < 0f)
            {
                return false;
            }
            return true;
        }

        private void StopGreet()
        {
            // Resets the expression and head look that StartGreet and Update set.
            base.Character.avatar.SetExpression(ExpressionAnimator.Expression.idle);
            base.Character.DisableHeadLookat();
            greetingPartner = null;
            // Must match the pause flag used in StartGreet so the saved navigation state is
            // restored the same way.
            Manager.LoadNavigationState(greetingPausesStack);
        }

        private void StartGreet(bool mute)
        {
            greetingPartner = PlayerCharacter.instance;
            lastGreeting = Time.time;
            Manager.SaveNavigationState(greetingPausesStack);
            // Unity's bool conversion skips a missing or destroyed navigator.
            if ((bool)base.Character.Navigator)
            {
                // Stopping movement and navigator rotation leaves facing to the TurnTowardsTarget
                // call in Update.
                base.Character.Navigator.IsStopped = true;
                base.Character.Navigator.UpdateRotation = false;
            }
            // The expression is chosen once from the relationship at greeting start, not every
            // frame.
            base.Character.avatar.SetExpression(GetExpressionWith(greetingPartner));
            if (!mute)
            {
                base.Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.greeting, true);
            }
        }

        private void CharacterOwner_OnDialogStart(CharacterBase talker)
        {
            // Dialog start restarts the repeat-delay clock, so no new greeting can begin for
            // greetingRepeatDelay seconds after talking starts.
            lastGreeting = Time.time;
        }

        /// <summary>
        /// Dialog end starts a silent greeting so the character keeps facing the player after
        /// talking.
        /// </summary>
        private void CharacterOwner_OnDialogEnd(CharacterBase talker)
        {
            // StartGreet also sets lastGreeting, so the body keeps turning toward the player for
            // greetingFocusDelay seconds after the dialog ends.
            StartGreet(true);
        }
    }
}
