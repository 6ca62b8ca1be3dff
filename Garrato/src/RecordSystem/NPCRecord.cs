/*
 * Spawning of NPC records is deferred. Spawn only registers RuntimeUpdate, which compares the
 * camera's distance against the world's spawn and despawn distances each frame and calls RealSpawn
 * or RealDespawn. Because the loop stays registered, an NPC can appear and disappear repeatedly
 * until Despawn or a table reset removes it. RealSpawn either rebuilds from the cached state or
 * creates a fresh character, applying static affector volumes and handing out keys from owned
 * volumes. A teleport target set while the NPC is live waits until RealDespawn; an unspawned NPC
 * is moved at once.
 */
using NodeCanvas.DialogueTrees;
using System;
using System.Collections.Generic;
using UnityEngine;

using Garrato.Utility;


namespace Garrato.RecordSystem
{
    [Serializable]
    public class NPCRecord : CharacterRecord
    {
        private GUIStyle style;

        /// <summary>
        /// Reason from the last Spawn call. It is used when the deferred RealSpawn finally runs.
        /// </summary>
        private SaveReason saveReason;
        private WorldPosition spawnPoint;

        /// <summary>
        /// Falls back to the current transform and its map while no spawn point has been set.
        /// </summary>
        public WorldPosition SpawnPoint
        {
            get
            {
                if (spawnPoint.IsNull) return new WorldPosition(transform.position, transform.GetMapData());
                return spawnPoint;
            }

            private set
            {
                spawnPoint = value;
            }
        }

        public WorldPosition TeleportOnceDespawn { get; private set; }
        public WorldPosition PointBeforeTeleport { get; private set; }
        public bool WaitingToSpawn { get; private set; }

        public NPCRecord() : base()
        {
        }

        public NPCRecord(CharacterData characterData, Vector3 position, string mapID) : base()
        {
            this.characterData.ScriptableObject = characterData;
            transform = new InstanceTransform();
            transform.position = position;
            transform.mapID = mapID;
        }

        public NPCRecord(CharacterData characterData, Vector3 position) : this(characterData, position, WorldManager.instance.currentMap.id)
        { }

        /// <summary>
        /// Wraps an already live character. Spawn is never called for it, so the death handler is
        /// hooked here.
        /// </summary>
        public NPCRecord(NonPlayerCharacter character)
        {
            this.runtimeCharacter = character;
            this.instancedCharacterData = character.characterData;
            UpdateTransform();
            this.transform.mapID = WorldManager.instance.currentMap.id;

            WaitingToSpawn = false;
            character.OnDeathEvent += OnSpawnedCharacterDeath;
        }

        public void SetInstancedCharacterData(CharacterData characterData)
        {
            this.instancedCharacterData = characterData;
        }

        public void SetTransform(Vector3 position, string mapId)
        {
            transform = new InstanceTransform();
            transform.position = position;
            transform.mapID = mapId;
        }

        public NonPlayerCharacter Character
        {
            get { return (NonPlayerCharacter)runtimeCharacter; }
        }

        /// <summary>
        /// Unhooks the update loop and this handler when the record table resets. It does not
        /// despawn the character.
        /// </summary>
        public void Reset()
        {
            CoroutineManager.UnregisterUpdateLoop(RuntimeUpdate);
            MasterRecordTable.onRecordTableReset -= Reset;
        }

        /// <summary>
        /// Only the first location is kept. The cached state must be an NPCState for the cast to
        /// succeed.
        /// </summary>
        public void TrySetOriginalLocation(WorldPosition worldPosition)
        {
            if (cachedState != null)
            {
                NPCState npcState = (NPCState)cachedState;
                if (npcState.preDespawnLocation.IsNull)
                    npcState.preDespawnLocation = worldPosition;
            }
        }

        public override int SpawnWaitFrames()
        {
            return 0;
        }

