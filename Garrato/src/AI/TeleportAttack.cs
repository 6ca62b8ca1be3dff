/*
 * NPC attack that picks a point near the target, checks it against the navmesh and optionally line
 * of sight through static geometry, and moves the owner there after a delay. GetCost doubles as a
 * feasibility test, storing a location and returning -1 when none is found. Update is a small
 * state machine over hasStartedTeleport and hasTeleported: its first call recomputes the location
 * and starts an optional animation, a call after teleportDelay teleports, and one after
 * teleportDelay plus teleportTime resets the flags and completes. Meanwhile the owner is held
 * stopped and turned toward the target.
 */
using Garrato.Avatar;
using UnityEngine;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Teleport Attack")]
    public class TeleportAttack : CharacterAttack
    {
        /// <summary>
        /// Behind and in front are measured along the line from the target toward the NPC.
        /// </summary>
        public enum TeleportLocationType { behindTarget, inFrontOfTarget, randomAroundTarget }

        public float teleportMinDistance, teleportMaxDistance;
        /// <summary>
        /// maxNavSampleDistance is the search radius for snapping to the navmesh;
        /// teleportHeightOffset lifts the snapped point.
        /// </summary>
        public float maxNavSampleDistance = 5, teleportHeightOffset = 0.1f;
        public bool requireLineOfSight;
        public TeleportLocationType type;
        public bool instantTeleport;
        public float cost;
        public float teleportDelay;
        public float teleportTime;
        public float teleportPostDelay;
        public float customAnimationFade = 0.1f;
        public AnimationClipSelection customAnimation;
        public float rotationSpeed;
        public VisualEffect onTeleportStartVisualEffect;
        public VisualEffect onTeleportEndVisualEffect;
        public float lookAtDistance = 10f;
        public bool enableLookat;

        private bool hasStartedTeleport = false;
        private float startTime = 0;
        private bool hasTeleported = false;
        private Vector3 teleportLocation;
        public override void Init(NonPlayerCharacter owner, System.Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);
            owner.DisableHeadLookat();
        }
        /// <summary>
        /// Cancelling is allowed only before the teleport sequence starts.
        /// </summary>
        public override bool CanAutoCancelAttack()
        {
            return !hasStartedTeleport;
        }
        /// <summary>
        /// Besides returning the cost, this stores the chosen point in teleportLocation.
        /// </summary>
        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            if (!CalculateTeleportLocation(npc, target))
                return -1;
            return cost;
        }

        public override void Update()
        {
            // Held stopped on every call so the navigator cannot move the owner during the attack.
            if (owner.Navigator != null)
                owner.Navigator.IsStopped = true;
            // A missing target ends the attack before anything reads it.
            if (targetCharacter == null)
            {
                hasStartedTeleport = false;
                hasTeleported = false;
                OnAttackComplete();
                return;
            }
            float targetDistance = Vector3.Distance(targetCharacter.transform.position, owner.transform.position);
            if (enableLookat && targetCharacter != null && targetDistance < lookAtDistance && !owner.IsStunned)
            {
                owner.SetHeadLookat(CharacterAvatar.LookAtMode.head, targetCharacter.EyePosition);
            }
            else
            {
                owner.DisableHeadLookat();
            }

            CharacterAIUtility.TurnTowardsTarget(owner, targetCharacter.transform.position, rotationSpeed, 0.1f);

            if (!hasStartedTeleport)
            {

                // The point is recomputed at start so it reflects current positions; if none is
                // valid the attack completes at once.
                if (!CalculateTeleportLocation(owner, targetCharacter))
                {
                    Debug.Log("Failed to Teleport");
                    OnAttackComplete();
                    return;
                }


                // The custom animation plays only when it resolves to a clip for this avatar.
                if (customAnimation.GetClip(owner.avatar) != null)
                {
                    owner.animator.PlayOverridingAnimation(customAnimation, customAnimationFade, false);
                }


                hasStartedTeleport = true;
                startTime = Time.time;
            }
            else
            {
                // With startTime 10, teleportDelay 0.5 and teleportTime 1, the first call after
                // 10.5 teleports and the first after 11.5 completes; the comparisons are strict,
                // so exactly 10.5 still waits.
                if (startTime + teleportDelay < Time.time)
                {
                    if (!hasTeleported)
                    {
                        Teleport();
                        hasTeleported = true;
                    }
                    else if (startTime + teleportDelay + teleportTime < Time.time)
                    {
                        hasStartedTeleport = false;
                        hasTeleported = false;
                        OnAttackComplete();
                    }
                }
            }
        }
        protected override void OnAttackComplete()
        {
            // Head lookat is cleared on every completion path before the base completion runs.
            owner.DisableHeadLookat();
            base.OnAttackComplete();
        }
        /// <summary>
        /// Snaps the point to the navmesh and raises it, or keeps the raw point when there is no
        /// navigator. The sight test casts from the target's eyes toward the NPC's eye height at
        /// that point, over exactly their distance, against static layers with triggers ignored;
        /// any hit rejects. Red marks a failed snap, yellow blocked sight, green acceptance, each
        /// drawn for 4 seconds.
        /// </summary>
        private bool ValidateTeleportLocation(NonPlayerCharacter npc, CharacterBase target, Vector3 position, out Vector3 validatedPosition)
        {
            if (npc.Navigator != null)
            {
                NavigatorHit hit;
                if (!npc.Navigator.SamplePosition(position,
                    maxNavSampleDistance, out hit))
                {
                    DebugExtension.DebugWireSphere(position, Color.red, 0.1f, 4f);
                    Debug.DrawLine(position, npc.transform.position, Color.white, 4f);
                    validatedPosition = Vector3.zero;
                    return false;
                }
                position = hit.position + new Vector3(0, teleportHeightOffset, 0);
            }
            if (requireLineOfSight)
            {
                Vector3 direction = position + npc.EyeOffset - target.EyePosition;
                float maxRange = Vector3.Distance(position + npc.EyeOffset, target.EyePosition);
                if (Physics.Raycast(new Ray(target.EyePosition, direction), maxRange, GarratoGame.GetStaticLayers(), QueryTriggerInteraction.Ignore))
                {
                    Debug.DrawLine(position + npc.EyeOffset, target.EyePosition, Color.red, 4f);
                    DebugExtension.DebugWireSphere(position, Color.yellow, 0.1f, 4f);
                    Debug.DrawLine(position, npc.transform.position, Color.white, 4f);
                    validatedPosition = Vector3.zero;
                    return false;
                }
                Debug.DrawLine(position + npc.EyeOffset, target.EyePosition, Color.green, 4f);
            }
            DebugExtension.DebugWireSphere(position, Color.green, 0.1f, 4f);
            Debug.DrawLine(position, npc.transform.position, Color.white, 4f);

            validatedPosition = position;
            return true;
        }
        /// <summary>
        /// The distance is drawn once from [teleportMinDistance, teleportMaxDistance]. With the NPC
        /// at the origin, target at (10,0,0) and distance 3, direction is (-1,0,0), so behind gives
        /// (13,0,0) and in front (7,0,0).
        /// </summary>
        private bool CalculateTeleportLocation(NonPlayerCharacter npc, CharacterBase target)
        {
            float targetDistance = Random.Range(teleportMinDistance, teleportMaxDistance);
            Vector3 direction = Vector3.Normalize(npc.transform.position - target.transform.position);
            if (type == TeleportLocationType.behindTarget)
            {
                if (!ValidateTeleportLocation(npc, target, target.transform.position - direction * targetDistance, out teleportLocation))
                {
                    return false;
                }
            }
            else if (type == TeleportLocationType.inFrontOfTarget)
            {
                if (!ValidateTeleportLocation(npc, target, target.transform.position + direction * targetDistance, out teleportLocation))
                {
                    return false;
                }
            }
            else // random
            {
                // Random placement tries up to 10 horizontal points on a circle of that radius
                // around the target and fails if all are rejected.
                bool foundValid = false;
                for (int k = 0; k < 10; k++)
                {
                    Vector2 randomAngle = Random.insideUnitCircle.normalized;
                    Vector3 randomPos = target.transform.position + new Vector3(randomAngle.x, 0, randomAngle.y) * targetDistance;
                    if (ValidateTeleportLocation(npc, target, randomPos, out teleportLocation))
                    {
                        foundValid = true;
                        break;
                    }
                }
                if (!foundValid)
                {
                    return false;
                }

            }
            return true;
        }
        private void Teleport()
        {
            // Both effects play at the owner's position before the navigator moves it.
            onTeleportStartVisualEffect.PlayEffect(owner.transform.position);
            onTeleportEndVisualEffect.PlayEffect(owner.transform.position);
            owner.Navigator.Teleport(teleportLocation);
        }
    }
}
