/*
 * Value node that reads a quest variable, either through a QuestVariableGraphRef or by a quest,
 * name and type entered directly. The variable's type sets the "Value" port's type and the node
 * title. A RecordReference variable also gets two ports cast to a character record and to its
 * spawned character. Bool values can be negated by invert; other types pass through unchanged.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using FlowCanvas;
using FlowCanvas.Nodes;
using UnityEngine;
using Garrato;
using Garrato.RecordSystem;
using Garrato.Nodes;
using RaltadexFlowNode = Garrato.Nodes.RaltadexFlowNode;

namespace Garrato.Questing.Nodes
{
    [Name("Get Quest Variable", 0)]
    [Category("Quest")]
    [Description("Get a Quest value")]
    public class GetQuestVariable : RaltadexFlowNode
    {
        [ShowIf("customVariable", 0)]
        public QuestVariableGraphRef variableRef = new QuestVariableGraphRef();

        public bool customVariable;

        [ShowIf("customVariable", 1)]
        public QuestGraphRef customVariableQuest = new QuestGraphRef();

        [ShowIf("customVariable", 1)]
        public string customVariableName;

        [ShowIf("customVariable", 1)]
        public QuestVariable.QuestVariableType customVariableType;

        public bool invert;

        public override string name
        {
            get
            {
                // Example: invert set and a bool variable give "Get Quest NOT Boolean"; an
                // unresolved type leaves the title ending after the prefix.
                return $"Get Quest {(invert ? "NOT " : "")}{GetVariableType()?.Name}";
            }
        }

        System.Type GetVariableType()
        {
            if (customVariable)
            {
                return QuestVariable.GetTypeFromQuestVarType(customVariableType);
            }

            return variableRef.GetVariable(this)?.type ?? null;
        }

        protected override void RegisterPorts()
        {
            // When no type resolves, the port falls back to bool.
            var type = GetVariableType() ?? typeof(bool);

            AddValueOutput("Value", type, () => GetValue());

            if (type == typeof(RecordReference))
            {
                var outVal = AddValueOutput<CharacterRecord>("Character Record (Casted)",
                    () => (GetValue() as RecordReference)?.GetRecord<CharacterRecord>());

                var outChar = AddValueOutput<CharacterBase>("Spawned Character (Casted)",
                    () => (GetValue() as RecordReference)?.GetRecord<CharacterRecord>()?.SpawnedCharacter);
            }
        }

        public object GetValue()
        {
            if (customVariable)
            {
                var quest = customVariableQuest.GetQuest(this);
                if (quest == null)
                {
                    return null;
                }

                // The custom path reads the variable by customVariableName; a missing quest
                // returns null.
                var value = quest.GetInstance().GetVariable(customVariableName);
                // Comparing with != flips the bool only when invert is set: true != true gives
                // false, and true != false gives true. Non-bool values ignore invert.
                if (value != null && value.GetType() == typeof(bool))
                {
                    return (bool)value != invert;
                }
                return value;
            }

            var variable = variableRef.GetVariable(this);
            if (variable == null) return null;

            // The referenced variable is read by its friendlyID on the instance of the quest that
            // the reference belongs to.
            var variableValue = variableRef.GetQuest().GetInstance().GetVariable(variable.friendlyID);
            if (variableValue != null && variableValue.GetType() == typeof(bool))
            {
                return (bool)variableValue != invert;
            }
            return variableValue;
        }
    }
}
