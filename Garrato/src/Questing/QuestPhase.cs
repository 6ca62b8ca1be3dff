/*
 * A quest phase: a named step with journal text and an ordered list of objectives. The owning
 * quest instance drives it. Initiate passes the instance to each objective, OnPhaseStart marks
 * every objective as started, OnPhaseEnd notifies each objective, and LoadObjectiveStates restores
 * saved states by position.
 */
using FlowCanvas.Nodes;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Questing
{
    [System.Serializable]
    public class QuestPhase
    {
        [SerializeField] public string phaseName = "";
        [SerializeField] public string journalEntry = "";
        [SerializeField] public string phaseInfo = "";
        [SerializeField] public string comments = "";
        [SerializeField] public List<QuestObjective> questObjectives = new List<QuestObjective>();
        [SerializeField] public int phaseID;
        [SerializeField] public bool singleObjectiveRequired;

        public QuestPhase(int id)
        {
            phaseID = id;
        }

        public void Initiate(QuestInstance instance)
        {
            foreach (QuestObjective objective in questObjectives)
            {
                objective.Initiate(instance, this);
            }
        }
        public void LoadObjectiveStates(List<QuestState> questStates, QuestInstance questInstance)
        {
            // States are matched to objectives by list position, so reordering objectives changes
            // which saved state each one receives; extra states are ignored, and objectives beyond
            // the saved count keep their current state.
            for (int i = 0; i < questStates.Count; i++)
            {
                if (i >= questObjectives.Count)
                    continue;
                questObjectives[i].LoadState(questStates[i], questInstance);
            }
        }

        /// <summary>
        /// Linear search that returns the first objective with this ID, or null.
        /// </summary>
        public QuestObjective GetObjective(int objectiveID)
        {
            for (int i = 0; i < questObjectives.Count; i++)
            {
                if (questObjectives[i].objectiveID == objectiveID)
                    return questObjectives[i];
            }
            return null;
        }
        public List<string> GetObjectiveNames()
        {
            List<string> names = new List<string>();
            for (int i = 0; i < questObjectives.Count; i++)
            {
                // A name already in the output gets its ID appended; for example two objectives
                // named Talk with IDs 2 and 5 give Talk and Talk [ID:5].
                if (names.Contains(questObjectives[i].objectiveName))
                    names.Add(questObjectives[i].objectiveName + " [ID:" + questObjectives[i].objectiveID + "]");
                else
                    names.Add(questObjectives[i].objectiveName);
            }
            return names;
        }

        public void OnPhaseStart(QuestInstance instance)
        {
            for (int i = 0; i < questObjectives.Count; i++)
            {
                instance.SetObjectiveState(questObjectives[i], QuestState.started, false);
            }
        }
        public void OnPhaseEnd(QuestInstance instance)
        {
            for (int i = 0; i < questObjectives.Count; i++)
            {
                questObjectives[i].OnPhaseEnd(instance);
            }
        }
    }
}
