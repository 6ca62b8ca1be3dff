/*
 * Flow node with a boolean "Passes" output that compares a quest variable with a stored value.
 * With customVariable on, the variable comes from a chosen quest and a typed name; with it off, it
 * comes from a variable reference. The variable's declared type picks the comparison. Boolean
 * values are flipped by invert before the comparison, and the node title shows this with "NOT".
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization.FullSerializer;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    public class CheckQuestVariable : RaltadexFlowNode
    {

        /// <summary>
        /// Chooses which group of fields the inspector shows and which path GetValue reads from.
        /// </summary>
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

        public bool invert;

        public override string name
        {
            get
            {
                // Uses the CLR type name, so a float variable with invert set gives the title
                // "Check Quest NOT Single".
                return "Check Quest " + (invert ? "NOT " : "") + GetVariableType()?.Name;
            }
        }

        private System.Type GetVariableType()
        {

            if (customVariable)
                return QuestVariable.GetTypeFromQuestVarType(customVariableType);
            else
                return variableRef.GetVariable(this)?.type ?? null;

        }

        protected override void RegisterPorts()
        {
            // The output is computed again each time a connected node reads it.
            AddValueOutput("Passes", Passes);
        }

        private bool Passes()
        {
            object value = GetValue();
            System.Type t = GetVariableType();

            // Float and int variables use the configured compare method. Every other type, bools
            // included, needs an exact Equals match with compareValue.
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
                if (value.GetType() == typeof(bool))
                {
                    // The result is value XOR invert: true stays true with invert off and becomes
                    // false with invert on.
                    return (bool)value == invert ? false : true;
                }
                else
                {
                    return value;
                }
            }

            QuestVariable qv = variableRef.GetVariable(this);
            if (qv == null)
                return null;

            // The reference path reads the variable by its friendlyID, while the custom path reads
            // it by the typed name.
            object val = (variableRef.GetQuest().GetInstance().GetVariable(qv.friendlyID));
            if (val.GetType() == typeof(bool))
            {
                return (bool)val == invert ? false : true;
            }
            return val;
        }

    }

}
