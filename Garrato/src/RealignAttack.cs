/*
 * Moves an NPC to a random spot around its target as an AI move. The first Update picks a point
 * near the target and asks the navigator for a path asynchronously. The path callback sets the
 * destination, and the attack ends when the owner arrives or the path fails, optionally turning
 * the owner to face the target along the way.
 */
using Garrato.AI;
using System;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Realign Attack")]
    public class RealignAttack : CharacterAttack
    {
        public float minTargetDistance;
        public float minDistance;
        public float maxDistance;

        public float maxAngle;

        public bool faceTarget;
        public float faceTargetSpeed;

        public float maxTravelDistance;

        public float costMin;
        public float costMax;

        /// <summary>
        /// Set only by the path callback to the sampled point, so arrival is measured against a
        /// reachable position.
        /// </summary>
        Vector3 targetPosition;

        bool calculatedPath;
        bool failedPath;

        bool startedScan;

        protected override void OnAttackComplete()
        {
            owner.Navigator.SlowWhenNotFacingTarget = true;
            base.OnAttackComplete();
        }

        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            // Usable only within minTargetDistance of the target.
            if (Vector3.Distance(npc.transform.position, target.transform.position) > minTargetDistance)
            {
                return -1.0f;
            }

            // Random cost: costMin 1 and costMax 3 give a value from 1 to 3.
            return UnityEngine.Random.Range(0.0f, costMax - costMin) + costMin;
        }

        private void FindTarget()
        {
            // Rotates the target's forward around the up axis by the angle between the
            // target-to-owner vector and the owner's forward, plus a random offset within plus or
            // minus maxAngle.
            Vector3 dir = (Quaternion.AngleAxis(Vector3.Angle(owner.transform.position - targetCharacter.transform.position, owner.transform.forward)+UnityEngine.Random.Range(-maxAngle, maxAngle), Vector3.up) * targetCharacter.transform.forward).normalized;

            float distance = UnityEngine.Random.Range(minDistance, maxDistance);

            Vector3 targetPosition = (dir * distance) + targetCharacter.transform.position;

            owner.Navigator.SamplePathAsync(targetPosition, maxTravelDistance, (succ, hit) =>
            {
                if (!succ)
                {
                    failedPath = true;
                    return;
                }

                DebugExtension.DebugWireSphere(hit.position, 0.1f, 1f, true);

                owner.Navigator.SetDestination(hit.position);
                owner.Navigator.IsStopped = false;
                // The navigator turns the owner only when faceTarget is off; otherwise Update
                // turns it.
                owner.Navigator.UpdateRotation = !faceTarget;

                this.targetPosition = hit.position;
                calculatedPath = true;

                // Restored to true in OnAttackComplete.
                owner.Navigator.SlowWhenNotFacingTarget = false;
            }, true);
        }

        public override void Update()
        {
            if (!startedScan)
            {
                FindTarget();
                startedScan = true;
            }

            if (failedPath)
            {
                OnAttackComplete();
                return;
            }

            if (faceTarget)
            {
                CharacterAIUtility.TurnTowardsTarget(owner, targetCharacter.transform.position, faceTargetSpeed, 0.1f);
            }

            // Only the async callback sets failedPath or calculatedPath, so the attack cannot end
            // before the callback runs.
            if (calculatedPath && Vector3.Distance(targetPosition, owner.transform.position) < 0.2f)
            {
                OnAttackComplete();
            }
        }

        public override void DrawDearDebugger()
        {
            ImGuiNET.ImGui.Text("Started Scan: " + startedScan.ToString());
            ImGuiNET.ImGui.Text("Failed Path: " + failedPath.ToString());
            ImGuiNET.ImGui.Text("Calculated Path: " + calculatedPath.ToString());
        }
    }
}
