using System.Collections.Generic;
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Sirenix.OdinInspector;
using Garrato.Nodes;
using Garrato.UI;

using SerializableCallback;
using System;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog")]
    [Color("b3ff7f")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class MultiTopicFlowNode : DialogFlowNode, ITopicNode
    {
        [SerializeField]
        List<Choice> choices = new List<Choice>();

        [SerializeField]
        int importance;

        [SerializeField]
        public string topicTag = "";

        ValueInput<bool>[] conditions;

        FlowOutput[] outputs;
        FlowOutput[] outputFailBranches;

        int selectedIndex;

        public override string name
        {
            get
            {
                return "➥ MULTI TOPIC";
            }
        }
        int ITopicNode.Importance { get { return importance; } }
        string ITopicNode.TopicTag { get { return topicTag; } }

        List<Statement> ITopicNode.GetTopicStatements()
        {
            List<Statement> statements = new List<Statement>();
            for (int i = 0; i < choices.Count; i++)
            {
                bool passed;
                if(conditions[i].value)
                {
                    var condition = choices[i].condition;
                    if(condition == null)
                    {
                        passed = true;
                    }
                    else{
                        passed = condition.Check(graphAgent, graphBlackboard);
                    }
                }
                else{
                    passed = false;
                }
                

                if(choices[i].singleUse && Graph.EnteredDialogNodeList.IsNodeChoiceEntered(this, i))
                {
                    passed = false;
                }

                if(passed && choices[i].EnableCheck && !choices[i].choiceCheck.EnableBranching() && !choices[i].choiceCheck.PassesCheck(flowGraph))
                {
                    passed = false;
                }

                if (DialogUI.debugDisableConditions)
                {
                    passed = true;
                }

                if (passed)
                {
                    Statement originaltatement = choices[i].EnableCheck && !choices[i].choiceCheck.PassesCheck(flowGraph) && !string.IsNullOrEmpty(choices[i].choiceCheck.failStatement.text) ? choices[i].choiceCheck.failStatement : choices[i].statement;
                    Statement statement = originaltatement.ApplyModifiers(Graph, graphBlackboard);
                    statement.id = graph.name + "." + ID + "." + i;

                    if (choices[i].EnableCheck)
                    {
                        statement.SetIcon(choices[i].choiceCheck.GetIcon());
                        statement.text = choices[i].choiceCheck.GetSuffix(Graph) + statement.text;
                    }
                    statements.Add(statement);
                }
                else{
                    statements.Add(null);
                }
            }

            return statements;
        }

        void ITopicNode.SelectTopicIndex(int index)
        {
            if (choices[index].EnableCheck)
            {
                choices[index].choiceCheck.TryGiveXP(flowGraph);
            }
            selectedIndex = index;
        }
        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            RunTopic();
            return Status.Success;
        }

        void RunTopic()
        {
            Choice c = choices[selectedIndex];
            if (c.EnableCheck && c.choiceCheck.EnableBranching() && !c.choiceCheck.PassesCheck(this.flowGraph))
            {
                if (HasConnections(outputFailBranches[selectedIndex]))
                {
                    Graph.TriggerOnEnterNode(this, selectedIndex);
                    outputFailBranches[selectedIndex].Call(default(Flow));
                }
                else{
                    Graph.TriggerBranchEnd();
                }
                
            }
            else
            {
                if (HasConnections(outputs[selectedIndex]))
                {
                    Graph.TriggerOnEnterNode(this, selectedIndex);
                    outputs[selectedIndex].Call(default(Flow));
                }
                else
                {
                    Graph.TriggerBranchEnd();
                }
            }
        }


        protected override void RegisterPorts()
        {
            StartPortRows();

            PortRow header = new PortRow();
            header.HideAllLabels();
            header.HideAllIcons();
            header.goToTop = true;
            AddPortRow(header);

            // Topic content
            outputs = new FlowOutput[choices.Count];
            outputFailBranches = new FlowOutput[choices.Count];
            conditions = new ValueInput<bool>[choices.Count];
            for (int i = 0; i < choices.Count; i++)
            {
                Choice choice = choices[i];
                FlowOutput output = AddFlowOutput("", i.ToString());
                outputs[i] = output;

                conditions[i] = AddValueInput<bool>("", i.ToString());
                conditions[i].SetDefaultAndSerializedValue(true);

                if (choice.EnableCheck && choice.choiceCheck.EnableBranching())
                {
                    outputFailBranches[i] = AddFlowOutput("Fail Stat Check", string.Format("{0}_Fail", i));

                }

                Action content = delegate
                {
#if UNITY_EDITOR
                    conditionsPortDrawer.DrawInstance(choice.condition);
#endif
                };
                PortRow r = new PortRow() { input = conditions[i], output = output, content = content };
                r.HideAllLabels();

                AddPortRow(r);

                if (choice.EnableCheck && choice.choiceCheck.EnableBranching())
                {
                    PortRow row2 = new PortRow();
                    row2.output = outputFailBranches[i];
                    AddPortRow(row2);
                }
            }
            
        }

        public override void OnGraphStarted()
        {
            foreach (Choice c in choices)
            {
                if (c.condition != null)
                {
                    c.condition.Enable(graphAgent, graphBlackboard);
                }
            }
        }

        public override void OnGraphStoped()
        {
            foreach (Choice c in choices)
            {
                if (c.condition != null)
                {
                    c.condition.Disable();
                }
            }
        }
    }
}
