/*
 * Attaches a quest's dialog graph to characters when they spawn, either for one character record
 * or for a group of them, and draws in-game gizmos and scene markers for those characters.
 * Initialize prewarms the graph pool, then stops for manually enabled dialog or a finished quest;
 * otherwise it subscribes spawn handlers that call AddDialogAssetToCharacter. The group object
 * either listens on each listed record, or in filtered global mode listens on CharacterManager and
 * attaches the graph to current and later characters that pass the faction and race-group filters
 * and don't already list the graph. The single-character object also forwards record death events
 * through its OnCharacterDeath action, which QuestObjective subscribes to.
 */
using System;
using System.Collections.Generic;
using Garrato.Dialog;
using Garrato.RecordSystem;
using Garrato.UI;
using Garrato.Utility;
using Sirenix.Serialization;
using Unity.Mathematics;
using UnityEngine;

namespace Garrato.Questing
{
    [Serializable]
    public class CharacterGroupQuestObject : QuestObject
    {
        /// <summary>
        /// Chooses the wiring Initialize sets up: true listens only on the records in
        /// characterRecords, false watches all characters and applies the four filter lists below.
        /// </summary>
        public bool recordListMode = true;

        /// <summary>
        /// In record-list mode, the records that get the dialog graph; in both modes, the source of
        /// one marker per entry in CreateMarkerInstances and of the gizmos.
        /// </summary>
        public List<CharacterRecordContainer> characterRecords = new List<CharacterRecordContainer>();

        /// <summary>
        /// Whitelists require every listed entry to be present (all of them, not any); blacklists
        /// reject on any single match; empty lists impose nothing.
        /// </summary>
        public List<Faction> whitelistFactions = new List<Faction>();
        public List<Faction> blacklistFactions = new List<Faction>();

        public List<RaceGroup> whitelistRaceGroups = new List<RaceGroup>();
        public List<RaceGroup> blacklistRaceGroups = new List<RaceGroup>();

        [NonSerialized, OdinSerialize] public QuestDialogGraph dialogGraph = new QuestDialogGraph();

        public CharacterGroupQuestObject(int id) : base(id)
        {
        }

        public override void DrawGizmos(bool editorScene, bool hideLabels)
        {
            foreach (var recordContainer in characterRecords)
            {
                // Gizmos are drawn only in the game view; in the editor scene the loop does
                // nothing.
                if (!editorScene)
                {
                    if (recordContainer?.record?.GetRecord() is not CharacterRecord record) continue;

                    Vector3 pos = record.GetPosition();

                    // The spawned character's live transform overrides the record's stored
                    // position, so the circle and label follow the character.
                    if (record.SpawnedCharacter != null) pos = record.SpawnedCharacter.transform.position;

                    Drawing.Draw.ingame.CircleXZ(pos, 0.1f, Color.green);

                    if (!hideLabels)
                    {
                        Drawing.Draw.ingame.Label2D(pos + new Vector3(0, 0.2f, 0), objectName, 15, Color.green);
                    }
                }
            }
        }

        public override void Initialize(QuestInstance instance)
        {
            // Prewarming runs before the early returns below, so it happens even when nothing is
            // attached afterwards.
            if (dialogGraph?.flowGraph?.graph != null)
            {
                GraphPool.Instance.Prewarm(dialogGraph.flowGraph.graph, 5);
            }

            QuestState state = instance.GetQuestState();

            // Manually enabled dialog is not attached here, and finished quests attach nothing.
            if (dialogGraph.form == QuestDialogGraph.QuestDialogGraphForm.EnableManual)
            {
                return;
            }

            if (state == QuestState.failed || state == QuestState.succeeded)
            {
                return;
            }

            if (recordListMode)
            {
                EnableRecordListMode();
            }
            else
            {
                EnableFilteredGlobalMode();
            }
        }

        private void EnableFilteredGlobalMode()
        {
            // Subscribing first means later spawns are handled too; characters already present are
            // fed through the same handler by hand.
            CharacterManager.Instance.OnSpawn += OnFilteredGlobalSpawn;
            foreach (var character in CharacterManager.Instance.GetCharacters(false))
            {
                OnFilteredGlobalSpawn(character);
            }
        }

        private void EnableRecordListMode()
        {
            for (int i = 0; i < characterRecords.Count; i++)
            {
                // Entries whose reference doesn't resolve to a CharacterRecord are skipped without
                // a message.
                if (characterRecords[i].record.GetRecord() is not CharacterRecord record) continue;

                record.OnCharacterSpawn += OnRecordListCharacterListSpawnInternal;
            }
        }

        public override SceneMarkerData[] CreateMarkerInstances(SceneMarkerData marker, QuestData owningQuest)
        {
            // One slot per record, in list order; each slot holds whatever
            // CreateMarkerInstanceForChar returns, and the callers shown skip null slots.
            SceneMarkerData[] instances = new SceneMarkerData[characterRecords.Count];

            for (int i = 0; i < characterRecords.Count; i++)
            {
                instances[i] = CreateMarkerInstanceForChar(characterRecords[i].record, marker, owningQuest);
            }

            return instances;
        }

        private void OnFilteredGlobalSpawn(CharacterBase character)
        {
            // The filter isn't run inline; RunFilter is handed to
            // CoroutineManager.RunFrameCoroutine with the character captured by the lambda.
            CoroutineManager.RunFrameCoroutine(() => { RunFilter(character); });
        }

