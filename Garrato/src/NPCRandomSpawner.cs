/*
 * Defines weighted groups of NPCs and a saved scene component that spawns one randomly chosen
 * group as new NPC records. When its state is created, Spawn picks a group by weight from this
 * spawner's list plus any additional presets and applies the group's optional time filter. It then
 * rolls a head count from npcsPerGroup and calls SelectRandomCharacter once per head so that
 * minCount and maxCount hold, placing each NPC near the spawner. The spawned record references and
 * the spawn time are saved. On load, a new group spawns only after the respawn timer has passed
 * and no spawned NPC is still alive.
 */
using UnityEngine;
using System.Collections.Generic;
using Garrato.RecordSystem;
using System.Linq;
using System;
using Drawing;


namespace Garrato
{

    [System.Serializable]
    public class WeightedNPCRandomSpawnerGroup
    {
        [SerializeField] NPCRandomSpawnerGroupPreset preset = null;
        [SerializeField] NPCRandomSpawnerGroup group;
        public int weight;


        public NPCRandomSpawnerGroup Group
        {
            get
            {
                // An assigned preset takes priority over the inline group.
                if (preset != null)
                    return preset.group;
                return group;
            }
        }
    }

    [System.Serializable]
    public class NPCRandomSpawnerGroup
    {
        [System.Serializable]
        public class NPCSelection
        {
            public CharacterData characterData;
            public int weight;
            /// <summary>
            /// A minCount of 0 means no minimum and a maxCount of 0 means no cap, as
            /// SelectRandomCharacter reads them.
            /// </summary>
            public int minCount = 0;
            public int maxCount = 0;
        }


        public List<NPCSelection> npcs;
        /// <summary>
        /// Treated as inclusive at both ends, because Spawn adds 1 to RangeEnd before rolling.
        /// </summary>
        public IntRange npcsPerGroup;

        [Header("Spawn Rules")]
        public int distanceInGroup = 1;

        public enum SpawnFactionType
        {
            perGroup,
            allInContainer
        }


        [Header("Time Spawn Rules")]

        public bool enableTimeFilter = false;
        public TimeRangeAsset timeRangeAsset;
        public TimeRange timeRange;
        public bool invertTimeFilter = false;

        [Header("Legendary Lists")]
        public CharacterLegendaryList legendaryList;
        
        
        /// <summary>
        /// First returns any entry still below its minCount, then makes a weighted roll among
        /// entries under their cap. Example: A (weight 3) and B (weight 1), none selected,
        /// maxWeight 4; a roll of 2 stops at A (total 3 &gt; 2), while a roll of 3 passes A and
        /// stops at B (total 4 &gt; 3).
        /// </summary>
        public NPCSelection SelectRandomCharacter(List<NPCSelection> alreadySelected)
        {
            if (npcs.Count == 0)
                return null;
            
            foreach (NPCSelection npc in npcs)
            {
                if (npc.minCount == 0)
                    continue;
                // Minimums are filled in list order, so the first entry with an unmet minimum is
                // returned before any random roll happens.
                if (alreadySelected.Count(n => n == npc) < npc.minCount)
                    return npc;
            }

            int maxWeight = 0;

            for (int i = 0; i < npcs.Count; i++)
            {
                // Only entries still under their cap add to the weight sum. For example, if A
                // (weight 3, maxCount 1) was already picked once, maxWeight is just B's 1.
                if (npcs[i].maxCount == 0)
                {
                    maxWeight += npcs[i].weight;
                    continue;
                }

                if (alreadySelected.Count(n => n == npcs[i]) < npcs[i].maxCount)
                {
                    maxWeight += npcs[i].weight;
                    continue;
                }
            }


            // The integer overload excludes the maximum, so the roll is 0 to maxWeight − 1; when
            // maxWeight is 0 it returns 0.
            var randomWeight = UnityEngine.Random.Range(0, maxWeight);
            int total = 0;

            for (int i = 0; i < npcs.Count; i++)
            {
                // Uses the same eligibility test as the sum above, so the roll always falls within
                // the eligible weights.
                if (npcs[i].maxCount != 0 && alreadySelected.Count(n => n == npcs[i]) >= npcs[i].maxCount)
                    continue;
                total += npcs[i].weight;

                if (total > randomWeight) return npcs[i];
            }

            // Reached when no eligible entry's running total exceeds the roll, such as when all
            // weights are zero or every entry is capped; the last entry is then returned whatever
            // its count.
            return npcs[^1];
        }

