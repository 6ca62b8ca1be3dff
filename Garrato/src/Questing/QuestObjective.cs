/*
 * Describes one objective inside a quest phase and reacts to its lifecycle: quest start and end,
 * objective start and end, phase end and loaded state. Initiate stores the owning instance and
 * phase, then hooks the attached CharacterQuestObject's death action so the objective can succeed
 * or fail when that character dies. Starting the objective creates markers from the attached quest
 * object under one ID built from the quest and objective IDs; ending the objective or the phase,
 * or a manual removal, clears every marker with that ID. The startedObjective flag makes the end
 * handlers run once per start.
 */
using System;
using Garrato.Dialog;
using Garrato.RecordSystem;
using Garrato.UI;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.Questing
{
    [Serializable]
    public class QuestObjective
    {
        public enum ObjectiveType
        {
            Required,
            Optional,
            Hidden
        }

        public enum SingleCharacterDeath
        {
            doNothing,
            succeedObjective,
            failObjective
        }

        /// <summary>
        /// Read by OnStateSet: a failed objective then fails the whole quest when the caller allows
        /// quest state changes.
        /// </summary>
        public bool failQuestOnObjectiveFail;

        public int objectiveID;
        public string objectiveName;
        public string objectiveInfo;
        public string journalEntry;
        public string comments;

        public ObjectiveType type;

        public bool enableAttachedObject;
        /// <summary>
        /// Looked up among the quest's objects both for the death hook and for marker creation.
        /// </summary>
        public int attachedObjectID;

        public bool onSucceedGoToPhase;
        public int goToPhaseID;

        public SingleCharacterDeath onSingleCharacterDeath = SingleCharacterDeath.doNothing;

        public bool enableMarker;
        public SceneMarkerData marker;

        [NonSerialized] private QuestInstance questInstance;
        [NonSerialized] public QuestPhase owningPhase;
        /// <summary>
        /// Set by OnObjectiveStart and LoadState and cleared by the end handlers; while false,
        /// OnObjectiveEnd and OnPhaseEnd return without doing anything.
        /// </summary>
        private bool startedObjective = false;

        public QuestObjective(int id)
        {
            objectiveID = id;
        }

        private string GetMarkerID(QuestInstance instance)
        {
            // Example: questID "q1" and objectiveID 3 give "objectivemarker_auto_q1_3"; one ID
            // covers every marker instance this objective creates.
            return "objectivemarker_auto_" + instance.questData.questID + "_" + objectiveID;
        }

        public void Initiate(QuestInstance instance, QuestPhase phase)
        {
            questInstance = instance;
            owningPhase = phase;
            OnQuestStart(instance);
        }

        public void LoadState(QuestState state, QuestInstance questInstance)
        {
            // Only objectives of the current phase in a started quest are restored; the marker is
            // recreated unless the instance records it as manually removed for this phase and
            // objective.
            if (state == QuestState.started && questInstance.GetCurrentPhaseID() == owningPhase.phaseID)
            {
                startedObjective = true;
                if (enableMarker && !questInstance.IsObjectiveMarkerManuallyRemoved(owningPhase.phaseID, objectiveID))
                {
                    CreateMarker(questInstance);
                }
            }
        }

        public void OnQuestStart(QuestInstance questInstance)
        {
            CharacterQuestObject characterObject = questInstance.questData.GetQuestObject(attachedObjectID) as
                CharacterQuestObject;

            if (characterObject != null)
            {
                // With no record reference, no death hook is added and the objective resolves at
                // once according to onSingleCharacterDeath; doNothing leaves it unchanged.
                if (characterObject.CharacterRecordReference == null)
                {
                    if (onSingleCharacterDeath == SingleCharacterDeath.failObjective)
                    {
                        questInstance.SetObjectiveState(this, QuestState.failed, true);
                    }

                    if (onSingleCharacterDeath == SingleCharacterDeath.succeedObjective)
                    {
                        questInstance.SetObjectiveState(this, QuestState.succeeded, true);
                        return;
                    }

                    return;
                }

                // Each call adds another subscription; OnQuestEnd removes one.
                characterObject.OnCharacterDeath += OnAttachedCharacterDeath;
            }
        }

        public void OnQuestEnd(QuestInstance instance)
        {
            CharacterQuestObject characterObject = instance.questData.GetQuestObject(attachedObjectID) as
                CharacterQuestObject;

            if (characterObject != null)
            {
                characterObject.OnCharacterDeath -= OnAttachedCharacterDeath;
            }
        }

        public void OnObjectiveStart(QuestInstance instance)
        {
            startedObjective = true;
            if (enableMarker && !instance.IsObjectiveMarkerManuallyRemoved(owningPhase.phaseID, objectiveID))
            {
                CreateMarker(instance);
            }
        }

        private void CreateMarker(QuestInstance instance)
        {
            QuestObject questObject = instance.questData.GetQuestObject(attachedObjectID);

            string markerID = GetMarkerID(instance);

            // The count depends on the object type: one entry per record for a group object, one
            // or zero for a single character.
            SceneMarkerData[] instances = questObject.CreateMarkerInstances(marker, instance.questData);

            if (instances.Length == 0)
            {
                Debug.LogWarning("Could not create any markers for object " + questObject.objectName);
            }

            for (int i = 0; i < instances.Length; i++)
            {
                if (instances[i] == null) continue;

                instances[i].id = markerID;

                WorldSingleton<QuestManager>.Instance.AddMarker(instances[i]);
            }
        }

        public void OnObjectiveEnd(QuestInstance instance, bool success, bool allowPhaseChange)
        {
            if (!startedObjective) return;
            startedObjective = false;
            // A phase jump needs success, onSucceedGoToPhase and allowPhaseChange all to be true.
            if (success && onSucceedGoToPhase && allowPhaseChange) instance.SetCurrentPhaseID(goToPhaseID);

            if (enableMarker)
            {
                WorldSingleton<QuestManager>.Instance.RemoveMarkers(GetMarkerID(instance));
            }
        }

        /// <summary>
        /// Unlike the end handlers, this removes markers whether or not enableMarker is set or the
        /// objective has started.
        /// </summary>
        public void ManuallyRemoveMarkers(QuestInstance instance)
        {
            WorldSingleton<QuestManager>.Instance.RemoveMarkers(GetMarkerID(instance));
        }

        public void OnPhaseEnd(QuestInstance instance)
        {
            if (!startedObjective) return;
            startedObjective = false;

            if (enableMarker)
            {
                WorldSingleton<QuestManager>.Instance.RemoveMarkers(GetMarkerID(instance));
            }
        }

        public void OnStateSet(QuestState state, bool allowQuestStateChange)
        {
            if (failQuestOnObjectiveFail && state == QuestState.failed && allowQuestStateChange)
            {
                questInstance.SetQuestState(QuestState.failed);
            }
        }

        private void OnAttachedCharacterDeath(CharacterBase character)
        {
            // Ignores a death that arrives before Initiate has stored the instance.
            if (questInstance == null) return;

            if (onSingleCharacterDeath == SingleCharacterDeath.failObjective)
            {
                questInstance.SetObjectiveState(this, QuestState.failed, true);
            }

            if (onSingleCharacterDeath == SingleCharacterDeath.succeedObjective)
            {
                questInstance.SetObjectiveState(this, QuestState.succeeded, true);
            }
        }
    }
}
