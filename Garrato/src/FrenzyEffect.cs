/*
 * Makes an NPC fixate on targets it picks itself. CreateState adds a named filter to the NPC's AI
 * targetter. Each time the targetter runs it, the candidate list is cut down to the one cached
 * target, or emptied. The cached target is kept until it leaves the candidate list or the
 * level-based delay passes, and is then replaced by the nearest visible candidate. The choice is
 * held in currentTarget and newTargetTime, and Remove takes the filter out and forces a retarget.
 */
using Garrato.AI;
using FlowCanvas.Nodes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class FrenzyEffect : Effect
    {
        public LeveledFloat newTargetDelay = new LeveledFloat(1f, 1f);
        public int targetImportance = 10;

        public bool forceDifferentTarget;

        /// <summary>
        /// Time.time of the last recalculation; it starts at 0.
        /// </summary>
        private float newTargetTime;

        private AITargetter.AITargetFilter filter;
        private CharacterBase currentTarget;

        NonPlayerCharacter npc;

        public override void CreateState()
        {
            npc = TargetCharacter as NonPlayerCharacter;

            // Only NPCs with a navigator get the filter; for others the effect does nothing more.
            if (npc == null || npc.Navigator == null) { return; }

            filter = new AITargetter.AITargetFilter("Frenzy");

            filter.GetImportance = nv;
            // The local function reads targetImportance each time it is called, so a change to the
            // field takes effect on the next evaluation.
            float nv()
            {
                return targetImportance;
            }
            filter.ApplyFilter = ApplyFilter;

            npc.aiController.Targetter.AddFilter(filter);
            // Forces an immediate retarget so the filter applies without waiting for the
            // targetter's next pass.
            npc.aiController.Targetter.RecalculateTarget();
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        private bool ApplyFilter(List<CharacterBase> targets)
        {
            // Example: newTargetTime 10 and delay 2 refresh only once Time.time passes 12.
            bool refreshTarget = (Time.time > newTargetTime + newTargetDelay.GetValue(Level));

            if (((currentTarget == null || !targets.Contains(currentTarget) )|| refreshTarget))
            {
                RecalculateTarget(targets);
                newTargetTime = Time.time;
            }

            // The list is changed in place: afterwards it holds only the frenzy target, or
            // nothing. The method always returns true.
            targets.Clear();

            if (currentTarget != null)
            {
                targets.Add(currentTarget);
            }

            return true;
        }

        private void RecalculateTarget(List<CharacterBase> targets)
        {
            CharacterBase newTarget = null;
            // -1 marks that no visible candidate has been measured yet.
            float minDist = -1;
            bool hadCurrentTarget = false;

            for (int i = 0; i < targets.Count; i++)
            {
                if (npc.sensorsController.CanSeeCharacterExpensive(targets[i], true, -2))
                {
                    // With forceDifferentTarget, a still-visible current target is passed over but
                    // remembered.
                    if (forceDifferentTarget && targets[i] == currentTarget)
                    {
                        hadCurrentTarget = true;
                    }else
                    {
                        float dist = Vector3.Distance(targets[i].Transform.position, npc.Transform.position);
                        if (dist < minDist || minDist == -1)
                        {
                            newTarget = targets[i];
                            minDist = dist;
                        }
                    }
                }
            }

            // Result: the nearest visible candidate that is not excluded; otherwise the current
            // target is kept if it was forced out but still visible; otherwise null.
            if (newTarget != null)
            {
                currentTarget = newTarget;
            }else if(forceDifferentTarget &  hadCurrentTarget)
            {
                //don't change currentTarget
            }else
            {
                currentTarget = null;
            }
        }

        public override void Update()
        {

        }

        public override void Remove()
        {
            // Undoes the filter and retargets so the NPC goes back to its normal target choice.
            if (npc != null)
            {
                npc.aiController.Targetter.RemoveFilter(filter);
                npc.aiController.Targetter.RecalculateTarget();
            }
        }
    }
}
