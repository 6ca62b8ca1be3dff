/*
 * Provides a value node that tells whether a character passes one or more stat checks, plus static
 * scoring helpers that other code can share. A non-custom threshold comes from the dialog level,
 * which CalculateDialogLevel derives from the graph's agent, combined with the difficulty scaling
 * in CalculateStatCheck. PassesStatCheck then compares the character's attribute or skill value
 * against that threshold. PassesCheck combines the main check with extraStatChecks using AND or
 * OR.
 */
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using UnityEngine;

namespace Garrato.Nodes { 
    [Category("Character")]
    [ExecutionPriority(1)]
    public class StatCheck : RaltadexFlowNode
    {
        public StatType stat;
        public CharacterGraphRef character = new CharacterGraphRef();
        public NodeCanvas.Framework.BBParameter<StatCheckDifficulty> difficulty = StatCheckDifficulty.Medium;
        [ShowIf("difficulty", (int)StatCheckDifficulty.Custom)]
        public NodeCanvas.Framework.BBParameter<int> customValue;
        [HideInInspector]
        public bool isAND;

        [HideInInspector]
        public List<ExtraStatCheckValue> extraStatChecks = new List<ExtraStatCheckValue>();


        /// <summary>
        /// An NPC agent gives its own level, and any other agent gives the level of the map cell
        /// closest to its position; with no agent, an error is logged and 20 is used.
        /// </summary>
        public static int CalculateDialogLevel (FlowGraph graph)
        {
            if (graph.agent == null)
            {
                Debug.LogError("Cannot use Stat Check outside of Dialog for now");
                return 20;
            }
            NonPlayerCharacter npc = graph.agent as NonPlayerCharacter;

            if (npc != null)
            {
                return npc.Stats.Level;
            } 
            else 
            {
                return WorldManager.instance.currentMap.GetClosestCellByGlobalPosition(globalPosition: graph.agent.transform.position).cellSettings.level;
            }
        }

        

        /// <summary>
        /// The base is 3, 6 or 9 for attributes and 30, 60 or 90 for skills. It is scaled by the
        /// level divided by two thirds of the level cap, clamped to 0.05..1, and rounded up to a
        /// multiple of 5. With a level cap of 30 and level 10, progression is 0.5, so a Medium
        /// skill check is ceil(60*0.5/5)*5 = 30. Low, Medium and High attribute checks always come
        /// out as 5 or 10.
        /// </summary>
        public static int CalculateStatCheck (int npcLevel, StatCheckDifficulty checkDifficulty, bool isAttribute)
        {

            int baseValue = isAttribute ? ((int)checkDifficulty + 1) * 3 : (((int)checkDifficulty) + 1) * 30;

            float levelProgression = (npcLevel) / (RPGBalance.Instance.levelCap * 0.6666667f);

            levelProgression = Mathf.Clamp(levelProgression, 0.05f, 1.0f);
            
            int statCheckValue = Mathf.CeilToInt(baseValue * levelProgression / 5.0f) * 5;

            return statCheckValue;
        }


        /// <summary>
        /// Uses the same scaling as a Low skill check and then takes 1.5 times that, rounded; at
        /// full progression, 30 becomes 45.
        /// </summary>
        public static int CalculateRaceCheckXP (int npcLevel) 
        {
            int baseValue = 30;

            float levelProgression = (npcLevel) / (RPGBalance.Instance.levelCap * 0.6666667f);

            levelProgression = Mathf.Clamp(levelProgression, 0.05f, 1.0f);
            
            int statCheckValue = Mathf.CeilToInt(baseValue * levelProgression / 5.0f) * 5;
            return Mathf.RoundToInt(statCheckValue  * 1.5f);
        }

        /// <summary>
        /// Constant, whatever the level.
        /// </summary>
        public static float CalculateFailureReputation (int npcLevel) 
        {
            return -0.25f;
        }

        // Static version of PassesCheck
        public static bool PassesStatCheck(CharacterBase target, int dialogLevel, StatType stat, StatCheckDifficulty difficulty, int customValue)
        {
            // target is not null-checked here, so callers must resolve it first. Custom difficulty
            // uses customValue directly as the threshold, and a check passes when the stat value
            // is at least the threshold.
            if (stat == null)
            {
                return false;
            }

            int checkValue = difficulty == StatCheckDifficulty.Custom ? customValue : CalculateStatCheck(dialogLevel, difficulty, stat.isAttribute);
                
            if (stat.isAttribute)
            {
                // Attribute check
                if (!target.Stats.attributes.stats.ContainsKey(stat.id))
                {
                    Debug.LogError("Cannot find attribute with id " + stat.id);
                    return false;
                }
                return target.Stats.attributes.stats[stat.id].Value >= checkValue;
            }
            else
            {
                // Skill check
                if (!target.Stats.skills.stats.ContainsKey(stat.id))
                {
                    Debug.LogError("Cannot find skill with id " + stat.id);
                    return false;
                }
                return target.Stats.skills.stats[stat.id].Value >= checkValue;
                
            }
        }


        /// <summary>
        /// For example, a threshold of 30 gives 45 XP.
        /// </summary>
        public static int CalculateStatCheckXP(int statCheckValue)
        {
            return Mathf.RoundToInt(statCheckValue * 1.5f);
        }

        protected override void RegisterPorts () 
        {
            character.RegisterRecordPort("character", this, "Character");
            AddValueOutput<bool>("Passes", ()=> { return PassesCheck(); });
        }
        /// <summary>
        /// With AND, any failing check returns false; with OR, any passing check returns true.
        /// Falling through returns isAND, so with no extra checks the result equals the main check.
        /// </summary>
        private bool PassesCheck()
        {
            CharacterBase target = character.GetCharacter(this);
            if (target == null)
            {
                return false;
            }

            bool check1Passes = PassesStatCheck(target, CalculateDialogLevel(flowGraph), stat, difficulty.value, customValue.value);

            // Start with false if it's OR, since only one need to pass
            if (!check1Passes && isAND)
            {
                return false;
            }
            if (check1Passes && !isAND)
            {
                return true;
            }

            for (int i = 0; i < extraStatChecks.Count; i++) 
            {
                // Extra checks with Custom difficulty share the node's customValue.
                bool checkPasses = PassesStatCheck(target, CalculateDialogLevel(flowGraph), extraStatChecks[i].stat, extraStatChecks[i].difficulty, customValue.value);

                // Start with false if it's OR, since only one need to pass
                if (!checkPasses && isAND)
                {
                    return false;
                }
                if (checkPasses && !isAND)
                {
                    return true;
                }
            }

            return isAND;
        }

        /// <summary>
        /// CalculateStatCheck uses the integer value of this enum, so Low, Medium and High map to
        /// multipliers 1, 2 and 3.
        /// </summary>
        [System.Serializable]
        public enum StatCheckDifficulty 
        {
            Low,
            Medium,
            High,
            Custom
        }
        [System.Serializable]
        public class ExtraStatCheckValue 
        {
            public StatType stat;
            public StatCheckDifficulty difficulty = StatCheckDifficulty.Medium;
        }

    }
}
