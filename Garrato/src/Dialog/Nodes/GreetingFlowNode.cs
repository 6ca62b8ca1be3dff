/*
 * Entry node for a conversation: it has no flow input and starts when the graph executes it.
 * `OnExecute` records the entry, optionally applies a topic tag filter and fires "On Trigger". It
 * then speaks its greeting and rests until `OnSpeakContinue` is called back. `PassesConditions`
 * adds a single-use test on top of the inherited port and task checks, while `importance` and
 * `autoDialog` are exposed for callers choosing among greetings.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Sirenix.OdinInspector;
using Garrato.Nodes;
using Garrato.UI;
using SerializableCallback;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog")]
    [Color("7fb2ff")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class GreetingFlowNode : DialogConditionTaskFlowNode
    {
        [SerializeField, HideInInspector]
        Statement statement = new Statement("Greeting Topic");

        [SerializeField]
        int importance;

        [SerializeField]
        bool enableTagFilter;

        [SerializeField]
        string topicTagFilter;

        [SerializeField]
        bool singleUse;

        [SerializeField]
        bool autoDialog;

        [SerializeField]
        bool enableOnTriggerNode;

        FlowOutput start;
        FlowOutput onEnableOutput;
        public bool IsAutoDialog { get { return autoDialog; } }

        public Statement EditorGetStatement()
        {
            return statement;
        }

        public override string name
        {
            get
            {
                if (autoDialog)
                {
                    return "GREETING (AUTO FORCE)";
                }
                if (!enableTagFilter)
                {
                    return "GREETING";
                }
                return "GREETING [" + topicTagFilter + "]";

            }
        }

        public override bool PassesConditions()
        {

            // Greetings use choice index 0 for entry records, matching the index written by
            // `TriggerOnEnterNode` in `OnExecute`.
            if (singleUse && singleUse && Graph.EnteredDialogNodeList.IsNodeChoiceEntered(this, 0))
                return false;

            return base.PassesConditions();
        }

        protected override void RegisterPorts()
        {
            start = AddFlowOutput("Out");
            // Defaulting the port to true means an unwired "Show Greeting" input never blocks the
            // greeting.
            conditionInput = AddValueInput<bool>("Show Greeting");
            conditionInput.SetDefaultAndSerializedValue(true);

            PortRow r = new PortRow() { input = conditionInput, output = start };
            r.HideAllLabels();
            r.hideOutputIcons = true;
            r.goToTop = true;

            StartPortRows();
            AddPortRow(r);

            if(enableOnTriggerNode)
            {
                onEnableOutput = AddFlowOutput("On Trigger");
                AddPortRow(null, onEnableOutput);
            }
        }

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            // The entry is recorded before anything else runs, so a single-use greeting is already
            // marked when the later steps fire.
            Graph.TriggerOnEnterNode(this, 0);

            if (enableTagFilter)
            {
                Graph.EnableTopicTagFilter(topicTagFilter);
            }

            if(enableOnTriggerNode)
            {
                // "On Trigger" runs synchronously, before the greeting statement is built and
                // spoken.
                onEnableOutput.Call(default(Flow));
            }

            Statement modifiedStatement = statement.ApplyModifiers(Graph, graphBlackboard);

            Graph.SetSpeakValue(new StatementInfo(modifiedStatement, OnSpeakContinue));

            // `Resting` leaves the node waiting; flow resumes only when the speech callback
            // `OnSpeakContinue` fires.
            return Status.Resting;
        }

        /// <summary>
        /// After the greeting is acknowledged, flow follows "Out" if it is wired, and otherwise the
        /// branch ends.
        /// </summary>
        void OnSpeakContinue()
        {
            if(HasConnections(start))
            {
                start.Call(default(Flow));
            }
            else
            {
                Graph.TriggerBranchEnd();
            }
        }

        public int GetImportance()
        {
            return importance;
        }
    }
}
