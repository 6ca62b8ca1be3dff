/*
 * Keeps a non-player character asleep until the shared targetter picks someone, then wakes it and
 * writes detection data to the blackboard. Entry starts the sleep animation, sets the targetter to
 * be aware with this state's visibility threshold, and can zero gravity through a stats modifier.
 * A target change starts a wake coroutine that, after wakeDelay, fills the blackboard keys the
 * investigate state reads. OnLeave undoes the animation, targetter and gravity changes.
 */
using System;
using System.Collections;
using Garrato.Utility;
using UnityEngine;
using Garrato.Reflection;

namespace Garrato.AI
{
    [Serializable]
    [CreateAssetMenu(menuName = "Garrato/AI/States/Sleep")]
    public class SleepAIState : AIState
    {
        [SerializeField] private float enemyVisionRequirement = 0.2f;
        [SerializeField] private float wakeDelay = 1.0f;
        [SerializeField] private string sleepAnimBool = "isSleeping";
        [SerializeField] private bool disableGravity = false;

        private float originalVisionRequirement;
        private CharacterBase pendingWakeTarget;

        public override void OnEnter()
        {
            Character.aiController.Targetter.ClearTarget();
            Character.aiController.Targetter.OnTargetChange += OnTargetChange;
            originalVisionRequirement = Character.aiController.Targetter.enemyVisibilityRequirement;
            Character.aiController.Targetter.enemyVisibilityRequirement = enemyVisionRequirement;
            Character.aiController.Targetter.isAware = true;
            
            Character.avatar.characterAnimator.SetBoolProperty(sleepAnimBool, true);

            if (disableGravity)
            {
                // The modifier returns zero gravity while registered; OnLeave removes it again.
                Character.Stats.ModifyGravity.RegisterMod(ModifyGravity, -1);
            }
            
            Character.aiController.Targetter.RecalculateTarget();
        }

        private Vector3 ModifyGravity(Vector3 current)
        {
            if (disableGravity)
            {
                return Vector3.zero;
            }

            return current;
        }

        public override void OnLeave(bool destroyed)
        {
            pendingWakeTarget = null;
            // pendingWakeTarget is cleared before this check, so a wake coroutine that is still
            // waiting does nothing even when the state is destroyed.
            if (destroyed) return;
            
            Character.avatar.characterAnimator.SetBoolProperty(sleepAnimBool, false);
            Character.aiController.Targetter.OnTargetChange -= OnTargetChange;
            
            // Restored only if no other code changed the threshold while the character slept.
            if (Character.aiController.Targetter.enemyVisibilityRequirement == enemyVisionRequirement)
                Character.aiController.Targetter.enemyVisibilityRequirement = originalVisionRequirement;
            
            Character.aiController.Targetter.isAware = false;

            if (disableGravity)
            {
                Character.Stats.ModifyGravity.UnregisterMod(ModifyGravity);
            }
        }

        /// <summary>
        /// Runs on an external coroutine runner; after the delay it does nothing if this state was
        /// left, the target is gone, or a newer target took its place.
        /// </summary>
        private IEnumerator PrepareToLeave(CharacterBase newTarget)
        {
            // The sleep bool is cleared immediately, while the blackboard writes happen only after
            // wakeDelay seconds.
            Character.avatar.characterAnimator.SetBoolProperty(sleepAnimBool, false);
            yield return new WaitForSeconds(wakeDelay);
            if (newTarget == null || pendingWakeTarget != newTarget) yield break;
            pendingWakeTarget = null;
            Blackboard.SetValue("detected", true);
            Blackboard.SetValue("detectedPosition", newTarget.transform.position);
            // These are the keys InvestigateAIState reads on entry and while it moves.
            Blackboard.SetValue("detectedSecretCharacter", newTarget);
        }
        
        private void OnTargetChange(CharacterBase newTarget, CharacterBase oldTarget)
        {
            if (newTarget != null)
            {
                // Fires once per target change; several quick changes start several wake
                // coroutines, but only the one for the latest target acts.
                pendingWakeTarget = newTarget;
                CoroutineManager.RunExternalCoroutine(PrepareToLeave(newTarget));
            }
        }
    }
}
