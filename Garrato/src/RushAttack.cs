/*
 * Runs a charge attack for an NPC. Update first walks the owner until a sphere cast toward the
 * target is clear, then waits for the attack timer started in Init. Next it turns the owner to
 * face the target, records the target's position and direction, and plays the start animation.
 * After rushStartDelay it sends the owner to the recorded point and, once near it, onward along
 * the same direction to a wall or to maxRushDistance. The rush ends on a character hit (with
 * damage), after the stun delay following a wall hit, or on reaching the second destination.
 * OnAttackComplete undoes both the speed modifier registered in Init and the RichAI values changed
 * by CalculateDestination.
 */
using Garrato.AI;
using Garrato.Avatar;
using Pathfinding;
using System;
using UnityEngine;
using static Garrato.AI.CharacterAIUtility;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Rush Attack")]
    public class RushAttack : CharacterAttack
    {
        /// <summary>
        /// Distance window checked by GetCost; outside it the attack is rejected.
        /// </summary>
        [SerializeField] float minDistance;
        [SerializeField] float maxDistance = 20.0f;
        [SerializeField] float attackDelay;

        [SerializeField] float rushStartDelay;
        [SerializeField] float rushStartFade = 0.1f;

        [SerializeField] string hitWallBoolAnimParameter = "hitWall";
        [SerializeField] string rushFloatAnimParameter = "isRushing";
        /// <summary>
        /// sphereBone centres the damage sphere; sphereCastBone is the origin of the clear-line and
        /// wall casts.
        /// </summary>
        [SerializeField] string sphereBone;
        [SerializeField] float sphereRadius;
        [SerializeField] bool friendlyFire;
        [SerializeField] float sphereCastRadius = 1.0f;
        [SerializeField] float wallCheckAhead = 1.0f;
        [SerializeField] float rotateSpeed = 10.0f;
        /// <summary>
        /// Applied through ModifyBaseSpeed: a base speed of 3 becomes 6 with the default 2.
        /// </summary>
        [SerializeField] float rushSpeedMultiplier = 2.0f;
        [Tooltip("If navigation forces this angle or more, will stop rushing")]
        [SerializeField] float rushAngleCancelNavigation = 20.0f;
        [SerializeField] float hitWallStunDelay = 2.0f;


        [SerializeField] AIDamage aiDamage;
        [SerializeField] AnimationClipSelection rushStartAnimation;
        [SerializeField] string sphereCastBone;
        [Tooltip("Maximum distance character will rush before stopping")]
        [SerializeField] float maxRushDistance = 20.0f;

        /// <summary>
        /// Layers treated as solid by every cast in this class.
        /// </summary>
        [SerializeField] LayerMask solidSurfaceMask;

        [SerializeField] AIVisual onHitSurfaceVisual;
        [SerializeField] AIVisual onHitCharacterVisual;

        [SerializeField] bool doPathCalc;
        [SerializeField] float rushRotationSpeed;

        [SerializeField] float baseCost;
        [SerializeField] float noLOSCost;

        Timer attackTimer;
        Timer rushStartTimer;
        Timer hitWallTimer;

        bool startedAnimation;
        bool startedRush;
        bool gotToFirstTarget;
        bool hasFoundStartingPoint;
        bool hasHitWall;

        Vector3 rushDirection;

        Vector3 rushTargetPoint;

        /// <summary>
        /// Navigator settings saved by the first CalculateDestination call and written back in
        /// OnAttackComplete.
        /// </summary>
        float originalRotationSpeed;
        float originalSlowdownSpeed;
        bool originalSlowWhenNotFacingTarget;

        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);

            // attackDelay counts from Init, so time spent approaching counts toward it.
            attackTimer = Timer.Register(attackDelay, null, null, false, false, null);

            // The speed boost is active from Init, during the approach as well, until
            // OnAttackComplete removes it.
            owner.Stats.ModifyBaseSpeed.RegisterMod(ModifyBaseSpeed);
        }

        protected override void OnAttackComplete()
        {
            owner.avatar.characterAnimator.SetFloatProperty(rushFloatAnimParameter, 0);
            owner.avatar.characterAnimator.SetBoolProperty(hitWallBoolAnimParameter, false);
            owner.Stats.ModifyBaseSpeed.UnregisterMod(ModifyBaseSpeed);

            // Every completion path in Update runs after the rush has begun, so the saved values
            // exist by then.
            if (owner.Navigator as RichAINavigator)
            {
                RichAI richAI = (owner.Navigator as RichAINavigator).RichAI;
                richAI.rotationSpeed = originalRotationSpeed;
                richAI.slowWhenNotFacingTarget = originalSlowWhenNotFacingTarget;
                richAI.slowdownTime = originalSlowdownSpeed;
            }

            base.OnAttackComplete();
        }

        float ModifyBaseSpeed(float val)
        {
            return val * rushSpeedMultiplier;
        }

        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            float dist = Vector3.Distance(npc.transform.position, target.transform.position);
            if (dist > maxDistance || dist < minDistance)
            {
                return -1.0f;
            }

            if (!CanDirectlyAttack(npc, target))
            {
                // A blocked line still yields noLOSCost rather than -1; Update walks toward the
                // target until the line clears.
                return noLOSCost;
            }

            return baseCost;
        }

        bool CanDirectlyAttack(NonPlayerCharacter npc, CharacterBase target)
        {
            float dist = Vector3.Distance(npc.transform.position, target.transform.position);

            Vector3 dir = (target.transform.position - npc.transform.position).normalized;

            // A missing bone logs an error and counts as blocked.
            Transform cast = npc.avatar.FindBone(sphereCastBone);
            if (cast == null)
            {
                Debug.LogError("Cannot find bone " + sphereCastBone + " for attack " + this.name);
                return false;
            }

            // Any solid hit along the full distance, within sphereCastRadius, blocks the direct
            // line.
            if (Physics.SphereCast(cast.transform.position, sphereCastRadius, dir, out RaycastHit hit, dist, solidSurfaceMask.value))
            {
                return false;
            }

            return true;
        }

        public override void Update()
        {
            if (!hasFoundStartingPoint)
            {
                // Once found, the starting point is not re-checked on later frames.
                if (CanDirectlyAttack(owner, targetCharacter))
                {
                    hasFoundStartingPoint = true;
                    owner.Navigator.IsStopped = true;
                }
                else
                {
                    owner.Navigator.SetDestination(targetCharacter.transform.position);
                    owner.Navigator.IsStopped = false;
                    return;
                }
            }

            if (!attackTimer.isCompleted)
            {
                return;
            }

            if (!startedAnimation)
            {
                if (!TurnTowardsTarget(owner, targetCharacter.transform.position, rotateSpeed, 1.0f))
                {
                    return;
                }

                // Captured once, so the rush heads for where the target stood, not where it later
                // moves.
                rushTargetPoint = targetCharacter.transform.position;
                rushDirection = (targetCharacter.transform.position - owner.transform.position).normalized;

                if (rushStartAnimation.GetClip(owner.avatar) != null)
                {
                    owner.animator.PlayOverridingAnimation(rushStartAnimation, rushStartFade);
                }

                startedAnimation = true;
            }

            // Created on the first frame after the animation starts, so rushStartDelay counts from
            // that frame.
            if (rushStartTimer == null)
            {
                rushStartTimer = Timer.Register(rushStartDelay, null, null, false, false, null);
            }

            if (!rushStartTimer.isCompleted)
            {
                return;
            }

            if (!startedRush)
            {
                owner.Voice.PlayVoice(CharacterVoices.CharacterVoice.attack, false);
                owner.avatar.characterAnimator.SetFloatProperty(rushFloatAnimParameter, 1);
                CalculateDestination(true);
                startedRush = true;
            }

            // After a wall hit the owner stands stunned until hitWallStunDelay passes, then the
            // attack ends.
            if (hasHitWall)
            {
                if (hitWallTimer.isCompleted)
                {
                    OnAttackComplete();
                }
                return;
            }

            // Damage is checked before the wall, so a character hit wins when both happen on the
            // same frame.
            if (DoDamage())
            {
                SpawnVisual(owner, onHitCharacterVisual);

                owner.Navigator.IsStopped = true;
                OnAttackComplete();
                return;
            }

            if (CheckHitWall())
            {
                owner.avatar.characterAnimator.SetBoolProperty(hitWallBoolAnimParameter, true);
                SpawnVisual(owner, onHitSurfaceVisual);

                owner.Navigator.IsStopped = true;
                hasHitWall = true;
                hitWallTimer = Timer.Register(hitWallStunDelay, null, null, false, false, null);

                return;
            }

            // This check runs before the leg switch below, so the frame that starts the second leg
            // cannot end on the first leg's remaining distance.
            if (owner.Navigator.RemainingDistance <= 0.2f && gotToFirstTarget)
            {
                owner.Navigator.IsStopped = true;
                OnAttackComplete();
                return;
            }

            // Within 0.5 of the recorded point, the rush is extended past it along rushDirection.
            if (!gotToFirstTarget && owner.Navigator.RemainingDistance <= 0.5f)
            {
                CalculateDestination(false);
                gotToFirstTarget = true;
            }
        }

        private bool CheckHitWall()
        {
            // Looks wallCheckAhead along the recorded direction, not along the owner's current
            // facing.
            if (Physics.Raycast(owner.avatar.FindBone(sphereCastBone).transform.position, rushDirection, out RaycastHit hit, wallCheckAhead, solidSurfaceMask.value))
            {
                return true;
            }

            return false;
        }

        private bool DoDamage()
        {
            Transform sphereT = owner.avatar.FindBone(sphereBone);
            if (sphereT == null)
            {
                Debug.LogError("Cannot find bone " + sphereBone + " for attack " + this.name);
                return false;
            }

            // Only one character is hit; friendlyFire is passed through to the sphere test.
            CharacterHit hit = SphereHitSingleCharacter(sphereT.transform.position, sphereRadius, owner, friendlyFire);
            if (!hit.IsValid)
            {
                return false;
            }

            DamageTarget(owner, hit.character, aiDamage, hit.hitPosition);
            return true;
        }

        private bool GetWallPosition(Vector3 direction, out Vector3 wallPosition)
        {
            Transform sphereCast = owner.avatar.FindBone(sphereCastBone);
            if (sphereCast == null)
            {
                Debug.LogError("Cannot find bone " + sphereCastBone + " for attack " + this.name);
                wallPosition = Vector3.zero;
                return false;
            }

            // Without a hit, wallPosition is zero and false is returned, and the caller falls back
            // to a point at maxRushDistance.
            if (Physics.Raycast(sphereCast.transform.position, direction, out RaycastHit hit, maxRushDistance, solidSurfaceMask.value))
            {
                wallPosition = hit.point;
                return true;
            }

            wallPosition = Vector3.zero;
            return false;
        }

        /// <summary>
        /// targetCharacter here is a flag that shadows the field: true aims at the recorded target
        /// point, false continues past it. Original RichAI values are saved only on the first call,
        /// so the second call keeps them.
        /// </summary>
        private void CalculateDestination(bool targetCharacter)
        {
            Vector3 destination;
            if (targetCharacter)
            {
                destination = rushTargetPoint;
            }
            else
            {
                if (GetWallPosition(rushDirection, out Vector3 wallPos))
                {
                    destination = wallPos;
                }
                else
                {
                    // Example: with no wall within the default 20, the destination is 20 units
                    // ahead of the owner along rushDirection.
                    destination = owner.transform.position + rushDirection * maxRushDistance;
                }
            }

            bool success;
            NavigatorHit hit;

            if (doPathCalc)
            {
                // doPathCalc chooses path sampling over position sampling; if sampling fails, the
                // unsampled destination is used below.
                success = owner.Navigator.SamplePath(destination, -1, out hit, allowPartial: true);
            }
            else
            {
                success = owner.Navigator.SamplePosition(destination, -1, out hit);
            }

            if (owner.Navigator as RichAINavigator)
            {
                RichAI richAI = (owner.Navigator as RichAINavigator).RichAI;
                if (targetCharacter)
                {
                    originalRotationSpeed = richAI.rotationSpeed;
                    originalSlowWhenNotFacingTarget = richAI.slowWhenNotFacingTarget;
                    originalSlowdownSpeed = richAI.slowdownTime;
                }

                // Applied on both calls: rotation speed becomes rushRotationSpeed, with no slowing
                // when not facing the target and no slowdown time.
                richAI.rotationSpeed = rushRotationSpeed;
                richAI.slowWhenNotFacingTarget = false;
                richAI.slowdownTime = 0.0f;
            }

            // Stopping distance is zeroed so the navigator is not told to halt short of the point.
            owner.Navigator.StoppingDistance = 0;
            owner.Navigator.SetDestination(success ? hit.position : destination);
            owner.Navigator.IsStopped = false;
            owner.Navigator.UpdateRotation = true;
        }

        public override void DrawDearDebugger()
        {
            ImGuiNET.ImGui.Text("Found Starting Point: " + hasFoundStartingPoint.ToString());
            ImGuiNET.ImGui.Text("Started Animation: " + startedAnimation.ToString());
            ImGuiNET.ImGui.Text("Started Rush: " + startedRush.ToString());
            ImGuiNET.ImGui.Text("Got to First Target: " + gotToFirstTarget.ToString());
            ImGuiNET.ImGui.Text("Has Hit Wall: " + hasHitWall.ToString());

            ImGuiNET.ImGui.Spacing();

            ImGuiNET.ImGui.Text("Remaining Navigation Distance: " + owner.Navigator.RemainingDistance.ToString());
            ImGuiNET.ImGui.Spacing();
            // Timers that are not yet registered show as None.
            ImGuiNET.ImGui.Text("Rush Start Timer: " + (rushStartTimer?.GetTimeRemaining().ToString() ?? "None"));
            ImGuiNET.ImGui.Text("Attack Timer: " + (attackTimer?.GetTimeRemaining().ToString() ?? "None"));
            ImGuiNET.ImGui.Text("Hit Wall Timer: " + (hitWallTimer?.GetTimeRemaining().ToString() ?? "None"));
        }
    }
}
