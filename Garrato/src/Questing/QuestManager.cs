/*
 * Owns the runtime quest instances, the journal, the quest display order and the scene markers,
 * and persists them through the IComponentSaver calls. Init rebuilds the quest dictionary, journal
 * and custom marker list from the built asset table, initiates one QuestInstance per enabled quest
 * with a non-blank ID, refills the graph pool and starts listening for character deaths.
 * CreateState, SaveState and LoadState walk the same quest list with the same skip rules, and
 * LoadState depends on Init having filled the quest dictionary, since journal and order entries
 * for unknown IDs are dropped. Markers live in one list announced through onAddMarkers and
 * onRemoveMarkers; of them, only custom markers are saved, as descriptions that LoadState turns
 * back into marker instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Garrato.Dialog;
using Garrato.UI;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Garrato.Questing
{
    [RequireComponent(typeof(StaticSaveComponent))]
    [ScanClassForReload]
    public class QuestManager : WorldSingleton<QuestManager>, IComponentSaver
    {
        /// <summary>
        /// Filled lazily by QuestDatas; Init sets it to null so the next access rescans the asset
        /// table.
        /// </summary>
        private List<QuestData> scannedQuestDatas;

        [NonSerialized] public List<JournalEntry> journalEntries = new List<JournalEntry>();
        /// <summary>
        /// Quest IDs in the order they were first added; TryAddQuestToOrder keeps the list free of
        /// duplicates.
        /// </summary>
        private List<string> questOrder = new List<string>();
        /// <summary>
        /// SaveState doesn't store this list; after a load, markers return only through custom
        /// marker info and through QuestObjective.LoadState.
        /// </summary>
        public List<SceneMarkerData> markers { get; private set; } = new List<SceneMarkerData>();


        /// <summary>
        /// Keyed by questID; null until Init runs, and both GetQuestInstance overloads, Update and
        /// OnDestroy check or depend on it.
        /// </summary>
        private Dictionary<string, QuestInstance> quests;
        private QuestData activeQuest;
        /// <summary>
        /// Descriptions of markers added outside objectives, kept so LoadState can rebuild them.
        /// </summary>
        private List<CustomQuestMarkerInfo> customAddedMarkers;

        public Action<SceneMarkerData> onAddMarkers;
        public Action<SceneMarkerData> onRemoveMarkers;
        public Action OnQuestJournalAddition;

        #region Generic

        public Action<QuestInstance> OnQuestStart;
        public Action<QuestInstance> OnQuestSuccess;
        public Action<QuestInstance> OnQuestFail;
        public Action<QuestInstance, int> OnQuestPhaseInfoChange;

        public List<string> QuestOrder => questOrder;
        public QuestData ActiveQuest { get => activeQuest; set => activeQuest = value; }

        public List<QuestData> QuestDatas
        {
            get
            {
                if (scannedQuestDatas == null) scannedQuestDatas = BuiltLookupTable.GetAssetsOfType<QuestData>();
                return scannedQuestDatas;
            }
        }

        public void TryAddQuestToOrder(string questID)
        {
            if (!questOrder.Contains(questID)) questOrder.Add(questID);
        }

        void IComponentSaver.Init()
        {
            scannedQuestDatas = null;
            
            // Set before any quest is initiated, so code reached from Initiate through Instance
            // finds this manager.
            Instance = this;
            
            // Must exist before GetQuestInstance below, which returns null while the dictionary is
            // null.
            quests = new Dictionary<string, QuestInstance>();
            journalEntries = new List<JournalEntry>();

            customAddedMarkers = new List<CustomQuestMarkerInfo>();

            // Null, disabled, stage-mode-excluded and blank-ID quests get no instance here; only a
            // blank ID logs an error. CreateState and SaveState skip the same cases.
            foreach (var quest in QuestDatas)
            {
                if (quest == null) continue;

                if (quest.disabled) continue;

                if (quest.disableInStageMode && GarratoMaster.Instance.stageMode) continue;

                if (string.IsNullOrWhiteSpace(quest.questID))
                {
                    Debug.LogError($"Quest ID for {quest.name} is empty, this is not allowed");
                    continue;
                }

                GetQuestInstance(quest).Initiate();
            }

            List<ObjectFlowGraph> allGraphs = BuiltLookupTable.GetAssetsOfType<ObjectFlowGraph>();
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // The pool is emptied before every ObjectFlowGraph in the build is prewarmed, so
            // entries from before this Init don't remain.
            GraphPool.Instance.ClearPool();
            foreach (var graph in allGraphs)
            {
                GraphPool.Instance.Prewarm(graph, 2);
            }

            stopwatch.Stop();

            // OnDestroy removes a separately created delegate for the same target and method,
            // which delegate equality treats as the same handler.
            MessagingSystem.AddListener<CharacterDeathMessage>(new Action<CharacterBase, DamageContext>(OnCharacterDeath));
        }

        void IComponentSaver.CreateState()
        {
            foreach (var quest in QuestDatas)
            {
                if (quest == null) continue;

                if (quest.disabled) continue;

                if (quest.disableInStageMode && GarratoMaster.Instance.stageMode) continue;

                if (string.IsNullOrWhiteSpace(quest.questID)) continue;


                GetQuestInstance(quest).CreateState();
            }
        }

        ComponentState IComponentSaver.SaveState(SaveReason reason)
        {
            QuestManagerState state = new QuestManagerState();

            // The live lists are stored by reference, not copied.
            state.journalEntries = journalEntries;
            state.states = new Dictionary<QuestData, QuestSaveState>();
            state.questOrder = questOrder;

            foreach (var quest in QuestDatas)
            {
                if (quest == null) continue;

                if (quest.disabled) continue;

                if (quest.disableInStageMode && GarratoMaster.Instance.stageMode) continue;

                if (string.IsNullOrWhiteSpace(quest.questID)) continue;

                // GetQuestInstance(QuestData) creates a missing instance, so this is null only
                // while quests is null.
                if (GetQuestInstance(quest) == null) continue;

                state.states.Add(quest, GetQuestInstance(quest).SaveState());
            }

            state.customMarkers = customAddedMarkers;
            state.activeQuest = activeQuest;


            return state;
        }

        void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason)
        {
            // Relies on Init having run: journal and order entries survive only if their quest ID
            // is already a key in quests.
            QuestManagerState state = (QuestManagerState)saveData;


            foreach (var entry in state.journalEntries)
            {
                // Entries with an empty quest ID are kept as well.
                if (string.IsNullOrEmpty(entry.questID) || quests.ContainsKey(entry.questID))
                {
                    journalEntries.Add(entry);
                    continue;
                }

                Debug.Log("SAVESTATE :: Found old quest id " + entry.questID + " in journal entries, skipping");
            }

            // Appends to whatever questOrder already holds; the list isn't cleared first.
            foreach (var entry in state.questOrder)
            {
                if (quests.ContainsKey(entry))
                {
                    questOrder.Add(entry);
                    continue;
                }

                Debug.Log("SAVESTATE :: Found old quest id " + entry + " in quest order, skipping");
            }

            foreach (var stateFound in state.states)
            {
                if (state == null) continue;

                if (stateFound.Key.disabled) continue;

                if (stateFound.Key.disableInStageMode && GarratoMaster.Instance.stageMode) continue;

                // Creates the instance if it is missing, keyed by the saved QuestData's questID.
                QuestInstance instance = GetQuestInstance(stateFound.Key);

                if (instance != null)
                {
                    instance.LoadState(stateFound.Value);
                    continue;
                }

                Debug.Log($"SAVESTATE :: Found old quest id {stateFound.Key} in quest states, skipping");
            }

            if (state.customMarkers != null)
            {
                // The saved list replaces the current one wholesale rather than being merged.
                customAddedMarkers = state.customMarkers;

                foreach (var customMarker in customAddedMarkers)
                {
                    // With autoCreate, an ID still present in QuestDatas gets an instance even if
                    // Init skipped that quest; an ID no longer in QuestDatas yields null.
                    QuestInstance instance = GetQuestInstance(customMarker.questID, true);

                    if (instance == null)
                    {
                        Debug.Log("SAVESTATE :: Found old quest id " + customMarker.questID +
                                  " with custom quest marker, skipping");
                        continue;
                    }

                    QuestObject questObject = instance.questData.GetQuestObject(customMarker.objectID);

                    if (questObject == null)
                    {
                        Debug.Log(
                            $"SAVESTATE :: Found old quest object {customMarker.objectID} with custom quest marker, skipping");
                        continue;
                    }

                    SceneMarkerData[] instances = questObject.CreateMarkerInstances(customMarker.marker, instance.questData);

                    if (instances != null)
                    {
                        for (int i = 0; i < instances.Length; i++)
                        {
                            if (instances[i] == null) continue;

                            Debug.Log($"SAVESTATE :: Creating custom marker {customMarker.objectID} ");

                            // Every instance created for one custom marker gets the saved
                            // markerID, so a later RemoveMarkers(markerID) removes them together.
                            instances[i].id = customMarker.markerID;

                            Instance.AddMarker(instances[i]);
                        }
                    }
                }
            }

            // The active quest is restored last, after the journal, quest states and markers.
            activeQuest = state.activeQuest;
        }

        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0;
        }

        [Serializable]
        public class QuestManagerState : ComponentState
        {
            public Dictionary<QuestData, QuestSaveState> states;
            public List<JournalEntry> journalEntries;
            public List<string> questOrder;
            public QuestData activeQuest;
            public List<CustomQuestMarkerInfo> customMarkers;
        }

        #endregion

        #region Markers

        [Serializable]
        public class CustomQuestMarkerInfo
        {
            public SceneMarkerData marker;
            public string markerID;
            public string questID;
            public int objectID;
        }

        /// <summary>
        /// Entries with blank content are dropped before anything is stored.
        /// </summary>
        public void AddJournalEntry(JournalEntry entry, bool showAlerts)
        {
            if (string.IsNullOrWhiteSpace(entry.content)) return;

            journalEntries.Add(entry);

            // Non-short-circuit &: both sides are always evaluated, so GarratoGame.instance must
            // not be null here.
            if (GarratoGame.instance.gameUI != null&showAlerts) OnQuestJournalAddition?.Invoke();
        }


        /// <summary>
        /// Stores the questID rather than the QuestData so LoadState can find the quest by ID; a
        /// markerID that is already saved is logged and ignored, keeping the first entry.
        /// </summary>
        public void SaveCustomAddedMarkers(string markerID, QuestData quest, int objectID, SceneMarkerData marker)
        {
            CustomQuestMarkerInfo existing = customAddedMarkers.FirstOrDefault(m => m.markerID == markerID);
            if (existing != null)
            {
                Debug.LogError("Trying to add duplicate custom marker " + markerID);
                return;
            }

            customAddedMarkers.Add(new CustomQuestMarkerInfo()
            {
                questID = quest.questID,
                objectID = objectID,
                markerID = markerID,
                marker = marker
            });
        }

        /// <summary>
        /// Removes only the saved description; markers already in the scene stay until
        /// RemoveMarkers is called with the same ID.
        /// </summary>
        public void RemoveCustomAddedMarkers(string markerID)
        {
            CustomQuestMarkerInfo existing = customAddedMarkers.FirstOrDefault(m => m.markerID == markerID);

            if (existing != null)
            {
                customAddedMarkers.Remove(existing);
            }
        }

        /// <summary>
        /// Listeners receive each marker after it is already in the list.
        /// </summary>
        public void AddMarker(SceneMarkerData marker)
        {
            markers.Add(marker);
            onAddMarkers?.Invoke(marker);
        }

        public void RemoveMarker(SceneMarkerData marker)
        {
            markers.Remove(marker);
            onRemoveMarkers?.Invoke(marker);
        }

        /// <summary>
        /// Matches are collected first because removing from markers inside its own foreach would
        /// throw InvalidOperationException; each removal fires onRemoveMarkers.
        /// </summary>
        public void RemoveMarkers(string id)
        {
            List<SceneMarkerData> removeList = new List<SceneMarkerData>();

            foreach (var marker in markers)
            {
                if (marker.id == id) removeList.Add(marker);
            }

            for (int i = 0; i < removeList.Count; i++)
            {
                RemoveMarker(removeList[i]);
            }
        }

        #endregion

        /// <summary>
        /// An ID already in quests returns its instance; otherwise, with autoCreate, the first
        /// matching QuestData in QuestDatas gets a new instance, and without it the result is null.
        /// </summary>
        public QuestInstance GetQuestInstance(string id, bool autoCreate = true)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;

            if (quests.ContainsKey(id)) return quests[id];

            if (autoCreate)
            {
                QuestData questData = QuestDatas.FirstOrDefault(n => n != null && n.questID == id);
                if (questData == null) return null;

                QuestInstance instance = new QuestInstance(questData);
                quests.Add(id, instance);
                return instance;
            }

            return null;
        }

        /// <summary>
        /// Unlike the string overload, this creates an instance for any QuestData with a non-blank
        /// ID, even one absent from QuestDatas; if two QuestData share an ID, the first one seen
        /// owns the instance.
        /// </summary>
        public QuestInstance GetQuestInstance(QuestData questData)
        {
            if (questData == null || quests == null) return null;

            if (string.IsNullOrWhiteSpace(questData.questID)) return null;

            if (!quests.ContainsKey(questData.questID)) quests[questData.questID] = new QuestInstance(questData);

            return quests[questData.questID];
        }

        /// <summary>
        /// Unknown IDs are ignored.
        /// </summary>
        public void DeleteQuestInstance(string id)
        {
            if (quests.ContainsKey(id)) quests.Remove(id);
        }

        private void OnDestroy()
        {
            MessagingSystem.RemoveListener<CharacterDeathMessage>(new Action<CharacterBase, DamageContext>(OnCharacterDeath));

            // Without Init there are no instances to destroy.
            if (quests == null) return;

            foreach (var quest in QuestDatas)
            {
                if (quest == null) continue;

                var instance = GetQuestInstance(quest);

                instance?.Destroy();
            }
        }

        private void Update()
        {
            // Ticks every instance each frame; QuestInstance.Update must not add or remove entries
            // in quests while this foreach runs.
            if (quests == null) return;

            foreach (var quest in quests)
            {
                if (quest.Value == null) continue;

                quest.Value.Update();
            }
        }

        /// <summary>
        /// Only the first marker whose record matches the dead character is removed, because of the
        /// break below.
        /// </summary>
        private void OnCharacterDeath(CharacterBase character, DamageContext context)
        {
            List<SceneMarkerData> removeList = new List<SceneMarkerData>();

            foreach (var marker in markers)
            {
                if (marker.record != character.Record) continue;

                removeList.Add(marker);
                break;
            }

            foreach (var marker in removeList)
            {
                RemoveMarker(marker);
            }
        }
    }
}