        [System.Serializable]
        public class NPCSpawnPositions
        {
            public List<Vector3> positions = new List<Vector3>();
            public List<int> characterIndices = new List<int>();
        }
    }

    [System.Serializable]
    public class NPCRandomSpawnerList
    {
        [Tooltip("Respawn Timer in Hours")]
        public float respawnTimer;
        [Tooltip("Count Reset Timer in Hours")]
        public float countResetTimer;

        /// <summary>
        /// These presets' lists are appended after npcSpawnList when groups are gathered.
        /// </summary>
        public List<NPCRandomSpawnerPreset> additionalPresets;
        
        [Header("Settings")]
        
        public float distanceMultiplier = 1.0f;

        [Header("NPC's")]
        public List<WeightedNPCRandomSpawnerGroup> npcSpawnList;

        /// <summary>
        /// Copies npcSpawnList into a new list and appends each additional preset's own
        /// npcSpawnList in order. The stored lists are not modified, and a preset's own
        /// additionalPresets are not followed.
        /// </summary>
        public List<WeightedNPCRandomSpawnerGroup> GetAllNpcContainers()
        {
            var result = new List<WeightedNPCRandomSpawnerGroup>(npcSpawnList);
            foreach (var p in additionalPresets)
            {
                result.AddRange(p.list.npcSpawnList);
            }

            return result;
        }
    }



    [RequireComponent(typeof(StaticSaveComponent))]
    public class NPCRandomSpawner : MonoBehaviourGizmos, IComponentSaver
    {
        /// <summary>
        /// Saved state holding the references to spawned NPC records and the game time, in total
        /// hours, of the last spawn.
        /// </summary>
        [System.Serializable]
        public class SpawnVolumeSave : ComponentState
        {
            public List<RecordReference> spawnedCharacters;
            public double lastRespawn;
        }

        [SerializeField] public LevelValue level = new LevelValue();
        [SerializeField] NPCRandomSpawnerPreset spawnPreset;
        [SerializeField] NPCRandomSpawnerList spawnList;

        /// <summary>
        /// Null until Spawn or LoadState sets it; Update returns early while it is null.
        /// </summary>
        List<RecordReference> spawnedReferences;
        double lastSpawnTime;

        public static bool EnableDebugVisual = false;

        NPCRandomSpawnerList SpawnList
        {
            get
            {
                if (spawnPreset != null)
                    return spawnPreset.list;
                return spawnList;
            }
        }

        void IComponentSaver.Init()
        {
        }

        void IComponentSaver.CreateState()
        {
            // A new state spawns a group straight away.
            Spawn();
        }

        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
        {
            // Saving costs nothing and any other mode costs 4.
            if (mode == SceneSaver.StackMode.save)
                return 0;
            return 4;
        }

        public virtual ComponentState SaveState(SaveReason reason)
        {
            return new SpawnVolumeSave()
            {
                spawnedCharacters = spawnedReferences,
                lastRespawn = lastSpawnTime,
            };
        }

        public virtual void LoadState(ComponentState saveData, SaveReason reason)
        {
            var data = (SpawnVolumeSave)saveData;
            spawnedReferences = data.spawnedCharacters;
            lastSpawnTime = data.lastRespawn;
            
            var currentTime = TimeManager.Instance.currentDate.GetTotalHours();
            // Respawn is considered only during a load and after respawnTimer hours. Example: last
            // spawn at 100, timer 24, current 130; 124 < 130, so the survivors are counted.
            if (reason == SaveReason.Loading && lastSpawnTime + SpawnList.respawnTimer < currentTime)
            {
                //Check to see how many are left.
                int count = 0;
                if (spawnedReferences != null)
                {
                    foreach (var spawned in spawnedReferences)
                    {
                        var record = spawned.GetRecord<NPCRecord>();
                        // References that no longer resolve to a record count as gone, the same as
                        // dead NPCs.
                        if (record != null && !record.IsDead)
                            count += 1;
                    }
                }
                // A single survivor blocks the respawn; lastSpawnTime is left unchanged, so the
                // next load checks again.
                if (count == 0)
                {
                    Spawn();
                }
            }
        }

