/*
 * Spawns groups of NPCs at random points inside a box-shaped scene volume and tracks them through
 * save and load. On first state creation, and on load once the respawn timer has run out, Spawn
 * starts a coroutine that rolls group counts per container, shuffles them, and finds group and
 * member positions through GetGroupPoint, GetSpawnPointInGroup and FixPosition; only after it
 * finishes are records created by SpawnNPC. Group points already placed by this and other volumes,
 * plus NPCSpawner positions, keep new groups apart, and subtracter volumes cut regions out. The
 * spawn list comes from a preset if one is set, otherwise from the inline list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RG.ImGui;
using Garrato.RecordSystem;
using Pathfinding;
using Pinwheel.Griffin;
using Unity.Mathematics;

using Random = UnityEngine.Random;
using Drawing;

namespace Garrato
{
    [RequireComponent(typeof(VolumeVisual), typeof(CellDisplay), typeof(StaticSaveComponent))]
    [ScanClassForReload]
    public class NPCSpawnVolume : MonoBehaviour, IComponentSaver, VolumeVisual.IVolumeVisual
    {
        /// <summary>
        /// Turns on Update's wire-sphere and name drawing for every volume at once.
        /// </summary>
        [ClearOnReload] public static bool EnableDebugVisual = false;
        
        /// <summary>
        /// Persisted volume state: references to the NPC records it spawned and two timestamps
        /// measured in total game hours.
        /// </summary>
        [Serializable]
        public class SpawnVolumeSave : ComponentState
        {
            public List<RecordReference> spawnedCharacters;
            public double lastRespawn;         
            public double lastCountReset;         
        }

        /// <summary>
        /// When set, the preset's list replaces spawnList entirely; see SpawnList.
        /// </summary>
        [SerializeField] private NPCSpawnVolumePreset spawnPreset;
        [SerializeField] private NPCSpawnVolumeList spawnList;
        /// <summary>
        /// Per-volume scale on every container's group count, applied on top of the list's
        /// spawnMultiplier and the refill fraction.
        /// </summary>
        [SerializeField] private float spawnCountMultiplier = 1;

        private NPCSpawnVolumeList SpawnList
        {
            get
            {
                if (spawnPreset != null)
                {
                    return spawnPreset.list;
                }
                return spawnList;
            }
        }

        /// <summary>
        /// While true, Spawn returns before generating anything, so this volume never creates NPCs.
        /// </summary>
        [SerializeField] private bool createdDefinedSpawners;
        
        /// <summary>
        /// Null until the first generation coroutine completes or state is loaded; Update and
        /// LoadState both guard for that.
        /// </summary>
        List<RecordReference> spawnedReferences;
        double lastSpawnTime;
        double lastCountReset;
        /// <summary>
        /// Group centers chosen in the latest generation pass, read by other volumes through
        /// GetSpawnedPoints for distance checks.
        /// </summary>
        private List<Vector3> spawnedGroupPoints;

        /// <summary>
        /// Reused hit buffer for the terrain-only raycast; hits past 100 are dropped.
        /// </summary>
        RaycastHit[] cachedHits = new RaycastHit[100];

        Color VolumeVisual.IVolumeVisual.VolumeColor => Color.green;
        
        void IComponentSaver.Init() { }
        
        /// <summary>
        /// Spawning is asynchronous, so the timestamps are set here before any NPC exists and
        /// spawnedReferences stays null until the coroutine ends.
        /// </summary>
        void IComponentSaver.CreateState()
        {
            Spawn(1);

            lastSpawnTime = TimeManager.Instance.currentDate.GetTotalHours();
            lastCountReset = lastSpawnTime;
        }

        /// <summary>
        /// Loading reports a cost of 2, saving costs nothing.
        /// </summary>
        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
        {
            if (mode == SceneSaver.StackMode.save)
            {
                return 0;
            }
            
            return 2;
        }
        
        /// <summary>
        /// spawnedReferences may still be null if generation has not finished; LoadState replaces a
        /// null list with an empty one.
        /// </summary>
        public virtual ComponentState SaveState(SaveReason reason)
        {
            return new SpawnVolumeSave
            {
                spawnedCharacters = spawnedReferences,
                lastRespawn = lastSpawnTime,
                lastCountReset = lastCountReset
            };
        }

        /// <summary>
        /// Restores the tracked references and timers, then, if respawnTimer hours have passed
        /// since the last spawn, clears out the old NPCs and spawns a new set scaled by how many
        /// survived.
        /// </summary>
        public virtual void LoadState(ComponentState saveData, SaveReason reason)
        {
            SpawnVolumeSave data = (SpawnVolumeSave) saveData;

            spawnedReferences = data.spawnedCharacters ?? new List<RecordReference>();
            lastSpawnTime = data.lastRespawn;
            lastCountReset = data.lastCountReset;
            
            int totalHours = TimeManager.Instance.currentDate.GetTotalHours();

            // Both timers are in hours; e.g. lastSpawnTime 100, respawnTimer 24 and current hour
            // 125 triggers a respawn, while hour 124 does not.
            if (lastSpawnTime + SpawnList.respawnTimer < totalHours)
            {
                int current = 0;

                // If the count timer has also run out, every previously spawned slot counts as
                // alive, so the refill is at full size. Otherwise only references whose record
                // still resolves are counted, so characters that are gone lower the next spawn
                // count. This comparison uses countResetTimer.
                if (lastCountReset + SpawnList.countResetTimer < totalHours)
                {
                    current = spawnedReferences.Count;
                    lastCountReset = totalHours;
                }
                else
                {
                    foreach (RecordReference reference in spawnedReferences)
                    {
                        NPCRecord record = reference.GetRecord<NPCRecord>();
                        if (record != null)
                        {
                            current++;
                        }
                    }
                }

                // Every old record that still resolves is removed from the master table, except
                // characters spawned within 60 units of the camera, which stay in the world; all
                // of them drop out of tracking when the list is replaced below.
                int despawnCount = 0;
                foreach (RecordReference reference in spawnedReferences)
                {
                    NPCRecord record = reference.GetRecord<NPCRecord>();
                    if (record != null)
                    {
                        if (record.SpawnedCharacter != null)
                        {
                            Vector3 cameraPosition = CameraManager.CurrentCamera.transform.position;
                            if (Vector3.Distance(record.SpawnedCharacter.transform.position, cameraPosition) > 60)
                            {
                                despawnCount++;
                                record.Despawn();
                                MasterRecordTable.Instance.RemoveRecord(record);
                            }
                        }
                        else
                        {
                            despawnCount++;
                            MasterRecordTable.Instance.RemoveRecord(record);
                        }
                    }
                }

                // Fraction of the previous population still present; e.g. 6 tracked references
                // with 4 resolving records gives 0.667, shrinking group counts by a third. An
                // empty list counts as a full refill.
                float total = spawnedReferences.Count == 0 ? 1 : (float)current / spawnedReferences.Count;

                lastSpawnTime = totalHours;
                spawnedReferences = new List<RecordReference>();
                Spawn(total);
            }
        }
        
        /// <summary>
        /// Entry point for a spawn pass; countMultiplier is 1 on first creation and the survivor
        /// fraction on respawn.
        /// </summary>
        private void Spawn(float countMultiplier)
        {
            if (GarratoGame.instance.disableVolumeSpawning)
            {
                return;
            }
            
            if (SpawnList == null)
            {
                return;
            }

            if (createdDefinedSpawners)
                return;
            
            // The list's spawnMultiplier is folded into countMultiplier here; spawnCountMultiplier
            // is applied later per container.
            StartCoroutine(GenerateSpawnPositions(countMultiplier * SpawnList.spawnMultiplier, Spawn));
        }

        /// <summary>
        /// Completion callback of GenerateSpawnPositions: starts a fresh reference list and creates
        /// one NPC per stored position, assigning factions per container or per group.
        /// </summary>
        private void Spawn(Dictionary<NPCSpawnContainer, NPCSpawnContainer.NPCSpawnPositions> spawnData)
        {
            spawnedReferences = new List<RecordReference>();
            
            foreach ((NPCSpawnContainer container, NPCSpawnContainer.NPCSpawnPositions positions) in spawnData)
            {
                Faction spawnContainerFaction = null;
                // With allInContainer, one runtime copy of the faction asset is shared by every
                // NPC the container spawns in this pass.
                if (container.enableFaction && container.factionAsset != null && container.factionType == NPCSpawnContainer.SpawnFactionType.allInContainer)
                {
                    spawnContainerFaction = Instantiate(container.factionAsset);
                    // Appending a new GUID gives each runtime faction copy its own id before it is
                    // registered.
                    spawnContainerFaction.id += Guid.NewGuid().ToString();
                    FactionManager.Instance.RegisterRuntimeFaction(spawnContainerFaction);
                }

                Faction spawnFaction = spawnContainerFaction;
                int currentGroup = -1;
                
                for (int i = 0; i < positions.positions.Count; i++)
                {
                    // Positions whose stored character index is past the end of the container's
                    // npcs list are skipped.
                    if (positions.characterIndices[i] < container.npcs.Count)
                    {
                        // perGroup creates a new faction whenever the group changes, because all
                        // of a container's positions are collected under one dictionary entry.
                        if (container.enableFaction && container.factionAsset != null && container.factionType == NPCSpawnContainer.SpawnFactionType.perGroup && positions.groupIndices[i] != currentGroup)
                        {
                            currentGroup = positions.groupIndices[i];
                            spawnFaction = Instantiate(container.factionAsset);
                            spawnFaction.id += Guid.NewGuid().ToString();
                            FactionManager.Instance.RegisterRuntimeFaction(spawnFaction);
                        }
                        
                        CharacterData characterData = container.npcs[positions.characterIndices[i]].characterData;
                        var statusEffects = new List<LeveledStatusEffect>();

                        if (container.legendaryList != null)
                        {
                            // The character's starting level is resolved at the spawn position and
                            // used to pick a legendary status effect; a null result adds nothing.
                            var legendaryEffect = container.legendaryList.GetStatusEffect(characterData.startingLevel.Get().GetValue(positions.positions[i]));
                            if (legendaryEffect != null)
                            {
                                statusEffects.Add(legendaryEffect);
                            }
                        }
                        
                        SpawnNPC(characterData, positions.positions[i], spawnFaction, statusEffects);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null before this volume has run any generation pass; GetGroupPoint in other
        /// volumes checks for that.
        /// </summary>
        public List<Vector3> GetSpawnedPoints()
        {
            return spawnedGroupPoints;
        }
        
        /// <summary>
        /// Coroutine that decides every group and member position, yielding a frame after each
        /// accepted group point and each accepted member, then hands the result to onComplete in
        /// one call.
        /// </summary>
        IEnumerator GenerateSpawnPositions(float countMultiplier, Action<Dictionary<NPCSpawnContainer, NPCSpawnContainer.NPCSpawnPositions>> onComplete)
        {
            spawnedGroupPoints = new List<Vector3>();
            List<NPCSpawner> allSpawners;
            // In play mode the lists come from SceneSaver's static save components, in the editor
            // from a scene-wide object search.
            if (Application.isPlaying)
            {
                allSpawners = SceneSaver.GetAllStaticSaveComponentsWithType<NPCSpawner>();
                otherVolumes = SceneSaver.GetAllStaticSaveComponentsWithType<NPCSpawnVolume>();
                subtractingVolumes = SceneSaver.GetAllStaticSaveComponentsWithType<NPCSpawnVolumeSubtracter>();
            }
            else
            {
                allSpawners = new List<NPCSpawner>(FindObjectsOfType<NPCSpawner>());
                otherVolumes = new List<NPCSpawnVolume>(FindObjectsOfType<NPCSpawnVolume>());
                subtractingVolumes = new List<NPCSpawnVolumeSubtracter>(FindObjectsOfType<NPCSpawnVolumeSubtracter>());
            }

            // Only the spawners' positions are kept, for the distanceFromSpawners check.
            otherSpawners = new List<Vector3>();
            foreach (NPCSpawner spawner in allSpawners)
            {
                otherSpawners.Add(spawner.transform.position);
            }
            List<NPCSpawnContainer> list = new List<NPCSpawnContainer>();
            foreach (NPCSpawnContainer npcSpawnContainer in SpawnList.GetAllNpcContainers())
            {
                // The int overload of Random.Range excludes the maximum; e.g. groupCount 4 to 8
                // with an overall multiplier of 0.5 gives Random.Range(2, 4), so 2 or 3 groups.
                int groupAmount = Random.Range(Mathf.RoundToInt((float)npcSpawnContainer.groupCount.RangeStart * spawnCountMultiplier * countMultiplier), Mathf.RoundToInt((float)npcSpawnContainer.groupCount.RangeEnd * spawnCountMultiplier * countMultiplier));
                for (int i = 0; i < groupAmount; i++)
                {
                    list.Add(npcSpawnContainer);
                }
            }
            // Shuffling interleaves containers so no single container claims all the good
            // positions first, since each accepted group point blocks later ones through
            // distanceFromOthers.
            list = list.OrderBy(x => Random.value).ToList();

            Dictionary<NPCSpawnContainer, NPCSpawnContainer.NPCSpawnPositions> toSpawn = new Dictionary<NPCSpawnContainer, NPCSpawnContainer.NPCSpawnPositions>();
            foreach (var data in list)
            {
                // The entry is created before the chance and time checks, so containers that place
                // nothing still appear with empty lists.
                if (toSpawn.ContainsKey(data) == false)
                {
                    toSpawn[data] = new();
                }

                // A spawnChance of 1 never skips, because Random.value never exceeds 1.
                if (Random.value > data.spawnChance)
                {
                    continue;
                }
            
                if (data.enableTimeFilter)
                {
                    // A referenced TimeRangeAsset takes precedence over the inline timeRange.
                    bool success = data.timeRangeAsset != null ? data.timeRangeAsset.timeRange.Success() : data.timeRange.Success();
                
                    if (data.invertTimeFilter)
                    {
                        success = !success;
                    }

                    if (!success)
                    {
                        continue;
                    }
                }

                Vector3 groupPosition;
                if (GetGroupPoint(data, SpawnList, out groupPosition))
                {
                    yield return null;
                    spawnedGroupPoints.Add(groupPosition);
                    // The +1 makes npcsPerGroup inclusive at both ends, unlike the group-count
                    // roll above.
                    int count = Random.Range(data.npcsPerGroup.RangeStart, data.npcsPerGroup.RangeEnd + 1);
                    List<NPCSpawnContainer.NPCSelection> spawnedSelections = new List<NPCSpawnContainer.NPCSelection>();
                    
                    for (int i = 0; i < count; i++)
                    {
                        // Previous picks in this group are passed in so minCount and maxCount
                        // limits are respected per group.
                        var character = data.SelectRandomCharacter(spawnedSelections);
                        
                        Vector3 position;
                        // A member that finds no valid point within 10 attempts is skipped, so a
                        // group can end up smaller than count.
                        if (character != null && GetSpawnPointInGroup(data, groupPosition, data.distanceInGroup, out position))
                        {
                            yield return null;
                            toSpawn[data].characterIndices.Add(data.npcs.IndexOf(character));
                            toSpawn[data].positions.Add(position);
                            // Each member records the index of its group center so Spawn can
                            // detect group boundaries for per-group factions.
                            toSpawn[data].groupIndices.Add(spawnedGroupPoints.Count - 1);
                            spawnedSelections.Add(character);
                        }
                    }
                }
            }
            
            onComplete(toSpawn);
        }
        /// <summary>
        /// These three lists are rebuilt at the start of each GenerateSpawnPositions call and read
        /// by GetGroupPoint.
        /// </summary>
        List<Vector3> otherSpawners;
        List<NPCSpawnVolume> otherVolumes;
        List<NPCSpawnVolumeSubtracter> subtractingVolumes;
        
        /// <summary>
        /// Tries up to 10 random points in the volume; a point is accepted if it survives
        /// FixPosition, is outside every subtracter, and is far enough from earlier group points of
        /// every volume and from NPC spawners.
        /// </summary>
        bool GetGroupPoint(NPCSpawnContainer data, NPCSpawnVolumeList dataList, out Vector3 position)
        {
            int attempts = 10;
            while (attempts > 0)
            {
                attempts--;
                if (FixPosition(RandomPointInVolume(), data, out position))
                {
                    bool subtracted = false;
                    if (data.ignoreSubtracters == false)
                    {
                        foreach (var sub in subtractingVolumes)
                        {
                            if (sub == null)
                                continue;
                            
                            // Subtracter boxes are tested with their own transform, including
                            // rotation.
                            if (VolumeVisual.PointInOABB(position, sub.transform))
                            {
                                subtracted = true;
                                break;
                            }
                        }
                    }

                    if (!subtracted)
                    {
                        if (data.distanceFromOthers > 0)
                        {
                            for (int i = 0; i < spawnedGroupPoints.Count; i++)
                            {
                                // Minimum spacing is distanceFromOthers times the list's
                                // distanceMultiplier; e.g. 40 × 1.5 rejects any candidate closer
                                // than 60 units to an earlier group.
                                if (Vector3.Distance(spawnedGroupPoints[i], position) < data.distanceFromOthers * dataList.distanceMultiplier)
                                {
                                    subtracted = true;
                                    break;
                                }
                            }

                            if (subtracted)
                            {
                                // Each rejection consumes one of the 10 attempts.
                                continue;
                            }
                            
                            foreach (var volume in otherVolumes)
                            {
                                if (volume != this && volume.GetSpawnedPoints() != null)
                                {
                                    for (int i = 0; i < volume.GetSpawnedPoints().Count; i++)
                                    {
                                        if (Vector3.Distance(volume.GetSpawnedPoints()[i], position) < data.distanceFromOthers * dataList.distanceMultiplier)
                                        {
                                            subtracted = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            
                            if (subtracted)
                            {
                                continue;
                            }
                        }

                        if (data.distanceFromSpawners > 0)
                        {
                            foreach (var spawner in otherSpawners)
                            {
                                if (Vector3.Distance(spawner, position) < data.distanceFromSpawners * dataList.distanceMultiplier)
                                {
                                    subtracted = true;
                                    break;
                                }
                            }
                            
                            if (subtracted)
                            {
                                continue;
                            }
                        }

                        
                        return true;
                    }
                }
            }

            // After 10 failed attempts the caller skips this group.
            position = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Snaps a candidate to the surface its container's spawnType asks for, then applies the
        /// terrain and water rules; false means the candidate is unusable, and fixedPosition is
        /// only meaningful when true.
        /// </summary>
        private bool FixPosition(Vector3 position, NPCSpawnContainer containerData, out Vector3 fixedPosition)
        {
            fixedPosition = position;

            // The point type leaves the position as given and only goes through the checks below.
            if (containerData.spawnType == NPCSpawnContainer.SpawnType.navmesh)
            {
                if (AstarPath.active == null)
                {
                    return false;
                }
                NNInfo nearest = AstarPath.active.GetNearest(fixedPosition);
                
                // The navmesh node must be within 3 units horizontally; height differences are
                // ignored, so a point high in the volume can still snap down.
                if (Vector3.Distance(new Vector3(fixedPosition.x, 0, fixedPosition.z), new Vector3(nearest.position.x, 0, nearest.position.z)) > 3)
                {
                    return false;
                }

                fixedPosition = nearest.position;
            }
            else if (containerData.spawnType == NPCSpawnContainer.SpawnType.floor)
            {
                // Casts from 1 unit above the candidate down up to 100 units against static
                // layers.
                if (Physics.Raycast(fixedPosition + new Vector3(0, 1, 0), Vector3.down, out var hit, 100f, GarratoGame.GetStaticLayers()))
                {
                    fixedPosition = hit.point;
                }
                else
                {
                    return false;
                }
            }

            if (containerData.spawnOnTerrainOnly)
            {
                // Short 5-unit cast from just above the snapped point; only terrain chunks or
                // NPCVolumeSurface objects count.
                int hitCount = Physics.RaycastNonAlloc(fixedPosition + new Vector3(0, 0.3f, 0), Vector3.down, cachedHits, 5f, GarratoGame.GetStaticLayers());

                bool found = false;
                for (int i = 0; i < hitCount; i++)
                {
                    GameObject currentGameObject = cachedHits[i].collider.gameObject;
                    if (currentGameObject.GetComponent<GTerrainChunk>() != null ||
                        currentGameObject.GetComponent<GTerrainChunkLOD>() != null ||
                        currentGameObject.GetComponent<NPCVolumeSurface>() != null)
                    {
                        found = true;
                        // When several hits qualify the last one in the buffer wins, and
                        // RaycastNonAlloc does not sort its hits; the point is lifted 0.2 units
                        // above the surface.
                        fixedPosition = cachedHits[i].point + 0.2f * Vector3.up;
                    }
                }

                if (!found)
                {
                    Debug.DrawLine(fixedPosition, fixedPosition + Vector3.up, Color.red);
                    return false;
                }
            }

            // Water is checked unless the container allows water without requiring it; with
            // spawnInWater set and spawnOnlyInWater clear, any point passes.
            if (!containerData.spawnInWater || containerData.spawnOnlyInWater)
            {
                // Flat box with half extents 1 by 0.1 by 1 on the water layer only.
                Collider[] overlaps = Physics.OverlapBox(fixedPosition, new Vector3(1, 0.1f, 1), Quaternion.identity, 1 << GarratoGame.waterLayer);
                if (overlaps.Length > 0)
                {
                    Debug.DrawLine(fixedPosition, fixedPosition + Vector3.up, Color.red);
                    // In water the result is spawnOnlyInWater, so only water-only containers
                    // accept it.
                    return containerData.spawnOnlyInWater;
                }
                else
                {
                    Debug.DrawLine(fixedPosition, fixedPosition + Vector3.up, Color.green);

                    if (containerData.spawnOnlyInWater)
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// Picks member positions in a square of half-size distance around the group center, at the
        /// center's height, and snaps each through FixPosition, retrying up to 10 times.
        /// </summary>
        bool GetSpawnPointInGroup(NPCSpawnContainer data, Vector3 groupLocation, float distance, out Vector3 spawnPoint)
        {
            int attempts = 10;
            while (attempts > 0)
            {
                attempts--;
                Vector3 newLoc = new Vector3();
                newLoc.x = Random.Range(-distance, distance);
                newLoc.z  = Random.Range(-distance, distance);
                newLoc.x += groupLocation.x;
                newLoc.y += groupLocation.y;
                newLoc.z += groupLocation.z;
                
                if (FixPosition(newLoc, data, out newLoc))
                {
                    spawnPoint = newLoc;
                    return true;
                }
            }

            // The caller ignores spawnPoint when false is returned.
            spawnPoint = groupLocation;
            return false;
        }

        /// <summary>
        /// Uses lossyScale as the full box size, centered on the transform position; rotation is
        /// not applied, so the box is aligned to world axes.
        /// </summary>
        Vector3 RandomPointInVolume()
        {
            Vector3 lossyScale = transform.lossyScale;

            Vector3 temp = new Vector3();
            temp.x = Random.Range(-lossyScale.x / 2, lossyScale.x / 2);
            temp.y = Random.Range(-lossyScale.y / 2, lossyScale.y / 2);
            temp.z = Random.Range(-lossyScale.z / 2, lossyScale.z / 2);

            temp += transform.position;
            return temp;
        }
        
        /// <summary>
        /// Creates a child instance of the character data, appends the faction and status effects,
        /// registers a new NPC record under a fresh GUID, spawns it and tracks its reference.
        /// </summary>
        private void SpawnNPC(CharacterData characterData, Vector3 position, Faction faction, List<LeveledStatusEffect> statusEffects)
        {
            var instance = (CharacterData) ParameterizedObject.CreateChildInstance(characterData);
            
            // The lists are fetched, extended and written back with Set so the additions land on
            // the instance.
            var startingFactions = instance.startingFactions.Get();
            if (faction != null)
            {
                startingFactions.Add(faction);
            }
            var startingEffects = instance.statusEffects.Get();
            startingEffects.AddRange(statusEffects);
            
            instance.statusEffects.Set(startingEffects);
            instance.startingFactions.Set(startingFactions);

            
            NPCRecord npcRecord = new NPCRecord();
            npcRecord.SetInstancedCharacterData(instance);
            npcRecord.SetTransform(position, WorldManager.instance.currentMap.id);
            GarratoGame.instance.worldData.masterRecordTable.AddRecord(Guid.NewGuid().ToString(), npcRecord, "instances", "characters");
            npcRecord.Spawn(SaveReason.Loading);
            // spawnedReferences must already exist here; Spawn(dict) creates it before any call.
            spawnedReferences.Add(npcRecord.GetReference());
        }

        /// <summary>
        /// Debug drawing only: green when the record has a live character, yellow when it does not.
        /// </summary>
        void Update()
        {
            if (spawnedReferences == null || EnableDebugVisual == false)
                return;

            foreach (RecordReference reference in spawnedReferences)
            {
                NPCRecord record = reference.GetRecord<NPCRecord>();
                if (record != null)
                {
                    var color = (record.Character != null ? Color.green : Color.yellow);
                    Draw.WireSphere(record.GetPosition(), 0.5f, color);
                    Draw.Label2D(record.GetPosition(), record.InstancedCharacterData.CharName, color);
                }
            }
        }
    }

    /// <summary>
    /// Reusable container list that several spawn lists can include through npcSpawnListAssets.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Spawn/Spawn Volume List")]
    public class NPCSpawnVolumeListAsset : ScriptableObject
    {
        [Header("NPC's")] public List<NPCSpawnContainer> npcSpawnList;
    }
    
    [CreateAssetMenu(menuName = "Garrato/Spawn/Spawn Volume Preset")]
    public class NPCSpawnVolumePreset : ScriptableObject
    {
        public NPCSpawnVolumeList list;
    }

    [Serializable]
    public class NPCSpawnVolumeList
    {
        /// <summary>
        /// Hours after the last spawn before a load triggers a respawn.
        /// </summary>
        [Tooltip("Respawn Timer in Hours")] public float respawnTimer;
        /// <summary>
        /// Hours after which a respawn refills at full count regardless of how many spawned NPCs
        /// survived.
        /// </summary>
        [Tooltip("Count Reset Timer in Hours")] public float countResetTimer;
        
        public List<NPCSpawnVolumeListAsset> npcSpawnListAssets;
        
        [Header("NPC's")]
        public List<NPCSpawnContainer> npcSpawnList;

        /// <summary>
        /// Returns a new list of the inline containers followed by each asset's containers;
        /// duplicates are kept, so a container listed twice rolls its groups twice.
        /// </summary>
        public List<NPCSpawnContainer> GetAllNpcContainers()
        {
            List<NPCSpawnContainer> allNpcContainers = new (npcSpawnList);

            foreach (NPCSpawnVolumeListAsset asset in npcSpawnListAssets)
            {
                allNpcContainers.AddRange(asset.npcSpawnList);
            }
            
            return allNpcContainers;
        }

        [Header("Settings")]
        public float spawnMultiplier = 1;
        /// <summary>
        /// Scales both distanceFromOthers and distanceFromSpawners.
        /// </summary>
        public float distanceMultiplier = 1;
    }

    [Serializable]
    public class NPCSpawnContainer
    {
        [Serializable]
        public class NPCSelection
        {
            public CharacterData characterData;
            /// <summary>
            /// Relative weight; a zero weight is never picked by the weighted draw, only as the
            /// fallback.
            /// </summary>
            public int weight;
            /// <summary>
            /// Zero means no guaranteed minimum.
            /// </summary>
            public int minCount;
            /// <summary>
            /// Zero means no cap.
            /// </summary>
            public int maxCount;
        }
        [Serializable]
        public class NPCSpawnPositions
        {
            public List<Vector3> positions = new List<Vector3>();
            public List<int> characterIndices = new List<int>();
            public List<int> groupIndices = new List<int>();
        }

        public List<NPCSelection> npcs;
        public IntRange groupCount;
        public IntRange npcsPerGroup;
        public bool spawnInWater;
        public bool spawnOnlyInWater; 
        public bool ignoreSubtracters;
        
        [Header("Time Spawn Rules")]
        public bool enableTimeFilter;
        public TimeRangeAsset timeRangeAsset;
        public TimeRange timeRange;
        public bool invertTimeFilter;
        
        [Header("Faction")]
        public bool enableFaction;
        public SpawnFactionType factionType;
        public Faction factionAsset;

        [Header("Legendary Lists")]
        public CharacterLegendaryList legendaryList;
        
        /// <summary>
        /// Satisfies minCount entries first in list order, then makes a weighted pick among entries
        /// still under maxCount.
        /// </summary>
        public NPCSelection SelectRandomCharacter(List<NPCSelection> alreadySelected)
        {
            if (npcs.Count == 0)
            {
                return null;
            }
            
            foreach (var npc in npcs)
            {
                // Example: with A at minCount 2, the first two picks in a group are A before any
                // weighting happens.
                if (npc.minCount != 0 && alreadySelected.Count(n => n == npc) < npc.minCount)
                {
                    return npc;
                }
            }
            
            int totalWeight = 0;
            for (int i = 0; i < npcs.Count; i++)
            {
                if (npcs[i].maxCount == 0)
                {
                    totalWeight += npcs[i].weight;
                    continue;
                }
                
                if (alreadySelected.Count(n => n == npcs[i]) < npcs[i].maxCount)
                {
                    totalWeight += npcs[i].weight;
                }
            }

            // With weights A 3 and B 1, randomValue is 0 to 3; values 0 to 2 pick A and 3 picks B.
            var randomValue = Random.Range(0, totalWeight);

            var calculatedWeight = 0;
            for (int i = 0; i < npcs.Count; i++)
            {
                // Capped entries are skipped here exactly as they were left out of totalWeight.
                if (npcs[i].maxCount != 0 && alreadySelected.Count(n => n == npcs[i]) >= npcs[i].maxCount)
                {
                    continue;
                }
                
                calculatedWeight += npcs[i].weight;
                if (calculatedWeight > randomValue)
                {
                    return npcs[i];
                }
            }
            
            // Reached when every entry is capped or all open weights are zero; the last entry is
            // returned even if capped.
            return npcs[npcs.Count - 1];
        }

        [Header("Spawn Rules")]
        [Range(0, 1)] public float spawnChance = 1;
        /// <summary>
        /// Half-size of the square around the group center for members.
        /// </summary>
        public int distanceInGroup = 1;
        public int distanceFromOthers = 40;
        public int distanceFromSpawners = 40;
        public SpawnType spawnType = SpawnType.navmesh;
        
        /// <summary>
        /// When true, a point must rest on terrain or an NPCVolumeSurface in addition to the
        /// spawnType snap.
        /// </summary>
        public bool spawnOnTerrainOnly = true;

        public enum SpawnType
        {
            point,
            navmesh,
            floor
        }

        public enum SpawnFactionType
        {
            /// <summary>
            /// A new faction copy for each group the container places.
            /// </summary>
            perGroup,
            /// <summary>
            /// One faction copy shared by the whole container's spawns in a pass.
            /// </summary>
            allInContainer
        }
    }

    [RequireComponent(typeof(VolumeVisual), typeof(StaticSaveComponent), typeof(GuidComponent))]
    public class NPCSpawnVolumeSubtracter : MonoBehaviour, VolumeVisual.IVolumeVisual
    {
        Color VolumeVisual.IVolumeVisual.VolumeColor => Color.red;
    }
}
