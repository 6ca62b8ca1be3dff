/*
 * Defines two dialog flow nodes. TopicFlowNode offers a topic to the player. Through ITopicNode it
 * returns either one processed statement or an empty list, which hides the topic. When the topic
 * is chosen, OnExecute can first have the NPC speak, and then RunTopic fires either the normal
 * output or the failed-check output. The ports it creates depend on whether a branching check is
 * enabled at the moment RegisterPorts runs. UpdateAutoDialogChecksNode forces a target NPC to
 * re-run its auto-greeting check and then passes the flow on.
 */
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using NodeCanvas.DialogueTrees;
using Garrato.Questing;
using Garrato.Nodes;

namespace Garrato.Dialog.Nodes
{ 
    [Category("Dialog")]
    [ColorAttribute("b3ff7f")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class TopicFlowNode : DialogConditionTaskFlowNode, ITopicNode
    {
        [SerializeField]
        private Statement statement = new Statement("Topic Text");
        [SerializeField]
        public string topicTag = "";
        public ChoiceCheck check = new ChoiceCheck();
        public bool enableCheck;
        /// <summary>
        /// True only when the flag is set and the check reports itself valid, so an incomplete
        /// check is ignored everywhere EnableCheck is read.
        /// </summary>
        public bool EnableCheck
        {
            get { return enableCheck && check.IsValid(); }
        }

        public override string name
        {
            get { return "➥ TOPIC"; }
        }

        [SerializeField] private int importance; 
        [SerializeField] private bool isDebugNode; 
        [SerializeField] private bool enableNpcSpeak; 

        /// This particular statement will be used instead of the topic choice text when the topic is being evaluated on npc dialog
        [SerializeField] 
        [HideInInspector]
        private Statement npcSpeakStatement; 

        /// <summary>
        /// When set, the topic is hidden once this node has been entered at choice index 0, which
        /// RunTopic records through TriggerOnEnterNode(this, 0).
        /// </summary>
        [SerializeField] [HideInInspector] 
        private bool singleUse; 

        int ITopicNode.Importance
        {
             get { return importance; }
         }

         string ITopicNode.TopicTag
         {
             get { return topicTag; }
         }

         /// <summary>
         /// Returns at most one statement, and each early return with an empty list hides the topic
         /// from the choices.
         /// </summary>
         List<Statement> ITopicNode.GetTopicStatements()
         {
             // Debug topics appear only in the editor or in development builds.
             if (isDebugNode && !Application.isEditor && !Debug.isDebugBuild)
             {
                 return new List<Statement>();
             }
             if (singleUse && Graph.EnteredDialogNodeList.IsNodeChoiceEntered(this, 0))
             {
                 return new List<Statement>();
             }
             if (!PassesConditions())
             {
                 return new List<Statement>();
             }
             // Without branching, a failed check hides the topic entirely; with branching, the
             // topic stays visible and may show the fail text instead.
             if (EnableCheck && !check.EnableBranching() && !check.PassesCheck(flowGraph))
             {
                 return new List<Statement>();
             }
             // A failing check can only reach this line when branching is on, so the fail
             // statement replaces the normal text only in that case, and only if its text is not
             // empty.
             Statement textToUse = (EnableCheck && !check.PassesCheck(flowGraph) && !string.IsNullOrEmpty(check.failStatement.text)) ? check.failStatement : statement;
             Statement processedStatement = textToUse.ApplyModifiers(Graph, graphBlackboard);
             // The id has the form graphName.nodeID.0, where 0 is this node's only choice index.
             processedStatement.id = graph.name + "." + ID.ToString() + "." + 0.ToString();
            
             if (isDebugNode)
             {
                 processedStatement.text = "[Debug] " + processedStatement.text;
             }
             if (EnableCheck)
             {
                 processedStatement.SetIcon(check.GetIcon());
                 // The suffix is prepended after the debug marker, so a debug node shows the
                 // suffix, then "[Debug] ", then the text.
                 processedStatement.text = check.GetSuffix(Graph) + processedStatement.text;
             }

             List<Statement> list = new List<Statement>();
             list.Add(processedStatement);
             return list;
         }

         void ITopicNode.SelectTopicIndex(int index)
         {
             //NO AVAILABLE INDICES
         }


         // When the player chooses a topic, this begins running
         protected override Status OnExecute(Component agent, IBlackboard blackboard)
         {
            // RunTopic is handed over as the callback for the NPC line, so the node stays Running
            // until that callback finishes it with Success.
            if (enableNpcSpeak)
            {
                Statement processedStatement = npcSpeakStatement.ApplyModifiers(Graph, graphBlackboard);
                Graph.SetSpeakValue(new StatementInfo(processedStatement, RunTopic));
                return Status.Running;
            }
            else 
            {
                RunTopic();
                return Status.Success;
            }
         }

         /// <summary>
         /// Awards check XP whenever a valid check is enabled, whether it passes or fails, then
         /// follows one output; if the chosen output has no connection, it ends the branch instead
         /// of entering the node.
         /// </summary>
         void RunTopic()
         {
            if (EnableCheck)
            {
                check.TryGiveXP(flowGraph);
            }
            if (EnableCheck && check.EnableBranching() && !check.PassesCheck(flowGraph))
            {
               if (HasConnections(startCheckFail)) 
                {
                    // Both outputs record entry at index 0, so a single-use topic is used up
                    // whether the check passed or failed.
                    Graph.TriggerOnEnterNode(this, 0);
                    startCheckFail.Call(new Flow());
                }
                else 
                {
                    Graph.TriggerBranchEnd();
                }
            }
            else
            {
                if (HasConnections(start))
                {
                    Graph.TriggerOnEnterNode(this, 0);
                    start.Call(new Flow());
                }
                else 
                {
                    Graph.TriggerBranchEnd();
                }
            }


            // This matters on the npc-speak path, where OnExecute already returned Running before
            // this method ran.
            SetStatus(Status.Success);
        }

        private FlowOutput start; 
        private FlowOutput startCheckFail; 

        /// <summary>
        /// The port layout is fixed when ports are registered, so changing enableCheck or the
        /// check's branching needs the ports rebuilt; the IDs "output" and "output_fail" keep
        /// connections when the label switches between Success and Out.
        /// </summary>
        protected override void RegisterPorts () {
            bool enableBranching = EnableCheck && check.EnableBranching();
            start = AddFlowOutput(enableBranching ? "Success" : "Out", "output" );
            // The inherited conditionInput defaults to true when left unconnected.
            conditionInput = AddValueInput<bool>("Show Topic", "");
            conditionInput.SetDefaultAndSerializedValue(true);

            StartPortRows();

            var row = new PortRow
            {
                input = conditionInput, 
                output = start,
                goToTop = true
            };
            row.HideAllLabels();
            row.hideOutputIcons = true;
            AddPortRow(row);

            if (enableBranching)
            {
                // Created only with branching; otherwise startCheckFail stays null, and RunTopic
                // touches it only on the branching path.
                startCheckFail = AddFlowOutput("Fail Stat Check", "output_fail");
                row = new PortRow
                {
                    output = startCheckFail
                };
                row.hideOutputIcons = true;
                AddPortRow(row);
            }
        }

    }


    [Category("Dialog")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class UpdateAutoDialogChecksNode : DialogFlowNode
    {

        public bool customDistance;
        public CharacterGraphRef targetCharacter = new CharacterGraphRef();
        public float customDistanceValue = 6.0f;

        FlowOutput output; 

        protected override void RegisterPorts () 
        {
            var input = AddFlowInput("In", In, "input");
            output = AddFlowOutput("Out", "output");
            var row = new PortRow
            {
                input = input,
                output = output, 
                goToTop = true
            };
            row.HideAllLabels();
            row.HideAllIcons();

            StartPortRows();
            AddPortRow(row);
        }

        /// <summary>
        /// Flow continues even when the target is not an NPC, and -1 is passed when no custom
        /// distance is chosen.
        /// </summary>
        private void In(Flow f)
        {
            var npc = targetCharacter.GetCharacter(this) as NonPlayerCharacter;
            if (npc != null) 
            {
                npc.UpdateAutoGreetingCheck(force: true, customDistance: (customDistance ? customDistanceValue : -1.0f));
            }
            if (HasConnections(output))
            {
                output.Call(f);
            }
        }

    }
}