        /// <summary>
        /// A live NPC gets a fresh NPCState to fill; otherwise the cached snapshot is saved.
        /// </summary>
        public override RecordState SaveRecord()
        {
            var state = new NPCRecordState();

            if (IsSpawned())
                state.characterState = new NPCState();
            else
                state.characterState = cachedState;

            SaveRecord(state);
            return state;
        }

        public override RecordState SaveRecord(RecordState state)
        {
            base.SaveRecord(state);
            return state;
        }

        /// <summary>
        /// Spawns only when the record moved to a different cell and that cell is currently loaded.
        /// Even then Spawn only queues the distance check.
        /// </summary>
        public void TrySpawn(WorldPosition oldPosition)
        {
            var oldCell = oldPosition.map.GetClosestCellByGlobalPosition(oldPosition.position, false);
            var newCell = transform.GetMapData().GetClosestCellByGlobalPosition(transform.position, false);
            if (newCell != oldCell && WorldManager.instance.loadedCells.Contains(newCell))
            {
                Spawn(SaveReason.Loading);
            }
        }

        /// <summary>
        /// With goToPrevious and a remembered point, a new teleport back to that point is set.
        /// Otherwise the remembered point is forgotten.
        /// </summary>
        public void ClearTeleportOnceDespawn(bool goToPrevious = false)
        {
            TeleportOnceDespawn.Clear();

            if (goToPrevious)
            {
                if (!PointBeforeTeleport.IsNull)
                {
                    SetTeleportOnceDespawn(PointBeforeTeleport);
                    return;
                }
            }

            PointBeforeTeleport.Clear();
        }

        public void SetTeleportOnceDespawn(WorldPosition teleportPoint)
        {
            // The pre-teleport point is recorded only if none is set; otherwise an error is logged
            // and the call carries on.
            if (PointBeforeTeleport.IsNull)
                PointBeforeTeleport = new WorldPosition(transform.position, WorldManager.instance.loadedMap);
            else
                Debug.LogError("You are trying to set the 'teleport once spawn' feature, but it's already set. Be sure to clear it first.");

            // A live NPC is moved when it next despawns, via RealDespawn.
            if (Character != null)
            {
                this.TeleportOnceDespawn = teleportPoint;
                return;
            }

            SpawnPoint = teleportPoint;
            var oldPosition = new WorldPosition(transform.position, WorldManager.instance.loadedMap);
            SetTransform(teleportPoint.position, teleportPoint.map.id);
            ((InstanceCellRecordTableWrapper)WorldManager.instance.worldData.masterRecordTable.GetTable("instances")).UpdateRecordTablePosition(this.id);
            TrySpawn(oldPosition);
        }

        /// <summary>
        /// Refuses when already live, when no character data exists, or when the snapshot says
        /// dead. Otherwise it queues the character for the distance check.
        /// </summary>
        public override void Spawn(SaveReason reason)
        {
            if (this.SpawnedCharacter != null)
                return;

            if (this.InstancedCharacterData == null)
                return;

            if (this.cachedState != null && this.cachedState.isDead)
                return;

            WaitingToSpawn = true;
            saveReason = reason;
            CoroutineManager.RegisterUpdateLoop(RuntimeUpdate);
            MasterRecordTable.onRecordTableReset += Reset;
        }

        public override void Despawn()
        {
            WaitingToSpawn = false;
            CoroutineManager.UnregisterUpdateLoop(RuntimeUpdate);
            MasterRecordTable.onRecordTableReset -= Reset;
            RealDespawn();
        }

        /// <summary>
        /// Spawns while waiting and closer than npcSpawnDistance, and despawns once
        /// npcDespawnDistance is reached. For example, with 50 and 60, a camera at 55 spawns
        /// nothing, but an NPC already live stays until 60. After despawning it waits again, so
        /// returning the camera brings it back.
        /// </summary>
        private void RuntimeUpdate()
        {
            float dist = Vector3.Distance(CameraManager.CurrentCamera.transform.position, this.transform.position);
            if (runtimeCharacter == null && WaitingToSpawn && dist < WorldManager.instance.worldData.npcSpawnDistance)
            {
                WaitingToSpawn = false;
                RealSpawn();
            }

            if (runtimeCharacter != null && WaitingToSpawn == false && dist >= WorldManager.instance.worldData.npcDespawnDistance)
            {
                WaitingToSpawn = true;
                RealDespawn();
            }
        }

