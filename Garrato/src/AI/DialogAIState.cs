/*
 * While a character is in dialog, this state turns its head, and usually its body, toward a target
 * each frame and sets a facial expression. The target is the character stored under
 * "CustomLookAtTarget", or the player when that key is absent. The expression comes from the
 * relationship with that target unless "CustomExpression" overrides it. Entering saves navigation
 * state with the stack paused. Leaving normally removes the three per-dialog blackboard keys and
 * restores navigation.
 */
using Garrato.Avatar;
using Animancer;
using UnityEngine;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/States/Dialog Stack")]
    [System.Serializable]
    public class DialogAIState : AIState
    {
        /// <summary>
        /// Turn speed passed to TurnTowardsTarget in both target branches of Update.
        /// </summary>
        [SerializeField]
        private float dialogRotateSpeed = 2f;

        public override void DrawStateGizmos()
        {
            Drawing.Draw.ingame.Label2D(Character.EyePosition, "Dialog", Color.cyan);
        }

        public override void Update()
        {
            // "HeadLookAtMode" must already be on the blackboard; the idle state sets a default on
            // entry.
            CharacterAvatar.LookAtMode lookAtMode = Blackboard.GetValue<CharacterAvatar.LookAtMode>("HeadLookAtMode");
            bool hasCustomExpression = Blackboard.ContainsVariable("CustomExpression");
            if (hasCustomExpression)
            {
                // Applied every frame before the target branches, which then skip their
                // relationship-based expression.
                Character.avatar.SetExpression(Blackboard.GetValue<ExpressionAnimator.Expression>("CustomExpression"));
            }
            bool isOverriding = Character.IsOverriding;
            // When an override is active but Overrider is null, GetValueOrDefault yields the
            // look-at enum's zero value.
            if (isOverriding)
            {
                // An active overrider supplies the look mode and also suppresses body rotation
                // below.
                lookAtMode = (Character.Overrider?.DialogLookAtMode).GetValueOrDefault();
            }
            if (Blackboard.ContainsVariable("CustomLookAtTarget"))
            {
                CharacterBase lookAtTarget = Blackboard.GetValue<CharacterBase>("CustomLookAtTarget");
                // A key holding null makes the frame skip head look, rotation and expression
                // entirely, with no fallback to the player.
                if (lookAtTarget != null)
                {
                    // A missing "DisableDialogRotation" key means rotate; only a stored true
                    // suppresses turning.
                    if (!isOverriding && (!Blackboard.ContainsVariable<bool>("DisableDialogRotation") || !Blackboard.GetValue<bool>("DisableDialogRotation")))
                    {
                        CharacterAIUtility.TurnTowardsTarget(Character, lookAtTarget.transform.position, dialogRotateSpeed, 0.1f);
                    }
                    Character.SetHeadLookat(lookAtMode, lookAtTarget.EyePosition);
                    if (!hasCustomExpression)
                    {
                        Character.avatar.SetExpression(GetExpressionWith(lookAtTarget));
                    }
                }
            }
            else
            {
                Character.SetHeadLookat(lookAtMode, PlayerCharacter.instance.EyePosition);
                if (!isOverriding && (!Blackboard.ContainsVariable<bool>("DisableDialogRotation") || !Blackboard.GetValue<bool>("DisableDialogRotation")))
                {
                    CharacterAIUtility.TurnTowardsTarget(Character, PlayerCharacter.instance.transform.position, dialogRotateSpeed, 0.1f);
                }
                if (!hasCustomExpression)
                {
                    Character.avatar.SetExpression(GetExpressionWith(PlayerCharacter.instance));
                }
            }
        }

        public override void OnEnter()
        {
            // Navigation is saved on entry and restored on leave; both calls must stay paired.
            Character.aiController.SaveNavigationState(pauseStack: true);
        }

        public override void OnLeave(bool destroyed)
        {
            if (!destroyed)
            {
                // Removed so the next dialog starts without the previous target, expression or
                // rotation flag; on destroy they are left as they are.
                Blackboard.RemoveVariable("CustomLookAtTarget");
                Blackboard.RemoveVariable("CustomExpression");
                Blackboard.RemoveVariable("DisableDialogRotation");
                Character.aiController.LoadNavigationState(unPauseStack: true);
            }
        }

        /// <summary>
        /// Same thresholds as the idle state's helper, so expressions stay consistent when
        /// switching between the two states.
        /// </summary>
        private ExpressionAnimator.Expression GetExpressionWith(CharacterBase character)
        {
            // Above 2 is happy, above 0 pleasant, above -1 idle, otherwise dislike; e.g. 0 gives
            // idle and -1 gives dislike.
            float relationship = Character.Relationships.CalculateRelationship(character);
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
    }
}
