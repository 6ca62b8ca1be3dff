/*
 * Plays an emote toward the current target. While the target stays inside a race-scaled distance
 * band, the NPC stops moving, turns to the target and optionally looks at it. After startDelay it
 * plays the animation, fires the visual effect and completes after playTime. Leaving the band
 * cancels the attack, and the owner's death completes it.
 */
using System;
using Garrato.AI;
using Garrato.Avatar;
using UnityEngine;
namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Emote Attack")]
    public class EmoteAttack : CharacterAttack
    {
        public float lookAtDistance = 10;
        public float startDelay;
        public float playTime;
        public float customAnimationFade = 0.1f;
        public AnimationClipSelection customAnimation;
        public float rotateSpeed;
        public float maxPlayDistance;
        public float minPlayDistance;
        public bool enableLookat;
        public float costMultiplier = 1;
        public VisualEffect visualEffect;
        public float visualEffectDelay;
        public bool applyDistanceScalingToCost;

        private bool hasStartedAttack;
        private bool hasPlayedAnimation;
        private float startTime;
        /// <summary>
        /// Race aiScale read in Init; Update multiplies the play-distance band by it, but GetCost
        /// does not.
        /// </summary>
        private float aiScale;
        private bool triggeredVisualEffect;

        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);
            owner.DisableHeadLookat();
            aiScale = owner.characterData.Race.aiScale.Get();
        }

        public override void Update()
        {
            if (!owner.Alive)
            {
                OnAttackComplete();
                return;
            }
            // Distance is only read once targetCharacter is known to be non-null.
            if (targetCharacter == null)
            {
                owner.DisableHeadLookat();
                return;
            }
            float dist = Vector3.Distance(targetCharacter.transform.position, owner.transform.position);
            // e.g. maxPlayDistance 8 with aiScale 1.5 cancels only beyond 12 units.
            bool isTooFar = dist > maxPlayDistance * aiScale;
            bool isTooClose = dist < minPlayDistance * aiScale;
            if (isTooFar || isTooClose)
            {
                CancelAttack();
                return;
            }
            // lookAtDistance is not scaled by aiScale.
            if (enableLookat && targetCharacter != null && dist < lookAtDistance && !owner.IsStunned)
            {
                owner.SetHeadLookat(CharacterAvatar.LookAtMode.head, targetCharacter.EyePosition);
            }
            else
            {
                owner.DisableHeadLookat();
            }
            if (owner.Navigator != null)
            {
                owner.Navigator.IsStopped = true;
            }
            CharacterAIUtility.TurnTowardsTarget(owner, targetCharacter.transform.position, rotateSpeed, 0.1f);
            // The first frame with a valid target only records startTime, so startDelay counts
            // from then and not from Init.
            if (!hasStartedAttack)
            {
                hasStartedAttack = true;
                startTime = Time.time;
                return;
            }
            if (startTime + startDelay < Time.time)
            {
                // The animation starts on the first frame after startDelay and is skipped without
                // a clip; later frames handle the effect and completion.
                if (!hasPlayedAnimation)
                {
                    hasPlayedAnimation = true;
                    if (customAnimation.GetClip(owner.avatar) != null)
                    {
                        owner.animator.PlayOverridingAnimation(customAnimation, customAnimationFade, false, null, null, customAnimation.GetMask(owner.avatar));
                    }
                }
                else
                {
                    // This runs only from the frame after the animation starts, so a
                    // visualEffectDelay of 0 still fires one frame later.
                    if (startTime + startDelay + visualEffectDelay < Time.time && !triggeredVisualEffect)
                    {
                        triggeredVisualEffect = true;
                        visualEffect.PlayEffect(owner.transform.position, null);
                    }
                    // playTime is measured from the end of startDelay; e.g. startDelay 1 and
                    // playTime 2 complete just after 3 s.
                    if (startTime + startDelay + playTime < Time.time)
                    {
                        OnAttackComplete();
                    }
                }
            }
        }

        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            float dist = Vector3.Distance(target.transform.position, npc.transform.position);
            // Uses unscaled distances, unlike Update.
            if (dist < minPlayDistance || dist > maxPlayDistance)
            {
                return -1;
            }
            if (applyDistanceScalingToCost)
                return dist / costMultiplier;
            return costMultiplier;
        }

        protected override void OnAttackComplete()
        {
            // Releases any head look-at that Update set before the base completion runs.
            owner.DisableHeadLookat();
            base.OnAttackComplete();
        }
    }
}
