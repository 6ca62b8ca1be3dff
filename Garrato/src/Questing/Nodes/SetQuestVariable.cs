/*
 * This flow node writes a value into a quest variable and also exposes the variable's current
 * value. The variable is either a referenced QuestVariable addressed by its friendlyID, or a
 * custom name on a chosen quest. customVariable picks the mode, and the ShowIf attributes show
 * only that mode's fields in the inspector. Ports are typed from the variable's type, defaulting
 * to bool. For custom int or float variables, any operation other than Set combines the stored
 * value with the incoming one before writing.
 */
using Garrato.Nodes;
using FlowCanvas;
using ParadoxNotion;
using ParadoxNotion.Design;
using System;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Name("Set Quest Variable", 10)]
    [Category("Quest")]
    [Description("Set a Quest value")]
    public class SetQuestVariable : RaltadexFlowNode
    {
        public bool customVariable;
        [ShowIf("customVariable", 1)]
        public string customVariableName;
        [ShowIf("customVariable", 1)]
        public QuestVariable.QuestVariableType customVariableType;
        [ShowIf("customVariable", 1)]
        public QuestGraphRef customVariableQuest = new QuestGraphRef();
        [ShowIf("customVariable", 0)]
        public QuestVariableGraphRef variableRef = new QuestVariableGraphRef();
        [HideInInspector] public OperationMethod operation;

        /// <summary>
        /// The title shows the variable's type name; for an int variable it reads "Set Quest
        /// Int32", and with no resolvable type it ends after "Set Quest ".
        /// </summary>
        public override string name
        {
            get { return "Set Quest " + GetVariableType()?.Name; }
        }

        Type GetVariableType()
        {
            if (customVariable)
                return QuestVariable.GetTypeFromQuestVarType(customVariableType);
            else
                return variableRef.GetVariable(this)?.type ?? null;
        }

        protected override void RegisterPorts()
        {
            // Falling back to bool means the value ports are still created when the referenced
            // variable does not resolve.
            Type variableType = (GetVariableType() ?? typeof(bool));

            FlowOutput output = AddFlowOutput("Out");
            ValueInput valueIn = AddValueInput("Value", variableType);
            ValueOutput valueOut = AddValueOutput("Value", variableType, delegate () { return GetValue(); });

            // The delegate captures the local valueIn and output, so each flow writes the current
            // input value and then continues.
            FlowInput input = AddFlowInput("In", delegate (Flow f)
            {
                DoSet(valueIn.value);
                output.Call(f);
            });

            StartPortRows();
            PortRow port = new PortRow(input, output, true, false, true);
            AddPortRow(port);
            AddPortRow(valueIn, valueOut);
        }

        void DoSet(object value)
        {
            QuestData quest;

            if (customVariable)
            {
                quest = customVariableQuest.GetQuest(this);
                if (quest == null)
                    return;

                // With operation Add, a stored value of 3 and an incoming value of 2 write 5, and
                // a missing stored value counts as 0. Only int and float are combined; values of
                // other types are written as given whatever the operation.
                if (value != null && operation != OperationMethod.Set)
                {
                    if (value.GetType() == typeof(int))
                    {
                        value = OperationTools.Operate(quest.GetInstance().GetVariable<int>(customVariableName, 0), (int)value, operation);
                    }
                    if (value.GetType() == typeof(float))
                    {
                        value = OperationTools.Operate(quest.GetInstance().GetVariable<float>(customVariableName, 0.0f), (float)value, operation);
                    }
                }

                quest.GetInstance().SetVariable(customVariableName, value);
            }
            else
            {
                // In referenced mode operation is not consulted, and the incoming value is written
                // as received.
                QuestVariable v = variableRef.GetVariable(this);
                if (v == null)
                    return;

                quest = variableRef.GetQuest();
                quest.GetInstance().SetVariable(v.friendlyID, value);
            }
        }

        /// <summary>
        /// When the quest is disabled, an error is logged but the value is still read and returned.
        /// </summary>
        public object GetValue()
        {
            QuestData quest;

            if (customVariable)
            {
                if (customVariableQuest.GetQuest(this)?.disabled == true)
                    Debug.LogError("QUEST SYSTEM :: Referencing a disabled quest! " + customVariableQuest.GetQuest(this).questName);

                quest = customVariableQuest.GetQuest(this);

                if (quest == null)
                    return null;

                return quest.GetInstance().GetVariable(customVariableName);
            }
            else
            {
                if (variableRef.GetQuest()?.disabled == true)
                    Debug.LogError("QUEST SYSTEM :: Referencing a disabled quest! " + variableRef.GetQuest().questName);

                QuestVariable v = variableRef.GetVariable(this);
                if (v == null)
                    return null;

                return variableRef.GetQuest().GetInstance().GetVariable(v.friendlyID);
            }
        }
    }
}
