/*
 * Adds a "Quest" tab to the ImGui debugging screen that lists the non-null quests known to the
 * quest manager, split into enabled and disabled groups, and lets the user inspect phases,
 * objectives, objects, variables and debug entry points. Start builds one QuestInstanceUI per
 * quest to hold the open or closed state of its tree nodes. Draw and DrawQuest look those entries
 * up by QuestData on every frame, and Update uses the same entries to draw gizmos for quests whose
 * header is open. Lookups assume that every quest seen later was already in the list when Start
 * ran.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ImGuiNET;
using Garrato.Questing;
using Garrato.Questing.Nodes;
using Garrato.RecordSystem;

namespace Garrato.UI.Debugging
{
    public class QuestDebugger : MonoBehaviour
    {
        /// <summary>
        /// Kept so OnDestroy can unregister the same tab object that Start registered.
        /// </summary>
        DearDebuggingScreenUI.DearDebuggingTab tab;

        /// <summary>
        /// Per-quest fold-out state with the same shape as the QuestData it was built from (one
        /// entry per phase, per objective within a phase, and per object), so DrawQuest can index
        /// these lists with the indices it uses on the quest data.
        /// </summary>
        class QuestInstanceUI
        {
            public class QuestPhaseUI
            {
                /// <summary>
                /// Holds the last TreeNode result for this phase; DrawQuest overwrites it on each
                /// frame the quest body is drawn.
                /// </summary>
                public bool visible;
                /// <summary>
                /// One flag per objective of the phase, in the same order as phase.questObjectives.
                /// </summary>
                public List<bool> objectives;

                public QuestPhaseUI(QuestPhase phase)
                {
                    visible = false;
                    objectives = new List<bool>();
                    for (int i = 0; i < phase.questObjectives.Count; ++i)
                    {
                        objectives.Add(false);
                    }
                }

            }

            public bool visible;

            public List<QuestPhaseUI> phases;
            public List<bool> objects;
            /// <summary>
            /// Parallel lists: index i of debugEntryIDs and debugEntryNames describe the same
            /// QuestDebugPointNode, so both must grow together. The IDs are later resolved against
            /// the running flow graph instance.
            /// </summary>
            public List<int> debugEntryIDs;
            public List<string> debugEntryNames;

            public QuestInstanceUI(QuestData questData)
            {
                visible = false;
                phases = new List<QuestPhaseUI>();
                for (int i = 0; i < questData.phases.Count; ++i)
                {
                    phases.Add(new QuestPhaseUI(questData.phases[i]));
                }

                objects = new List<bool>();
                for (int i = 0; i < questData.objects.Count; ++i)
                {
                    objects.Add(false);
                }

                debugEntryIDs = new List<int>();
                debugEntryNames = new List<string>();
                // A quest with no flow graph or no graph set gets empty entry lists, which makes
                // DrawQuest skip its Entry Points section.
                if (questData.flowGraph?.graph != null)
                {
                    foreach (var v in questData.flowGraph.graph.GetAllNodesOfType<QuestDebugPointNode>())
                    {
                        debugEntryIDs.Add(v.ID);
                        debugEntryNames.Add(v.debugPointName);
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by the QuestData object itself; filled once in Start and read by Update, Draw and
        /// DrawQuest.
        /// </summary>
        private Dictionary<QuestData, QuestInstanceUI> uiData;

        /// <summary>
        /// Registers the tab with Draw as its callback before building the UI state; null entries
        /// in QuestDatas are skipped here, and the other methods skip them too before any lookup.
        /// </summary>
        void Start()
        {
            tab = new DearDebuggingScreenUI.DearDebuggingTab("Quest", Draw);
            DearDebuggingScreenUI.RegisterTab(tab);

            uiData = new Dictionary<QuestData, QuestInstanceUI>();
            foreach (QuestData qData in QuestManager.Instance.QuestDatas)
            {
                if (qData != null)
                    uiData.Add(qData, new QuestInstanceUI(qData));
            }
        }

        /// <summary>
        /// Draws gizmos for the objects of each quest whose collapsing header was open on the last
        /// Draw.
        /// </summary>
        void Update()
        {
            foreach (QuestData qData in QuestManager.Instance.QuestDatas)
            {
                if(qData != null && uiData[qData].visible)
                {
                    foreach(QuestObject qObject in qData.objects)
                    {
                        qObject.DrawGizmos(false, false);
                    }
                }
            }
        }

        void OnDestroy()
        {
            DearDebuggingScreenUI.UnregisterTab(tab);
        }

        /// <summary>
        /// Draws the body of one opened quest header. The Indent at the start is matched by the
        /// Unindent at the end or in the early return, and each TreeNode that returns true is
        /// matched by a TreePop, as ImGui requires. When lostFocus is true the teleport buttons are
        /// not drawn.
        /// </summary>
        void DrawQuest(QuestData quest, bool lostFocus)
        {
            QuestInstanceUI questUI = uiData[quest];
            QuestInstance questInstance = QuestManager.Instance.GetQuestInstance(quest);

            ImGui.Indent();
            // With a null instance the ?. call yields null, so the label shows the quest name
            // marked as failed to initialise instead of a state, and the check below then ends the
            // body.
            ImGui.Text("State: " + (questInstance?.ToString() == null ? quest.name + " [FAILED TO INIT]" : questInstance.GetQuestState().ToString()));
            if (questInstance == null)
            {
                ImGui.Unindent();
                return;
            }
            // -1 means no phase is active; for any other ID the phase is looked up twice, once for
            // its name and once for its ID.
            if (questInstance.GetCurrentPhaseID() != -1)
                ImGui.Text($"Current Phase: {quest.GetPhase(questInstance.GetCurrentPhaseID()).phaseName}({quest.GetPhase(questInstance.GetCurrentPhaseID()).phaseID})");
            else
                ImGui.Text("Current Phase: None");

            ImGui.Text("Phases:");
            ImGui.Indent();
            for (int i = 0; i < quest.phases.Count; ++i)
            {
                // The TreeNode result both decides whether the children are drawn and updates the
                // fold-out flag in questUI.
                questUI.phases[i].visible = ImGui.TreeNode($"{ quest.phases[i].phaseName }({ quest.phases[i].phaseID })");
                if(questUI.phases[i].visible)
                {
                    ImGui.Text("Objectives:");
                    // Objectives are counted from the UI list built in the constructor but read
                    // from quest.phases[i].questObjectives with the same index j, so both must
                    // have the same length.
                    for (int j = 0; j < questUI.phases[i].objectives.Count; ++j)
                    {
                        QuestObjective objective = quest.phases[i].questObjectives[j];
                        questUI.phases[i].objectives[j] = ImGui.TreeNode($"{objective.objectiveName}({objective.objectiveID})");
                        // TreePop sits inside this branch because ImGui pushes a tree level only
                        // when TreeNode returns true.
                        if(questUI.phases[i].objectives[j])
                        {
                            ImGui.Indent();
                            ImGui.Text("State: " + questInstance.GetObjectiveState(quest.phases[i], j).ToString());
                            ImGui.Unindent();
                            ImGui.TreePop();
                        }
                    }
                    ImGui.TreePop();
                }
            }
            ImGui.Unindent();

            ImGui.Text("Objects:");
            ImGui.Indent();
            for (int o = 0; o < quest.objects.Count; ++o)
            {
                if(ImGui.TreeNode($"{quest.objects[o].objectName}({quest.objects[o].objectID})"))
                {
                    if(quest.objects[o] is LocationQuestObject)
                    {
                        if (!lostFocus && ImGui.Button("Teleport To Location"))
                        {
                            LocationQuestObject locationObject = (LocationQuestObject)quest.objects[o];
                            DearDebuggingScreenUI.DelayTeleport(locationObject.locationPosition, locationObject.locationMap);
                        }
                    }
                    if(quest.objects[o] is CharacterQuestObject)
                    {
                        // The cast, both null-conditional steps and the as-cast all feed one null
                        // check, so a missing reference, a missing record or a record of another
                        // type all show "No Record Attached".
                        CharacterRecord characterRecord = ((CharacterQuestObject)quest.objects[o])?.CharacterRecordReference?.GetRecord() as CharacterRecord;
                        if(characterRecord == null)
                        {
                            ImGui.Text("No Record Attached");
                            // This TreePop must come before continue, or the node opened above
                            // would stay pushed while the loop moves to the next object.
                            ImGui.TreePop();
                            continue;
                        }
                        ImGui.Text("Character Name: " + characterRecord.InstancedCharacterData.CharName);
                        if (!lostFocus && ImGui.Button("Teleport To Character"))
                        {
                            // The target is lifted 2 units above the character, e.g. a character
                            // at (10, 0, 5) gives a teleport to (10, 2, 5).
                            DearDebuggingScreenUI.DelayTeleport(characterRecord.GetPosition() + Vector3.up * 2f, characterRecord.transform.GetMapData());
                        }
                    }
                    ImGui.TreePop();
                }
            }
            ImGui.Unindent();

            if (ImGui.TreeNode("Variables:"))
            {

                foreach (string variable in questInstance.GetVariableNames())
                {
                    // A variable whose value is null is shown as NULL.
                    ImGui.Text($"{variable}: " + (questInstance.GetVariable(variable)?.ToString() ?? "NULL"));
                }
                ImGui.TreePop();
            }
            // Entry buttons appear only when the quest has debug point nodes and its runtime flow
            // graph instance exists.
            if (questUI.debugEntryIDs.Count > 0 && quest.GetInstance().FlowGraphInstance != null)
            {
                ImGui.Text("Entry Points:");
                ImGui.Indent();
                for (int i = 0; i < questUI.debugEntryIDs.Count; ++i)
                {
                    if (ImGui.Button(questUI.debugEntryNames[i]))
                    {
                        // The IDs were gathered from QuestDebugPointNode nodes of the graph asset;
                        // the node with the same ID in the running instance is cast back to that
                        // type before EnterPoint is called.
                        var node = quest.GetInstance().FlowGraphInstance.GetNodeWithID(questUI.debugEntryIDs[i]);
                        ((QuestDebugPointNode)node).EnterPoint();
                    }
                }
                ImGui.Unindent();
            }
            ImGui.Unindent();
        }

        /// <summary>
        /// Quests are sorted by name once and the sorted list is walked twice, first for enabled
        /// and then for disabled quests, so each non-null quest appears in exactly one group and
        /// keeps one shared fold-out flag.
        /// </summary>
        void Draw(bool lostFocus)
        {
            ImGui.Text("Enabled Quests");
            List<QuestData> quests = WorldSingleton<QuestManager>.Instance.QuestDatas.OrderBy(q => q?.questName).ToList();
            foreach (QuestData quest in quests)
            {
                if (quest == null)
                    continue;

                if (quest.disabled == true)
                    continue;
                QuestInstanceUI questUI = uiData[quest];

                // While the screen has lost focus the header is not drawn and the previous visible
                // value is kept, so a quest that was open keeps drawing its body.
                if (!lostFocus)
                {
                    questUI.visible = ImGui.CollapsingHeader($"{quest.questName}({quest.questID})");
                }
                if (questUI.visible)
                {
                    DrawQuest(quest, lostFocus);
                }
            }

            ImGui.Text("Disabled Quests");
            foreach (QuestData quest in quests)
            {
                if (quest == null)
                    continue;
                if (quest.disabled == false)
                    continue;
                QuestInstanceUI questUI = uiData[quest];

                if (!lostFocus)
                {
                    questUI.visible = ImGui.CollapsingHeader($"{quest.questName}({quest.questID})");
                }
                if (questUI.visible)
                {
                    DrawQuest(quest, lostFocus);
                }
            }
        }
    }
}