        void Spawn()
        {
            if (GarratoGame.instance.disableVolumeSpawning)
                return;
            if (SpawnList == null)
                return;
            
            // The time and the reference list are reset before a group is chosen. When no group is
            // selected or the time filter fails, the earlier references are dropped and the timer
            // restarts anyway.
            lastSpawnTime = TimeManager.Instance.currentDate.GetTotalHours();
            spawnedReferences = new List<RecordReference>();

            List<WeightedNPCRandomSpawnerGroup> allGroups = new List<WeightedNPCRandomSpawnerGroup>();


            foreach (WeightedNPCRandomSpawnerGroup npcContainer in SpawnList.GetAllNpcContainers())
            {
                allGroups.Add(npcContainer);
            }

            // A selection of -1 is treated as no group chosen, and nothing spawns.
            var selection = WeightingUtility.GetRandomWeightedValue(allGroups.Select(n => (float)n.weight).ToArray());
            if (selection == -1)
                return;
            
            NPCRandomSpawnerGroup group = allGroups[selection].Group;
            
            if (group.enableTimeFilter)
            {
                // A time range asset, when assigned, takes precedence over the inline timeRange.
                bool success = group.timeRangeAsset != null ? group.timeRangeAsset.timeRange.Success() : group.timeRange.Success();
                if (group.invertTimeFilter)
                    success = !success;
                if (!success)
                    return;
            }

            // The integer overload excludes the maximum, hence the +1. A range of 2 to 4 calls
            // Range(2, 5) and yields 2, 3 or 4.
            int totalSpawnCount = UnityEngine.Random.Range(group.npcsPerGroup.RangeStart, group.npcsPerGroup.RangeEnd + 1);

            List<NPCRandomSpawnerGroup.NPCSelection> selectionList = new List<NPCRandomSpawnerGroup.NPCSelection>();

            for (int i = 0; i < totalSpawnCount; i++)
            {
                var npc = group.SelectRandomCharacter(selectionList);
                // SelectRandomCharacter returns null only when the group has no NPCs, in which
                // case nothing spawns for that head.
                if (npc != null)
                {
                    var randPos = UnityEngine.Random.onUnitSphere;
                    // Only x and z of a unit-sphere point are kept. Each NPC lands at the
                    // spawner's height, at most 1 unit away horizontally.
                    var position = new Vector3(randPos.x, 0, randPos.z) + transform.position;
                    var characterData = npc.characterData;
                    List<LeveledStatusEffect> statusEffects = new List<LeveledStatusEffect>();

                    if (group.legendaryList != null)
                    {
                        // The legendary effect is chosen from the template's own starting level at
                        // this position, not from the spawner's level, which SpawnNPC applies
                        // afterwards.
                        var legendary = group.legendaryList.GetStatusEffect(npc.characterData.startingLevel.Get().GetValue(position));
                        if (legendary != null)
                            statusEffects.Add(legendary);
                    }
                    
                    
                    SpawnNPC(characterData, position, statusEffects);
                    // Added only after spawning, so the next pick sees this NPC when checking the
                    // min and max counts.
                    selectionList.Add(npc);
                }
            }
        }

        /// <summary>
        /// Works on a child instance of the template, so the template asset keeps its own values.
        /// The extra status effects are appended to the inherited ones, and the starting level is
        /// replaced with this spawner's level. The record is then stored in the master table under
        /// a new GUID and spawned, and its reference is kept for saving.
        /// </summary>
        void SpawnNPC(CharacterData characterData, Vector3 position, List<LeveledStatusEffect> statusEffects)
        {
            var newCharacterData = (CharacterData)ParameterizedObject.CreateChildInstance(characterData);
            var ls = newCharacterData.statusEffects.Get();
            ls.AddRange(statusEffects);
            
            // The extended list is written back with Set so it applies to the child instance.
            newCharacterData.statusEffects.Set(ls);
            
            newCharacterData.startingLevel.Set(level);
            
            var record = new NPCRecord();
            record.SetInstancedCharacterData(newCharacterData);
            record.SetTransform(position, WorldManager.instance.currentMap.id);
            var newRefString = System.Guid.NewGuid().ToString();

            GarratoGame.instance.worldData.masterRecordTable.AddRecord(newRefString, record, "instances", "characters");
            record.Spawn(SaveReason.Loading);
            
            spawnedReferences.Add(record.GetReference());
        }

        void Update()
        {
            // Debug drawing only: green for records with a live Character, yellow for records
            // without one.
            if (spawnedReferences == null)
                return;
            if (!EnableDebugVisual)
                return;
            
            foreach (var rf in spawnedReferences)
            {
                var reference = rf.GetRecord<NPCRecord>();
                if (reference != null)
                {
                    Color c = reference.Character != null ? Color.green : Color.yellow;
                    Draw.ingame.WireSphere(reference.GetPosition(),0.5f, c);
                    Draw.ingame.Label2D(reference.GetPosition(), reference.InstancedCharacterData.CharName, c);
                }
            }
        }
    }
}
