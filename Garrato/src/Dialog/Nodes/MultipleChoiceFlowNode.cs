/*
 * Presents a list of player choices in a dialog graph and sends flow to the output of whichever
 * choice is picked. Ports are built from the serialized choice list: one bool condition input and
 * one flow output per choice, plus a fail output for each choice whose stat check branches. On
 * entry the NPC can speak first; the node then builds a statement list in which hidden choices are
 * null, so indices stay aligned with the outputs. It hands that list to the graph together with a
 * selection callback. Choice conditions are enabled when the graph starts and disabled when it
 * stops.
 */
using Garrato.Nodes;
using Garrato.UI;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), ContextDefinedInputs(typeof(Flow)), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class MultipleChoiceFlowNode : DialogFlowNode
    {
        /// <summary>
        /// Edited outside the default inspector; the port arrays below are sized from its count
        /// each time ports register, and index i in every array refers to availableChoices[i].
        /// </summary>
        [SerializeField, HideInInspector] private List<Choice> availableChoices = new List<Choice>();

        /// <summary>
        /// When set, the NPC says npcSpeakStatement first, and the choices appear only after that
        /// statement completes.
        /// </summary>
        [SerializeField] private bool enableNpcSpeak;
        [SerializeField, HideInInspector] private Statement npcSpeakStatement;

        private ValueInput<bool>[] conditions;
        private FlowOutput[] outputs;
        private FlowOutput[] outputFailBranches;
        /// <summary>
        /// Flow that entered the node, kept so OnOptionSelect can continue it after the selection
        /// callback arrives.
        /// </summary>
        private Flow flow;

        public override string name { get; } = string.Format("MULTIPLE CHOICE");

        /// <summary>
        /// Binds each choice's condition to the graph's agent and blackboard so Check can be called
        /// when the choices are shown; choices with no condition are skipped.
        /// </summary>
        public override void OnGraphStarted()
        {
            foreach (Choice availableChoice in availableChoices)
            {
                if (availableChoice.condition != null)
                    availableChoice.condition.Enable(graphAgent, graphBlackboard);
            }
        }

        public override void OnGraphStoped()
        {
            foreach (Choice availableChoice in availableChoices)
            {
                if (availableChoice.condition != null)
                    availableChoice.condition.Disable();
            }
        }

        protected override void RegisterPorts()
        {
            StartPortRows();
            var input = AddFlowInput("In", Begin, "input");

            PortRow row = new PortRow();
            row.input = input;
            row.HideAllLabels();
            row.HideAllIcons();
            row.goToTop = true;
            AddPortRow(row);

            // Entries of outputFailBranches stay null for choices without a branching stat check.
            outputs = new FlowOutput[availableChoices.Count];
            outputFailBranches = new FlowOutput[availableChoices.Count];
            conditions = new ValueInput<bool>[availableChoices.Count];
            for (int i = 0; i < availableChoices.Count; i++)
            {
                Choice choice = availableChoices[i];
                // Ports are keyed by the choice index as text, e.g. "2" for the third choice and
                // "2_Fail" for its fail branch.
                outputs[i] = AddFlowOutput("", i.ToString());
                conditions[i] = AddValueInput<bool>("", i.ToString());
                // A default of true means an unconnected condition input does not hide the choice.
                conditions[i].SetDefaultAndSerializedValue(true);

                // Only checks that branch on failure get their own output; a failed non-branching
                // check instead hides the choice in ShowMultipleChoice.
                if (choice.EnableCheck && choice.choiceCheck.EnableBranching())
                    outputFailBranches[i] = AddFlowOutput("Fail Stat Check", $"{i}_Fail");

                System.Action content = () => { };

                PortRow row2 = new PortRow();
                row2.input = conditions[i];
                row2.output = outputs[i];
                row2.content = content;
                row2.HideAllLabels();

                AddPortRow(row2);

                if (choice.EnableCheck && choice.choiceCheck.EnableBranching())
                {
                    PortRow row3 = new PortRow();
                    row3.output = outputFailBranches[i];
                    AddPortRow(row3);
                }
            }
        }

        /// <summary>
        /// With NPC speech enabled, ShowMultipleChoice becomes the statement's continuation and
        /// runs only once the speech is done, not now.
        /// </summary>
        private void Begin(Flow f)
        {
            flow = f;
            if (enableNpcSpeak)
            {
                Graph.SetSpeakValue(new StatementInfo(npcSpeakStatement, ShowMultipleChoice));
                return;
            }
            ShowMultipleChoice();
        }

        private void ShowMultipleChoice()
        {
            List<Statement> options = new List<Statement>();
            for (int i = 0; i < availableChoices.Count; i++)
            {
                // A choice is offered only if its port input is true and its optional condition
                // task passes; a null condition counts as passing.
                bool check = conditions[i].value && (availableChoices[i].condition?.Check(graphAgent, graphBlackboard) ?? true);

                // A failed non-branching check hides the choice, while a failed branching check
                // leaves it visible so picking it can take the fail output.
                if (check && availableChoices[i].EnableCheck && !availableChoices[i].choiceCheck.EnableBranching() && !availableChoices[i].choiceCheck.PassesCheck(flowGraph))
                {
                    check = false;
                }

                // A single-use choice disappears once the graph has recorded entering this node
                // with this index, which OnOptionSelect does through TriggerOnEnterNode.
                if (availableChoices[i].singleUse && Graph.EnteredDialogNodeList.IsNodeChoiceEntered(this, i))
                {
                    check = false;
                }

                // The debug flag shows every choice, ignoring all the checks above.
                if (check || DialogUI.debugDisableConditions)
                {
                    // When a check fails and its fail statement has non-empty text, that fail
                    // statement is shown in place of the normal one.
                    Statement opt = (availableChoices[i].EnableCheck && !availableChoices[i].choiceCheck.PassesCheck(flowGraph) && !string.IsNullOrEmpty(availableChoices[i].choiceCheck.failStatement.text)) ? availableChoices[i].choiceCheck.failStatement : availableChoices[i].statement;
                    opt = opt.ApplyModifiers(Graph, graphBlackboard);
                    // The id joins graph name, node ID and choice index with dots, which tells the
                    // choices of this node apart.
                    opt.id = graph.name + "." + ID + "." + i;

                    options.Add(opt);
                    if (availableChoices[i].EnableCheck)
                    {
                        // Stat-check choices show the check's icon, and the check's suffix is
                        // placed before the text.
                        opt.SetIcon(availableChoices[i].choiceCheck.GetIcon());
                        opt.text = availableChoices[i].choiceCheck.GetSuffix(Graph) + opt.text;
                    }
                }
                else
                {
                    // The null placeholder keeps each list position equal to its choice index, so
                    // the selected index maps straight onto outputs.
                    options.Add(null);
                }
            }

            MultipleChoiceInfo mcInfo = new MultipleChoiceInfo(options, OnOptionSelect);
            Graph.SetMultipleChoice(mcInfo);
        }

        private void OnOptionSelect(int index)
        {
            // An index outside the outputs, e.g. -1, ends the branch instead of continuing.
            if (index >= outputs.Length || index < 0)
            {
                Graph.TriggerBranchEnd();
                return;
            }

            Choice choice = availableChoices[index];
            // TryGiveXP is called for every choice that has a check, before routing, whether the
            // check passes or fails.
            if (choice.EnableCheck)
                choice.choiceCheck.TryGiveXP(flowGraph);

            // Failed branching checks go to the fail output; a non-branching check never routes
            // here.
            if (choice.EnableCheck && choice.choiceCheck.EnableBranching() && !choice.choiceCheck.PassesCheck(flowGraph))
            {
                if (HasConnections(outputFailBranches[index]))
                {
                    // The entry is recorded before the output is called, which is what later hides
                    // single-use choices.
                    Graph.TriggerOnEnterNode(this, index);
                    outputFailBranches[index].Call(new Flow());
                }
                else
                {
                    Graph.TriggerBranchEnd();
                }
                return;
            }

            // An unconnected output ends the branch through the graph.
            if (HasConnections(outputs[index]))
            {
                Graph.TriggerOnEnterNode(this, index);
                outputs[index].Call(flow);
            }
            else
            {
                Graph.TriggerBranchEnd();
            }
        }
    }
}