        /// <summary>
        /// Checks factions and then race groups, returning false at the first miss. Example: with
        /// whitelistFactions {A, B}, a character in only A fails at B; with blacklistRaceGroups
        /// {X}, any character whose race groups include X fails.
        /// </summary>
        public bool PassesFilter(CharacterBase character)
        {
            List<Faction> factions = character.Relationships.Factions;
            List<RaceGroup> raceGroups = character.characterData.Race.raceGroups.Get();

            foreach (var filter in whitelistFactions)
            {
                if (!factions.Contains(filter)) return false;
            }

            foreach (var filter in blacklistFactions)
            {
                if (factions.Contains(filter)) return false;
            }


            foreach (var filter in whitelistRaceGroups)
            {
                if (!raceGroups.Contains(filter)) return false;
            }

            foreach (var filter in blacklistRaceGroups)
            {
                if (raceGroups.Contains(filter)) return false;
            }

            return true;
        }

        /// <summary>
        /// Same rules as the CharacterBase overload, but works from data alone: a character's
        /// factions are its startingFactions plus the factions of every module.
        /// </summary>
        public bool PassesFilter(CharacterData characterData)
        {
            // Copies into a new list so the AddRange calls below leave startingFactions unchanged.
            List<Faction> factions = new List<Faction>(characterData.startingFactions.Get());

            foreach (var module in characterData.modules.Get())
            {
                factions.AddRange(module.factions.Get());
            }

            List<RaceGroup> raceGroups = characterData.Race.raceGroups.Get();

            foreach (var filter in whitelistFactions)
            {
                if (!factions.Contains(filter)) return false;
            }

            foreach (var filter in blacklistFactions)
            {
                if (factions.Contains(filter)) return false;
            }


            foreach (var filter in whitelistRaceGroups)
            {
                if (!raceGroups.Contains(filter)) return false;
            }

            foreach (var filter in blacklistRaceGroups)
            {
                if (raceGroups.Contains(filter)) return false;
            }

            return true;
        }

        private void RunFilter(CharacterBase character)
        {
            // A character whose data already lists this flow graph is skipped, so the graph isn't
            // attached twice.
            if (character.characterData.characterGraphs.Get().Contains(dialogGraph.flowGraph)) return;

            if (!PassesFilter(character)) return;

            AddDialogAssetToCharacter(character, dialogGraph);
        }

        private void OnRecordListCharacterListSpawnInternal(CharacterBase character)
        {
            AddDialogAssetToCharacter(character, dialogGraph);
        }
    }

    [Serializable]
    public class CharacterQuestObject : QuestObject
    {
        public CharacterRecordContainer characterRecord = new CharacterRecordContainer();

        [NonSerialized, OdinSerialize] public QuestDialogGraph dialogGraph = new QuestDialogGraph();


        /// <summary>
        /// Every method of this class reads the record through here; a null reference makes
        /// DrawGizmos and Enable return early and CreateMarkerInstances return an empty array.
        /// </summary>
        public RecordReference CharacterRecordReference => characterRecord.record;
        /// <summary>
        /// Raised with the character when the record reports a death; the DamageContext is dropped.
        /// QuestObjective.OnQuestStart subscribes to it.
        /// </summary>
        [NonSerialized] public Action<CharacterBase> OnCharacterDeath;

        public CharacterQuestObject(int id) : base(id)
        {
        }

        public override void DrawGizmos(bool editorScene, bool hideLabels)
        {
            if (!editorScene)
            {
                if (CharacterRecordReference?.GetRecord() is not CharacterRecord characterRecord) return;

                Vector3 pos = characterRecord.GetPosition();

                if (characterRecord.SpawnedCharacter != null) pos = characterRecord.SpawnedCharacter.transform.position;

                Drawing.Draw.ingame.CircleXZ(pos, 0.1f, Color.green);

                if (!hideLabels)
                {
                    Drawing.Draw.ingame.Label2D(pos + new Vector3(0, 0.2f, 0), objectName, 15, Color.green);
                }
            }
        }

        public override void Initialize(QuestInstance instance)
        {
            if (dialogGraph?.flowGraph?.graph != null)
            {
                GraphPool.Instance.Prewarm(dialogGraph.flowGraph.graph, 1);
            }

            QuestState state = instance.GetQuestState();

            // Manual mode returns before the quest state is even checked.
            if (dialogGraph.form == QuestDialogGraph.QuestDialogGraphForm.EnableManual) return;

            if (state == QuestState.failed || state == QuestState.succeeded) return;
            Enable();
        }

        /// <summary>
        /// Each call adds both handlers again, so calling it twice would run each handler twice per
        /// event.
        /// </summary>
        protected void Enable()
        {
            if (CharacterRecordReference?.GetRecord() is not CharacterRecord record) return;

            record.OnCharacterDeath += OnCharacterObjectDeath;
            record.OnCharacterSpawn += OnCharacterObjectSpawn;
        }

        public override SceneMarkerData[] CreateMarkerInstances(SceneMarkerData marker, QuestData owningQuest)
        {
            // Returns an empty array, not null; QuestObjective.CreateMarker logs a warning when it
            // receives zero markers.
            if (CharacterRecordReference == null) return new SceneMarkerData[0];

            SceneMarkerData onlyMarker = CreateMarkerInstanceForChar(CharacterRecordReference, marker, owningQuest);

            return new SceneMarkerData[] { onlyMarker };
        }

        private void OnCharacterObjectDeath(CharacterBase character, DamageContext context)
        {
            OnCharacterDeath?.Invoke(character);
        }

        private void OnCharacterObjectSpawn(CharacterBase character)
        {
            // The graph is attached again on every spawn of the record's character.
            AddDialogAssetToCharacter(character, dialogGraph);
        }
    }
}
