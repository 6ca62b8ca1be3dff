/*
 * Condition task form of the quest variable check. It finds a quest variable either by quest and
 * name or through a variable reference, flips booleans by invert, then compares the value with
 * compareValue according to the variable's declared type. The info label shows the type name, then
 * the numeric compare symbol or " == ", then the compare value.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization.FullSerializer;
using UnityEngine;

namespace Garrato.Questing.Nodes
{

    [Category("Quest/Variable")]
    [Name("Check Quest Variable")]
    public class CheckQuestVariableCondition : RaltadexConditionTask
    {

        public bool customVariable;

        [ShowIf("customVariable", 1)]
        public QuestGraphRef customVariableQuest = new QuestGraphRef();
        [ShowIf("customVariable", 1)]
        public string customVariableName;
        [ShowIf("customVariable", 1)]
        public QuestVariable.QuestVariableType customVariableType;

        [ShowIf("customVariable", 0)]
        public QuestVariableGraphRef variableRef = new QuestVariableGraphRef();


        [HideInInspector]
        public ParadoxNotion.CompareMethod compareMethod;
        [HideInInspector]
        public object compareValue;

        protected override string info
        {
            get
            {

                string symbol = " == ";

                System.Type t = GetVariableType();

                // Only numeric types get a compare symbol, which matches OnCheck, where only they
                // use compareMethod.
                if (t == typeof(float) || t == typeof(int))
                {
                    symbol = ParadoxNotion.OperationTools.GetCompareString(compareMethod);
                }
                return "Check Quest " + (GetVariableType()?.Name ?? "No Var") + symbol + compareValue?.ToString();
            }
        }

        private System.Type GetVariableType()
        {

            if (customVariable)
                return QuestVariable.GetTypeFromQuestVarType(customVariableType);
            else
                return variableRef.GetVariable(this)?.type ?? null;

        }
    

        protected override bool OnCheck()
        {
            object value = GetValue();
            System.Type t = GetVariableType();

            // A missing numeric value fails here, before the casts below, which cannot unbox null.
            if (value == null && (t == typeof(float) || t == typeof(int)))
                return false;

            if (t == typeof(float))
            {
                return ParadoxNotion.OperationTools.Compare((float)value, (float)compareValue, compareMethod, 0);
            }
            else if (t == typeof(int))
            {
                return ParadoxNotion.OperationTools.Compare((int)value, (int)compareValue, compareMethod);
            }
            else
            {
                // For non-numeric types, a null value passes only when compareValue is also null.
                return value == null ? compareValue == null : value.Equals(compareValue);
            }
        }

        public object GetValue()
        {
            QuestData q;
            if (customVariable)
            {
                q = customVariableQuest.GetQuest(this);
                if (q == null)
                    return null;
                object value = q.GetInstance().GetVariable(customVariableName);
                // A null value skips the bool step and is returned as null, and OnCheck then
                // handles it.
                if(value != null && value.GetType() == typeof(bool)) {
                    // The result is value XOR invert: false becomes true when invert is on.
                    return (bool)value == invert ? false : true;
                }
                else
                {
                    return value;
                }
            }

            QuestVariable qv = variableRef.GetVariable(this);
            // Returns null when the reference does not resolve to a variable.
            if (qv == null)
                return null;

            // Reads the value by the variable's friendlyID from the referenced quest's live
            // instance.
            object val = (variableRef.GetQuest().GetInstance().GetVariable(qv.friendlyID));
            if (val != null && val.GetType() == typeof(bool))
            {
                return (bool)val == invert ? false : true;
            }
            return val;
        }

    }

}