        private void RealSpawn()
        {
            if (InstancedCharacterData == null)
                return;

            if (cachedState != null)
            {
                // Restores the object from the snapshot, which carries whatever the character had
                // when captured.
                GameObject go = cachedState.RecordConstruct(this, saveReason, InstancedCharacterData);

                if (go == null)
                {
                    Debug.LogError("Could not spawn npc with ID " + id + " and friendly id " + customFriendlyID + " using initial data");
                    return;
                }

                runtimeCharacter = go.GetComponent<NonPlayerCharacter>();
            }
            else
            {
                List<IStaticNPCAffectorVolume> staticAffectorVolumes = null;
                // For editor-placed NPCs, volumes overlapping the spawn point alter the data
                // before creation and the record afterwards.
                if (IsEditorCreated())
                {
                    staticAffectorVolumes = WorldSingleton<VolumeReferenceManager>.Instance.GetVolumesOfTypeOverlappingPoint<IStaticNPCAffectorVolume>(transform.position);

                    foreach (IStaticNPCAffectorVolume staticNPCAffectorVolume in staticAffectorVolumes)
                        staticNPCAffectorVolume.ApplyToCharacterData(InstancedCharacterData);
                }

                runtimeCharacter = NonPlayerCharacter.SpawnCharacter(this.transform.position, this.InstancedCharacterData, this.characterInstanceData, null, null);
                runtimeCharacter.Record = this;
                // Created here because this path has no snapshot to restore from.
                runtimeCharacter.CreateState();

                if (IsEditorCreated())
                {
                    foreach (IStaticNPCAffectorVolume staticNPCAffectorVolume in staticAffectorVolumes)
                        staticNPCAffectorVolume.ApplyToRecord(runtimeCharacter.Record);
                }

                // Give key items
                foreach (var volume in GetOwnedVolumes())
                {
                    // Each key of each owned volume is added once, equipped and auto-slotted. This
                    // happens only on the fresh path, so restored characters aren't given keys
                    // again.
                    var record = WorldManager.instance.GetInstanceTable().GetRecord<VolumeRecord>(volume.id, volume.subtable);

                    if (record?.Keys == null || record.Keys.Count <= 0)
                        continue;

                    foreach (var item in record.Keys)
                    {
                        if (item == null)
                            continue;

                        runtimeCharacter.Inventory.AddItemData(item, 1, giveAutoAssignQuickSlot: true, equip: true);
                    }
                }
            }

            // Both paths are placed at the record's stored position and rotation.
            runtimeCharacter.transform.position = this.transform.position;
            runtimeCharacter.transform.rotation = this.transform.rotation;

            if (this.label == RecordLabel.Empty)
                this.label = RecordLabel.Modified;

            
            // Runs after runtimeCharacter is set, so CharacterRecord.Spawn sees the new character
            // for FirstSpawn, the death hook and the blackboard copy.
            base.Spawn(saveReason);
        }

        public void RealDespawn()
        {
            // Captures the snapshot and destroys the object before any pending teleport moves the
            // record.
            base.Despawn();

            if (!TeleportOnceDespawn.IsNull)
            {
                PointBeforeTeleport = new WorldPosition(transform.position, transform.GetMapData());
                SpawnPoint = TeleportOnceDespawn;
                SetTransform(TeleportOnceDespawn.position, TeleportOnceDespawn.map.id);
                TeleportOnceDespawn.Clear();
                WorldManager.instance.GetInstanceTable().UpdateRecordTablePosition(this.id);
                // Respawns only if the teleport target lands in a different loaded cell.
                TrySpawn(PointBeforeTeleport);
            }
        }
    }
}
