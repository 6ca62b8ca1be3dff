/*
 * A variable node with four outputs taken from a character group quest object: spawned characters,
 * their records, unspawned records and all records. In filter mode the spawned characters are
 * taken from CharacterManager and tested with PassesFilter. In record-list mode the group's listed
 * records are resolved. In filter mode the record outputs must scan every NPC record in every map
 * cell, so they log an error and return an empty array unless iDontMindScanningABillionRecords is
 * set. Every read of an output runs the whole collection again.
 */
using System.Collections.Generic;
using Garrato.RecordSystem;
using Garrato.Questing;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;

namespace Garrato.Nodes
{
    [Category("Quest"), Name("Get Character Group Characters")]
    public class GetCharacterGroupCharacters : RaltadexVariableNode
    {
        [QuestObjectFilter(typeof(CharacterGroupQuestObject))]
        public QuestObjectGraphRef characterGroupObject = new QuestObjectGraphRef();

        /// <summary>
        /// This flag is passed inverted to CharacterManager.GetCharacters.
        /// </summary>
        public bool ignorePlayer = true;
        public bool iDontMindScanningABillionRecords = false;
        /// <summary>
        /// This flag only affects the unspawned scan. When set, records without a
        /// CachedCharacterState are left out.
        /// </summary>
        public bool onlyScanDespawnedCharactersIfSpawnedOnce = false;

        protected override void RegisterPorts()
        {
            AddValueOutput<CharacterBase[]>("Spawned Characters", GetSpawnedCharacters);
            AddValueOutput<CharacterRecord[]>("Spawned Character Records", GetSpawnedCharacterRecords);
            // The two record outputs share one method, and the flag selects unspawned-only or all
            // records.
            AddValueOutput<CharacterRecord[]>("Unspawned Character Records", () => GetCharacterRecords(true));
            AddValueOutput<CharacterRecord[]>("All Character Records", () => GetCharacterRecords(false));
        }

        private CharacterBase[] GetSpawnedCharacters()
        {
            List<CharacterBase> chars = new List<CharacterBase>();

            var group = this.characterGroupObject.GetObject<CharacterGroupQuestObject>(this);

            // Filter mode tests each currently known character against the group filter.
            if (!group.recordListMode)
            {
                foreach (var character in WorldSingleton<CharacterManager>.Instance.GetCharacters(!ignorePlayer))
                {
                    if (group.PassesFilter(character))
                        chars.Add(character);
                }

                return chars.ToArray();
            }

            // Record-list mode keeps only entries that resolve to an NPCRecord with a spawned
            // character.
            foreach (var characterContainer in group.characterRecords)
            {
                NPCRecord r = characterContainer.record.GetRecord() as NPCRecord;

                if (r != null && r.SpawnedCharacter != null)
                    chars.Add(r.SpawnedCharacter);
            }

            return chars.ToArray();
        }

        private CharacterRecord[] GetSpawnedCharacterRecords()
        {
            List<CharacterRecord> records = new List<CharacterRecord>();

            var group = this.characterGroupObject.GetObject<CharacterGroupQuestObject>(this);

            // The branches are the same as in GetSpawnedCharacters, but this collects each
            // character's Record instead of the character.
            if (!group.recordListMode)
            {
                foreach (var character in WorldSingleton<CharacterManager>.Instance.GetCharacters(!ignorePlayer))
                {
                    if (group.PassesFilter(character))
                        records.Add(character.Record);
                }

                return records.ToArray();
            }

            foreach (var characterContainer in group.characterRecords)
            {
                NPCRecord r = characterContainer.record.GetRecord() as NPCRecord;

                if (r != null && r.SpawnedCharacter != null)
                    records.Add(r);
            }

            return records.ToArray();
        }

        private CharacterRecord[] GetCharacterRecords(bool unspawned)
        {
            List<CharacterRecord> records = new List<CharacterRecord>();

            var group = this.characterGroupObject.GetObject<CharacterGroupQuestObject>(this);

            // Without the opt-in flag, filter mode returns an empty array here and never reaches
            // the listed records below.
            if (!group.recordListMode && !iDontMindScanningABillionRecords)
            {
                Debug.LogError("Trying to get Unspawned Character Records on a non recordlistmode group. This will scan all npcs in the database!! If you really want this, enable 'iDontMindScanningABillionRecords'");
                return new CharacterRecord[0];
            }
            else if(!group.recordListMode)
            {
                // The scan visits every cell of every map in the world data.
                foreach (var map in WorldManager.instance.worldData.maps)
                {
                    foreach (var cell in map.cells)
                    {
                        // For the unspawned output only unspawned records are gathered by the scan, and only those whose
                        // stored data passes the group filter. With
                        // onlyScanDespawnedCharactersIfSpawnedOnce set, records with no cached
                        // state are skipped.
                        foreach (NPCRecord rec in cell.recordTable.RecordTable.GetRecords(typeof(NPCRecord)))
                        {
                            // For the all-records output both conditions hold at once. Every
                            // NPCRecord whose stored data passes the filter is then included,
                            // spawned or not.
                            if (!unspawned || rec.SpawnedCharacter == null)
                            {
                                if (!unspawned || (!onlyScanDespawnedCharactersIfSpawnedOnce || rec.CachedCharacterState != null))
                                {
                                    // Records with no StoredCharacterData are skipped because the
                                    // filter has nothing to test.
                                    if(rec.StoredCharacterData != null && group.PassesFilter(rec.StoredCharacterData))
                                        records.Add(rec);
                                }
                            }
                        }
                    }
                }
            }

            // Listed records are appended after the scan results; for the unspawned output only
            // those that are not spawned.
            foreach (var characterContainer in group.characterRecords)
            {
                NPCRecord r = characterContainer.record.GetRecord() as NPCRecord;

                // Entries that do not resolve to an NPCRecord are skipped. For the unspawned
                // output, a listed record with a spawned character is also skipped.
                if (r == null || (unspawned && r.SpawnedCharacter != null))
                    continue;

                records.Add(r);
            }

            return records.ToArray();
        }
    }
}
