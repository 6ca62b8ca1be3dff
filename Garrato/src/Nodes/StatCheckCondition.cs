/*
 * Condition task that compares a character's attribute or skill against a fixed or blackboard
 * value with a chosen comparison, without any level scaling. The info string shows the stat id,
 * the comparison and the value, or STAT NOT SET. A missing character or stat fails, and a stat id
 * absent from the character's table logs an error and fails.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;
using ParadoxNotion;

namespace Garrato.Nodes 
{ 

    [Category("Character")]
    [Name("Stat Check")]
    public class StatCheckCondition : ConditionTask
    {
        public StatType stat;
        public CharacterGraphRef character = new CharacterGraphRef();
        public CompareMethod compareMethod;
        public BBParameter<int> compareValue;

        protected override string info
        {
            get 
            {
                if (stat == null)
                {
                    return "STAT NOT SET";
                }
                return stat.id + " " +  OperationTools.GetCompareString(compareMethod) + " " + compareValue;
            }
        }
        
        protected override bool OnCheck()
        {
            CharacterBase target = character.GetCharacter(this);
            if (target == null)
            {
                return false;
            }

            if (stat == null)
            {
                return false;
            }

            // isAttribute picks which table is searched; the same id in the other table is never
            // looked at.
            if (stat.isAttribute)
            {
                // Attribute check
                if (!target.Stats.attributes.stats.ContainsKey(stat.id))
                {
                    Debug.LogError("Cannot find attributes with id " + stat.id);
                    return false;
                }
                // The character's stat is the left operand and compareValue the right one.
                return OperationTools.Compare(target.Stats.attributes.stats[stat.id].Value, compareValue.GetValue(), compareMethod);
            }
            else
            {
                // Skill check
                if (!target.Stats.skills.stats.ContainsKey(stat.id))
                {
                    Debug.LogError("Cannot find skill with id " + stat.id);
                    return false;
                }
                return OperationTools.Compare(target.Stats.skills.stats[stat.id].Value, compareValue.GetValue(), compareMethod);
                
            }
        }
    }
}
