/*
 * Serializable bundle of one quest's saved progress: variables, nested lists of objective states,
 * the overall state and started flag, the current phase index, object states keyed by int,
 * manually removed markers, and flow-graph variables.
 */
using System.Collections.Generic;
using Garrato.RecordSystem;
using UnityEngine;

namespace Garrato.Questing
{
    [System.Serializable]
    public class QuestSaveState
    {
        public Dictionary<string, object> variables;
        public List<List<QuestState>> objectiveStates;
        public QuestState state;
        public bool started;
        public int currentPhaseIndex;
        public Dictionary<int, object> savedObjectStates;
        public List<QuestInstance.ManuallyRemovedQuestObjectiveMarker> manuallyRemovedMarkers;
        public Dictionary<string, BlackboardWrapper.BlackboardValueState> flowGraphVariables;
    }
}
