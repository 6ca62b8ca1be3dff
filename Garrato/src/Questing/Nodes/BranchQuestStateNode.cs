/*
 * Flow and value nodes that fetch a quest's runtime instance from the world QuestManager and
 * branch on, or report, its state or current phase. Each one resolves quest data through a graph
 * reference, asks WorldSingleton<QuestManager> for the instance, and compares GetQuestState or
 * GetCurrentPhaseID with the node's settings. The flow-branch nodes call at most one output per
 * run. Nodes holding a QuestGraphRef fire nothing when the quest does not resolve, and the full
 * phase branch also fires nothing when no phase output matches. GetQuestPhaseNode,
 * GetQuestStateNode and CheckQuestStateNode fall back to -1, unstarted and false for a missing
 * quest.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion;
using UnityEngine;
using Garrato.Nodes;
using RaltadexFlowNode = Garrato.Nodes.RaltadexFlowNode;

namespace Garrato.Questing.Nodes
{
    /// <summary>
    /// Sends the flow to one of four outputs by quest state; any state other than succeeded, failed
    /// or unstarted goes to "Started".
    /// </summary>
    [Category("Quest")]
    [Name("Full Branch Quest State", 0)]
    [Color("bf7fff")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class BranchQuestStateNode : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();

        FlowOutput unStarted;
        FlowOutput failed;
        FlowOutput success;
        FlowOutput started;

        protected override void RegisterPorts()
        {
            StartPortRows();

            // The input gets its own top row with labels and icons hidden; each output then gets a
            // row of its own beneath it.
            var input = AddFlowInput("In", Begin, "input");
            var inputRow = new PortRow { input = input };
            inputRow.HideAllLabels();
            inputRow.HideAllIcons();
            inputRow.goToTop = true;
            AddPortRow(inputRow);

            unStarted = AddFlowOutput("Unstarted");
            started = AddFlowOutput("Started");
            failed = AddFlowOutput("Failed");
            success = AddFlowOutput("Success");

            AddPortRow(null, unStarted);
            AddPortRow(null, started);
            AddPortRow(null, failed);
            AddPortRow(null, success);
        }

        void Begin(Flow f)
        {
            var questData = quest?.GetQuest(this);
            // An unresolved quest ends the flow here and no output is called.
            if (questData == null)
            {
                return;
            }

            var questInstance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(questData);

            var state = questInstance.GetQuestState();

            if (state == QuestState.succeeded)
            {
                success.Call(f);
            }
            else if (state == QuestState.failed)
            {
                failed.Call(f);
            }
            else if (state == QuestState.unstarted)
            {
                unStarted.Call(f);
            }
            else
            {
                // Covers started and any other state value not tested above.
                started.Call(f);
            }
        }
    }

    /// <summary>
    /// Fires True when the quest's state equals the configured state and False otherwise; invert
    /// swaps the two. Example: state = failed, quest failed, invert set, so False fires.
    /// </summary>
    [Category("Quest")]
    [Name("Branch Quest State", 0)]
    [Color("bf7fff")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class SingleBranchQuestStateNode : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();

        public QuestState state;

        public bool invert;

        FlowOutput trueFlow;
        FlowOutput falseFlow;

        protected override void RegisterPorts()
        {
            var input = AddFlowInput("In", Begin, "input");

            trueFlow = AddFlowOutput("True", "true");
            falseFlow = AddFlowOutput("False", "false");
        }

        void Begin(Flow f)
        {
            var questData = quest?.GetQuest(this);
            if (questData == null)
            {
                return;
            }

            var questInstance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(questData);
            var questState = questInstance.GetQuestState();

            if (state == questState)
            {
                if (invert)
                {
                    falseFlow.Call(f);
                }
                else
                {
                    trueFlow.Call(f);
                }
            }
            else
            {
                if (invert)
                {
                    trueFlow.Call(f);
                }
                else
                {
                    falseFlow.Call(f);
                }
            }
        }
    }

    /// <summary>
    /// Works like the full state branch, but the in-progress case is split by current phase, with
    /// one output per phase in the quest data.
    /// </summary>
    [Category("Quest")]
    [Name("Full Branch Quest Phase", 0)]
    [Color("bf7fff")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class BranchQuestPhaseNode : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();

        FlowOutput unStarted;
        FlowOutput failed;
        FlowOutput success;
        FlowOutput[] outputs;

        protected override void RegisterPorts()
        {
            StartPortRows();

            var input = AddFlowInput("In", Begin, "input");
            var inputRow = new PortRow { input = input };
            inputRow.HideAllLabels();
            inputRow.HideAllIcons();
            inputRow.goToTop = true;
            AddPortRow(inputRow);

            // Phase outputs come from the quest data that is available when ports are registered.
            // If the quest cannot be resolved at that point, only the input row exists and the
            // state outputs are not created either.
            if (quest == null || quest.GetQuest(this) == null)
            {
                return;
            }

            unStarted = AddFlowOutput("Unstarted");
            failed = AddFlowOutput("Completed Failed");
            success = AddFlowOutput("Completed Success");

            AddPortRow(null, unStarted);
            AddPortRow(null, failed);
            AddPortRow(null, success);

            var questData = quest.GetQuest(this);
            // Each output's ID is the phase's phaseID as a string, which Begin uses to find the
            // output for the current phase. Example: phases with IDs 10 and 20 give outputs with
            // IDs "10" and "20".
            outputs = new FlowOutput[questData.phases.Count];
            for (int i = 0; i < questData.phases.Count; i++)
            {
                var phase = questData.phases[i];
                outputs[i] = AddFlowOutput(phase.phaseName, phase.phaseID.ToString());
                AddPortRow(new PortRow { output = outputs[i] });
            }
        }

        void Begin(Flow f)
        {
            var questData = quest?.GetQuest(this);
            if (questData == null)
            {
                return;
            }

            var questInstance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(questData);

            var state = questInstance.GetQuestState();

            if (state == QuestState.succeeded)
            {
                success.Call(f);
            }
            else if (state == QuestState.failed)
            {
                failed.Call(f);
            }
            else if (state == QuestState.unstarted)
            {
                unStarted.Call(f);
            }
            else
            {
                // Example: current phase 20 gives "20", which calls the second output. A negative
                // ID, or one with no matching output, fires nothing.
                var pid = questInstance.GetCurrentPhaseID();

                if (pid >= 0)
                {
                    foreach (var item in outputs)
                    {
                        if (item.ID == pid.ToString())
                        {
                            item.Call(f);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fires True when any listed phase (questPhaseRef or an entry in otherPhases) is the current
    /// phase of its quest and, if checkQuestState is set, that quest is also in questState; invert
    /// swaps the outputs. This node always fires one output, and it fires False when no reference
    /// resolves.
    /// </summary>
    [Category("Quest")]
    [Name("Branch Quest Phase", 0)]
    [Color("bf7fff")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class SingleBranchQuestPhaseNode : RaltadexFlowNode
    {
        [HideInInspector]
        public QuestPhaseGraphRef questPhaseRef = new QuestPhaseGraphRef();

        [HideInInspector]
        public List<QuestPhaseGraphRef> otherPhases = new List<QuestPhaseGraphRef>();

        /// <summary>
        /// When false, the state test is skipped and only the phase has to match.
        /// </summary>
        [HideInInspector]
        public bool checkQuestState;

        /// <summary>
        /// Read only when checkQuestState is true, and applied to every listed phase reference.
        /// </summary>
        [HideInInspector]
        public QuestState questState = QuestState.started;

        [HideInInspector]
        public bool invert;

        FlowOutput trueFlow;
        FlowOutput falseFlow;

        protected override void RegisterPorts()
        {
            var input = AddFlowInput("In", Begin, "input");

            trueFlow = AddFlowOutput("True", "true");
            falseFlow = AddFlowOutput("False", "false");
        }

        void Begin(Flow f)
        {
            if (OnCheck())
            {
                if (invert)
                {
                    falseFlow.Call(f);
                }
                else
                {
                    trueFlow.Call(f);
                }
            }
            else
            {
                if (invert)
                {
                    trueFlow.Call(f);
                }
                else
                {
                    falseFlow.Call(f);
                }
            }
        }

        /// <summary>
        /// Returns on the first matching reference; the order affects how many references are
        /// evaluated, not the result.
        /// </summary>
        protected bool OnCheck()
        {
            if (IsPhase(questPhaseRef))
            {
                return true;
            }

            for (int i = 0; i < otherPhases.Count; i++)
            {
                if (IsPhase(otherPhases[i]))
                {
                    return true;
                }
            }

            return false;
        }

        bool IsPhase(QuestPhaseGraphRef questPhase)
        {
            var phase = questPhase.GetPhase(this);

            // Quest doesnt exist
            if (phase == null)
            {
                return false;
            }

            var quest = questPhase.GetQuest();
            // Each phase reference carries its own quest, so phases from different quests can be
            // listed together.
            var isPhase = quest.GetInstance().GetCurrentPhaseID() == phase.phaseID;
            // The state test uses the same quest as the phase, compared against the one node-wide
            // questState.
            var passesStateCheck = !checkQuestState || quest.GetInstance().GetQuestState() == questState;

            return isPhase && passesStateCheck;
        }
    }

    /// <summary>
    /// Value output holding the current phase ID, labelled "Stage ID"; it is -1 when the quest
    /// cannot be resolved.
    /// </summary>
    [Category("Quest")]
    [Name("Get Quest Phase", 0)]
    [ContextDefinedOutputs(typeof(int))]
    [ExecutionPriority(1)]
    public class GetQuestPhaseNode : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();

        protected override void RegisterPorts()
        {
            AddValueOutput<int>("Stage ID", "", GetStage);
        }

        int GetStage()
        {
            var questData = quest.GetQuest(this);
            if (questData == null) return -1;
            var questInstance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(questData);
            return questInstance.GetCurrentPhaseID();
        }
    }

    /// <summary>
    /// Same phase test as SingleBranchQuestPhaseNode, given as a bool value, with inverse flipping
    /// the result. References that do not resolve count as no match, so with inverse set and
    /// nothing resolvable the output is true.
    /// </summary>
    [Category("Quest")]
    [Name("Check Quest Phase", 0)]
    public class CheckQuestPhaseNode : RaltadexFlowNode
    {
        [HideInInspector]
        public QuestPhaseGraphRef questPhaseRef = new QuestPhaseGraphRef();

        [HideInInspector]
        public List<QuestPhaseGraphRef> otherPhases = new List<QuestPhaseGraphRef>();

        [HideInInspector]
        public bool checkQuestState;

        /// <summary>
        /// Left at the enum's default value, unlike SingleBranchQuestPhaseNode, which defaults to
        /// started.
        /// </summary>
        [HideInInspector]
        public QuestState questState;

        [HideInInspector]
        public bool inverse;

        protected override void RegisterPorts()
        {
            AddValueOutput<bool>("Passes", "", OnCheck);
        }

        protected bool OnCheck()
        {
            if (IsPhase(questPhaseRef))
            {
                return !inverse;
            }

            for (int i = 0; i < otherPhases.Count; i++)
            {
                if (IsPhase(otherPhases[i]))
                {
                    return !inverse;
                }
            }

            return inverse;
        }

        bool IsPhase(QuestPhaseGraphRef questPhase)
        {
            var phase = questPhase.GetPhase(this);

            // Quest doesnt exist
            if (phase == null)
            {
                return false;
            }

            var quest = questPhase.GetQuest();
            var isPhase = quest.GetInstance().GetCurrentPhaseID() == phase.phaseID;
            var passesStateCheck = !checkQuestState || quest.GetInstance().GetQuestState() == questState;

            return isPhase && passesStateCheck;
        }
    }

    [Category("Quest")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class GetQuestStateNode : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();

        protected override void RegisterPorts()
        {
            AddValueOutput<QuestState>("State", "", GetState);
        }


        /// <summary>
        /// An unresolved quest reports unstarted, so on this output it looks the same as a quest
        /// that has not begun.
        /// </summary>
        QuestState GetState()
        {
            var questData = quest.GetQuest(this);
            if (questData == null) return QuestState.unstarted;
            var questInstance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(questData);
            return questInstance.GetQuestState();
        }
    }

    [Category("Quest")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class CheckQuestStateNode : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();

        public QuestState questState;

        public bool inverse;

        protected override void RegisterPorts()
        {
            AddValueOutput<bool>("Passes", "", CheckPasses);
        }

        /// <summary>
        /// A missing quest gives false whatever inverse is set to. Example: inverse set and quest
        /// missing gives false, not true.
        /// </summary>
        bool CheckPasses()
        {
            var questData = quest.GetQuest(this);
            if (questData == null) return false;

            var questInstance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(questData);

            if (inverse)
            {
                return !(questInstance.GetQuestState() == questState);
            }
            return questInstance.GetQuestState() == questState;
        }
    }
}
