/*
 * Picks which character a non-player character should target and reports each change through
 * OnTargetChange. Update runs RecalculateTarget at random intervals between updateDelayMin and
 * updateDelayMax, and skips all work while a blackboard "giveup" time lies in the future.
 * Relationship messages about the owner and ForceAIUpdate pull the next run forward. A
 * recalculation gathers the characters within view distance and lets the registered filters narrow
 * that list. It then takes the nearest candidate, and requires hostility and sight only when no
 * filter claimed the list. States such as investigate and sleep change enemyVisibilityRequirement
 * and isAware and subscribe to OnTargetChange while they are active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garrato.Reflection;

namespace Garrato.AI
{
    public class AITargetter
    {
        /// <summary>
        /// A pluggable step in target selection. GetImportance sets its place in the sort order.
        /// ApplyFilter receives the same list that is searched afterwards, so anything it removes
        /// stays removed; returning true ends filtering and skips the built-in hostility and sight
        /// test.
        /// </summary>
        public class AITargetFilter
        {
            public Func<float> GetImportance;
            public Func<List<CharacterBase>, bool> ApplyFilter;
            public Action DrawDearDebugger;
            public string debugName;
            
            public AITargetFilter(string debugName)
            {
                this.debugName = debugName;
            }
        }
        
        public class TargetDebugCharacter
        {
            public CharacterBase character;
            public string result;
            public float visibility;
            public float relationship;
            public float distance;
        }

        private List<AITargetFilter> filters = new List<AITargetFilter>();

        private NonPlayerCharacter character;
        private float updateDelayMin;
        private float updateDelayMax;
        /// <summary>
        /// -1 marks that no update has been scheduled yet, so the first Update recalculates at
        /// once.
        /// </summary>
        private float nextUpdateTime = -1.0f;

        private CharacterBase currentTarget;

        /// <summary>
        /// Minimum visibility passed to the sight test in FindNearestEnemy; the investigate and
        /// sleep states swap in their own value while active.
        /// </summary>
        public float enemyVisibilityRequirement = 0.2f;
        public bool isAware;

        public CharacterBase CurrentTarget => currentTarget;

        private bool debugShowVisionList = false;
        private Dictionary<CharacterBase, TargetDebugCharacter> debugTargetList = new Dictionary<CharacterBase, TargetDebugCharacter>();

        /// <summary>
        /// Invoked as (newTarget, oldTarget); newTarget is null when the target is dropped.
        /// </summary>
        public Action<CharacterBase, CharacterBase> OnTargetChange;

        public AITargetter(NonPlayerCharacter character, float updateDelayMin, float updateDelayMax)
        {
            this.character = character;
            this.updateDelayMin = updateDelayMin;
            this.updateDelayMax = updateDelayMax;

            // Only Destroy undoes this registration, so owners must call it before discarding this
            // targetter.
            MessagingSystem.AddListener<CharacterRelationshipController.RelationshipUpdateMessage>(new Action<CharacterBase>(OnRelationUpdateMessage));
        }

        public void Destroy()
        {
            MessagingSystem.RemoveListener<CharacterRelationshipController.RelationshipUpdateMessage>(new Action<CharacterBase>(OnRelationUpdateMessage));
        }
        
        public void ForceAIUpdate()
        {
            // Update compares with a strict greater-than, so the recalculation happens on the
            // first Update whose Time.time is later than now.
            nextUpdateTime = Time.time;
        }
        
        public void ClearTarget()
        {
            // Clears without raising OnTargetChange, so the next RecalculateTarget that finds the
            // same character reports it as a new target.
            currentTarget = null;
        }
        
        public void DrawDearDebugger()
        {
            ImGuiNET.ImGui.Text("Relationship with Player: " + character.Relationships.CalculateRelationship(PlayerCharacter.instance, false));
            ImGuiNET.ImGui.Text("Personal Relationship with Player: " + character.Relationships.CalculateRelationship(PlayerCharacter.instance, true));
            if (currentTarget != null)
                ImGuiNET.ImGui.Text("Target:" + currentTarget.characterData.CharName);
            else
                ImGuiNET.ImGui.Text("Target: NONE");
            
            ImGuiNET.ImGui.Text("Filters:");
            ImGuiNET.ImGui.Indent();
            foreach (var filter in filters)
            {
                ImGuiNET.ImGui.Text("- " + filter.debugName);
                filter.DrawDearDebugger?.Invoke();
            }

            ImGuiNET.ImGui.Text("- Find Nearest (Built In)");
            ImGuiNET.ImGui.Unindent();

            // ImGui requires TreePop only when TreeNode returned true, which is why it sits inside
            // the branch.
            debugShowVisionList = ImGuiNET.ImGui.TreeNode("Vision List");
            ImGuiNET.ImGui.Indent();
            if (debugShowVisionList)
            {
                foreach (var visionCheck in debugTargetList)
                {
                    if (visionCheck.Key == null)
                        continue;
                    
                    ImGuiNET.ImGui.Text("- " + visionCheck.Key.characterData.CharName);
                    ImGuiNET.ImGui.Indent();
                    ImGuiNET.ImGui.Text("Relationship: " + visionCheck.Value.relationship);
                    ImGuiNET.ImGui.Text("Visibility: " + visionCheck.Value.visibility);
                    ImGuiNET.ImGui.Text("Distance: " + visionCheck.Value.distance);
                    ImGuiNET.ImGui.Text("Result: " + visionCheck.Value.result);
                    ImGuiNET.ImGui.Unindent();
                }

                ImGuiNET.ImGui.TreePop();
            }
            ImGuiNET.ImGui.Unindent();
        }

        public void Update()
        {
            // While a give-up time set by the investigate state lies ahead, targeting is frozen,
            // including any scheduled recalculation.
            if (character.blackboard.ContainsVariable("giveup") && (character.blackboard.GetValue<float>("giveup") > Time.time))
                return;
            
            // Example: with delays of 0.5 and 1.5, a run at t=10 schedules the next one somewhere
            // between t=10.5 and t=11.5.
            if (Time.time > nextUpdateTime || nextUpdateTime == -1.0f)
            {
                // Pick time
                nextUpdateTime = Time.time + UnityEngine.Random.Range(updateDelayMin, updateDelayMax);

                RecalculateTarget();
            }
        }

        public void AddFilter(AITargetFilter filter)
        {
            filters.Add(filter);
        }

        public void RemoveFilter(AITargetFilter filter)
        {
            filters.Remove(filter);
        }

        public void RecalculateTarget()
        {
            // When the owner's AI disallows targeting, any current target is dropped and reported
            // with a null new target, and no search is made.
            if (!character.aiController.CanTargetOthers.RunStack(true))
            {
                if (currentTarget != null)
                {
                    var oldTarget = currentTarget;
                    currentTarget = null;
                    OnTargetChange?.Invoke(currentTarget, oldTarget);
                }

                return;
            }
            
            // Resort filters according to current importance
            filters.Sort((x, y) => { return x.GetImportance().CompareTo(y.GetImportance()); });
            
            // The sort above is ascending, so the filter with the lowest importance value runs
            // first.
            float viewDistance = character.sensorsController.GetViewDistance(false);
            List<CharacterBase> characters = WorldSingleton<CharacterManager>.Instance.GetCharactersInArea(character.transform.position, viewDistance, true);
            // Removing self means the owner can never pick itself.
            characters.Remove(character);
                
            bool appliedFilter = false;

            // Filters run in sorted order on the same list; the loop stops at the first filter
            // that returns true or as soon as the list is empty.
            for (var i = 0; i < filters.Count; i++)
            {
                if (filters[i].ApplyFilter(characters))
                {
                    // A claiming filter turns off the vision check below, so the characters it
                    // leaves need not be hostile or visible.
                    appliedFilter = true;
                    break;
                }

                if (characters.Count == 0)
                    break;
            }

            // First do a vision check
            CharacterBase newTarget = FindNearestEnemy(characters, !appliedFilter);

            // The event fires only on a real change; picking the same character again raises
            // nothing.
            if (newTarget != currentTarget)
            {
                var oldTarget = currentTarget;
                currentTarget = newTarget;
                OnTargetChange?.Invoke(newTarget, oldTarget);
            }
        }

        private void OnRelationUpdateMessage(CharacterBase messageCharacter)
        {
            // Only messages about this NPC's own relationships pull the next recalculation
            // forward.
            if (messageCharacter == character)
            {
                nextUpdateTime = Time.time;
            }
        }

        /// <summary>
        /// Returns the closest eligible character, or null. NPCs whose CanBeTargeted stack refuses
        /// are skipped. With visionCheck, a candidate must also have a relationship of -3 or lower
        /// and pass the expensive sight test at enemyVisibilityRequirement.
        /// </summary>
        private CharacterBase FindNearestEnemy(List<CharacterBase> characters, bool visionCheck)
        {
            if (characters.Count == 0)
                return null;

            // A lone candidate with no vision check is returned directly, without the
            // CanBeTargeted test applied in the loop.
            if (characters.Count == 1 && !visionCheck)
                return characters[0];

            CharacterBase closestCharacter = null;
            // -1 marks that there is no candidate yet; because the comparison is strict, the
            // earlier of two equally distant candidates wins.
            float closestDist = -1;
            for (int i = 0; i < characters.Count; i++)
            {
                if ((characters[i] is NonPlayerCharacter nonPlayerCharacter) && !nonPlayerCharacter.aiController.CanBeTargeted.RunStack(true))
                    continue;

                //With a vision check only hostile characters that can be seen are considered
                if (!visionCheck || (character.Relationships.CalculateRelationship(characters[i], false) <= -3 && character.sensorsController.CanSeeCharacterExpensive(characters[i], isAware, out var visibility, enemyVisibilityRequirement)))
                {
                    float distance = UnityEngine.Vector3.Distance(characters[i].Transform.position, character.Transform.position);
                    if (distance < closestDist || closestDist == -1)
                    {
                        closestCharacter = characters[i];
                        closestDist = distance;
                    }
                }
            }

            return closestCharacter;
        }
    }
}
