/*
 * Tracks one character across its live and unspawned lives. It points at a stored CharacterData
 * asset and lazily builds a per-record instance of it. On despawn or death it snapshots the
 * character's state and blackboard, so saves and later spawns work while no character object
 * exists. Subclasses must set runtimeCharacter before calling Spawn, because the hooks here (death
 * subscription, blackboard copy, spawn event) act only on a live character. Ownership of volumes
 * is a list of record IDs, plus an index into that list marking the home.
 */
using Garrato.Dialog;
using Garrato.Nodes;
using Garrato.Utility;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class CharacterRecord : InstanceRecord
    {
        /// <summary>
        /// Built on first read of InstancedCharacterData. LoadRecord clears it so the next read
        /// rebuilds it from the loaded state.
        /// </summary>
        protected CharacterData instancedCharacterData;
        protected CharacterBase runtimeCharacter;
        /// <summary>
        /// Snapshot taken at despawn or death, or read from a save. While it is null the character
        /// has never been captured, which is what FirstSpawn tests.
        /// </summary>
        protected CharacterBaseState cachedState;

        /// <summary>
        /// Holds blackboard values while no character is live. Spawn copies them into the new
        /// character's blackboard.
        /// </summary>
        protected BlackboardWrapper cachedBlackboard;

        [SerializeField]
        public string customFriendlyID;

        [SerializeField]
        private List<RecordID> ownedVolumes = new List<RecordID>();

        /// <summary>
        /// Index into ownedVolumes, with -1 meaning no home. RemoveOwnedVolume shifts it so it
        /// keeps pointing at the same volume.
        /// </summary>
        [SerializeField]
        private int homeOwnedVolume = -1;

        public Action<CharacterBase> OnCharacterSpawn;
        public Action<CharacterBase> OnCharacterDespawn;
        public Action<CharacterBase, DamageContext> OnCharacterDeath;
        public bool FirstSpawn { get; private set; }

        /// <summary>
        /// Resolved lazily by GetHomeRecordRuntime. SetHome drops it so the next call resolves the
        /// new home.
        /// </summary>
        private CachedRecordReference<VolumeRecord> cachedHome;

        /// <summary>
        /// True only when a designer-assigned asset sits in the wrapper. NPC spawning applies
        /// static affector volumes only in this case.
        /// </summary>
        public bool IsEditorCreated()
        {
            return this.characterData.ScriptableObject != null;
        }

        public VolumeRecord GetHomeRecordRuntime()
        {
            var home = GetHome();

            if (home == RecordID.Null)
                return null;

            if (cachedHome == null)
                cachedHome = new CachedRecordReference<VolumeRecord>(new RecordReference(home));

            return cachedHome.Record;
        }

        /// <summary>
        /// Faction source by precedence: the live character's list, then the cached state's list,
        /// then the starting factions of the instanced data. The type pattern also rejects a null
        /// list, so a spawned character without factions falls through.
        /// </summary>
        public List<Faction> GetFactionsRuntime()
        {
            if (SpawnedCharacter?.Relationships.Factions is List<Faction> factions)
                return factions;

            if (CachedCharacterState != null)
                return CachedCharacterState.relationshipState.factions;

            return InstancedCharacterData.startingFactions.Get();
        }

        /// <summary>
        /// Stores a position in the owned list rather than the ID. For example, with owned [A, B,
        /// C], SetHome(B) stores 1. Passing RecordID.Null clears the home, and an ID that isn't
        /// owned throws.
        /// </summary>
        public void SetHome(RecordID home)
        {
            if (ownedVolumes == null)
                ownedVolumes = new List<RecordID>();

            if (home == RecordID.Null)
            {
                cachedHome = null;
                homeOwnedVolume = -1;
                return;
            }

            if(ownedVolumes.Contains(home))
            {
                cachedHome = null;
                homeOwnedVolume = ownedVolumes.IndexOf(home);
                return;
            }

            throw new ArgumentException("Home must be a owned volume");
        }

        /// <summary>
        /// Returns default(RecordID) when there is no home or the stored index has run past the
        /// list's end.
        /// </summary>
        public RecordID GetHome()
        {
            if (homeOwnedVolume == -1 || ownedVolumes == null || ownedVolumes.Count <= homeOwnedVolume)
                return default(RecordID);

            return ownedVolumes[homeOwnedVolume];
        }

        public List<RecordID> GetOwnedVolumes()
        {
            if (ownedVolumes == null)
                ownedVolumes = new List<RecordID>();

            return ownedVolumes;
        }

        /// <summary>
        /// Duplicates are ignored. New entries are appended, so the home index is unaffected.
        /// </summary>
        public void AddOwnedVolume(RecordID volumeRecord)
        {
            if (ownedVolumes == null)
                ownedVolumes = new List<RecordID>();

            if (!ownedVolumes.Contains(volumeRecord))
                ownedVolumes.Add(volumeRecord);
        }

        /// <summary>
        /// Keeps the home index aligned. With owned [A, B, C] and home 2 (C), removing A leaves [B,
        /// C] with home 1, still C. Removing the home volume itself clears the home to -1.
        /// </summary>
        public void RemoveOwnedVolume(RecordID volumeRecord)
        {
            if (ownedVolumes == null)
                ownedVolumes = new();

            if (ownedVolumes.Contains(volumeRecord))
            {
                if (ownedVolumes.IndexOf(volumeRecord) == homeOwnedVolume)
                    homeOwnedVolume = -1;
                else if (ownedVolumes.IndexOf(volumeRecord) < homeOwnedVolume)
                    homeOwnedVolume--;

                ownedVolumes.Remove(volumeRecord);
            }
        }

        /// <summary>
        /// A live character's own blackboard wins. Otherwise the cached one is returned, created
        /// empty on first use.
        /// </summary>
        public BlackboardWrapper Blackboard
        {
            get
            {
                if (SpawnedCharacter != null)
                    return SpawnedCharacter.blackboard;

                if (cachedBlackboard == null)
                    cachedBlackboard = new BlackboardWrapper();

                return cachedBlackboard;
            }
        }

        [OdinSerialize]
        protected ScriptableObjectWrapper characterData = new ScriptableObjectWrapper();

        /// <summary>
        /// Casts the wrapped asset and calls Init on it on every read. It is null when the wrapper
        /// or its asset is missing.
        /// </summary>
        public CharacterData StoredCharacterData
        {
            get
            {
                if (characterData == null)
                    return null;

                if (characterData.ScriptableObject == null)
                    return null;

                var dataSO = (CharacterData)characterData.ScriptableObject;
                dataSO.Init();
                return dataSO;
            }
        }

        [SerializeField]
        protected CharacterInstanceData characterInstanceData = new CharacterInstanceData();
        /// <summary>
        /// Recreates the instance data if serialization left the field null.
        /// </summary>
        public CharacterInstanceData CharacterInstanceData
        {
            get
            {
                if (characterInstanceData == null)
                    characterInstanceData = new CharacterInstanceData();

                return characterInstanceData;
            }
        }

        public CharacterBaseState CachedCharacterState => cachedState;

        /// <summary>
        /// Reads only the cached snapshot, so it reflects the last death, despawn or load rather
        /// than the live character.
        /// </summary>
        public bool IsDead => cachedState?.isDead ?? false;

        /// <summary>
        /// Without a cached state, the instance is a fresh child of the stored asset. With one, it
        /// is rebuilt from the saved parameters. If those parameters had their parent stripped (the
        /// parent was the stored asset), the stored asset is passed back in as the parent. It
        /// returns null when there is no stored asset and nothing was set earlier.
        /// </summary>
        public virtual CharacterData InstancedCharacterData
        {
            get
            {
                if (instancedCharacterData == null)
                {
                    if (StoredCharacterData == null)
                        return null;

                    if (cachedState != null)
                    {
                        if (cachedState.characterDataParameter.parentObject == null)
                            instancedCharacterData = (CharacterData)ParameterizedObject.CreateInstanceFromState(cachedState.characterDataParameter, StoredCharacterData);
                        else
                            instancedCharacterData = (CharacterData)ParameterizedObject.CreateInstanceFromState(cachedState.characterDataParameter);
                    }
                    else
                        instancedCharacterData = (CharacterData)ParameterizedObject.CreateChildInstance(StoredCharacterData);
                }

                return instancedCharacterData;
            }
        }

        public CharacterBase SpawnedCharacter
        {
            get { return runtimeCharacter; }
        }

        protected bool IsSpawned()
        {
            return runtimeCharacter != null;
        }

        /// <summary>
        /// Prefers the live object's position, so the result tracks movement before UpdateTransform
        /// runs.
        /// </summary>
        public override Vector3 GetPosition()
        {
            if (runtimeCharacter != null)
                return runtimeCharacter.Transform.position;

            return transform.position;
        }

        /// <summary>
        /// Copies only position and rotation from the live object; scale and mapID keep their
        /// stored values.
        /// </summary>
        protected void UpdateTransform()
        {
            if (transform == null)
                transform = new InstanceTransform();

            if (runtimeCharacter != null)
            {
                transform.position = runtimeCharacter.Transform.position;
                transform.rotation = runtimeCharacter.Transform.rotation;
            }
        }

        /// <summary>
        /// A live character is captured into a fresh state. A despawned one reuses the state cached
        /// at despawn or death, alongside its base and transform data.
        /// </summary>
        public override RecordState SaveRecord()
        {
            var state = new CharacterRecordState();

            if (IsSpawned())
            {
                state.characterState = new CharacterBaseState();
                return SaveRecord(state);
            }
            else
            {
                // May be null for a character that never spawned. The overload then takes its
                // no-character-state branch.
                state.characterState = cachedState;
                return SaveRecord(state);
            }
        }

        public override RecordState SaveRecord(RecordState state)
        {
            // Runs before the base save, because the base writes this transform into the state.
            UpdateTransform();

            state = base.SaveRecord(state);
            CharacterRecordState characterRecordState = (CharacterRecordState)state;

            // The live character fills the state object prepared by the caller.
            if (runtimeCharacter != null)
                characterRecordState.characterState = runtimeCharacter.SaveState(characterRecordState.characterState, SaveReason.SaveFile);

            if (characterRecordState.characterState != null)
            {
                var paraState = characterRecordState.characterState.characterDataParameter;
                // When the instance derives directly from the stored asset, the parent link is
                // dropped from the saved parameters. InstancedCharacterData supplies the asset
                // again at load time.
                if (InstancedCharacterData != null && InstancedCharacterData.parent == StoredCharacterData)
                {
                    paraState.parentObject = null;
                    paraState.parentID = null;
                    paraState.parentObjectState = null;
                }
            }
            else if (StoredCharacterData == null)
            {
                characterRecordState.unspawnedCharacterDataParameter = instancedCharacterData?.Save();
            }

            return state;
        }

        public override void LoadRecord(RecordState state)
        {
            base.LoadRecord(state);
            CharacterRecordState characterRecordState = (CharacterRecordState)state;

            cachedState = characterRecordState.characterState;
            // Cleared so the instance follows the loaded state instead of the previous one.
            instancedCharacterData = null;

            // With no stored asset the getter could not rebuild anything, so the instance is built
            // here from whichever parameters the save carried.
            if (StoredCharacterData == null && cachedState != null)
            {
                instancedCharacterData = (CharacterData)ParameterizedObject.CreateInstanceFromState(cachedState.characterDataParameter);
            }
            else if (StoredCharacterData == null && cachedState == null)
            {
                instancedCharacterData = (CharacterData)ParameterizedObject.CreateInstanceFromState(characterRecordState.unspawnedCharacterDataParameter);
            }
        }

        public override void Spawn(SaveReason reason)
        {
            base.Spawn(reason);
            // True only for a character spawned with no earlier snapshot, that is, its first
            // appearance.
            this.FirstSpawn = runtimeCharacter != null && cachedState == null;

            if (runtimeCharacter != null && cachedBlackboard != null)
                BlackboardWrapper.CopyBlackboardValues(cachedBlackboard.blackboard, runtimeCharacter.blackboard.blackboard);

            // Only living characters are hooked; Despawn unhooks under the same condition.
            if (runtimeCharacter != null && runtimeCharacter.Dead == false)
                runtimeCharacter.OnDeathEvent += OnSpawnedCharacterDeath;

            if (runtimeCharacter != null)
                OnCharacterSpawn?.Invoke(runtimeCharacter);
        }

        public override void Despawn()
        {
            // Nothing to capture when no character is live.
            if (runtimeCharacter == null)
                return;

            if (runtimeCharacter.Dead == false)
                runtimeCharacter.OnDeathEvent -= OnSpawnedCharacterDeath;

            // A dead character already raised OnCharacterDeath, so it gets no despawn event.
            if (runtimeCharacter.Dead == false)
                OnCharacterDespawn?.Invoke(runtimeCharacter);

            UpdateTransform();
            cachedBlackboard = runtimeCharacter.blackboard;

            // The snapshot is taken before the object is destroyed. Later saves, spawns and IsDead
            // read it.
            cachedState = runtimeCharacter.SaveState(SaveReason.Loading);

            // Drops the parent link for the same reason as SaveRecord, so a respawn rebuilds
            // against the stored asset.
            if (InstancedCharacterData.parent == StoredCharacterData)
            {
                cachedState.characterDataParameter.parentObject = null;
                cachedState.characterDataParameter.parentID = null;
                cachedState.characterDataParameter.parentObjectState = null;
            }

            // OnDespawn runs on the character first, then its GameObject is destroyed, then the
            // base raises the record's OnDespawn.
            runtimeCharacter.OnDespawn();
            UnityEngine.Object.Destroy(runtimeCharacter.gameObject);

            base.Despawn();
        }

        /// <summary>
        /// Snapshots immediately on death, so IsDead becomes true while the object still exists.
        /// NPCRecord.Spawn then refuses to bring it back.
        /// </summary>
        protected void OnSpawnedCharacterDeath(DamageContext context)
        {
            OnCharacterDeath?.Invoke(SpawnedCharacter, context);

            UpdateTransform();
            cachedBlackboard = runtimeCharacter.blackboard;

            cachedState = runtimeCharacter.SaveState(SaveReason.Loading);

            if (InstancedCharacterData.parent == StoredCharacterData)
            {
                cachedState.characterDataParameter.parentObject = null;
                cachedState.characterDataParameter.parentID = null;
                cachedState.characterDataParameter.parentObjectState = null;
            }
        }

        /// <summary>
        /// Builds an instance of the runtime type and copies identity, transform, asset wrapper,
        /// instance data and ownership. Events, cached state, blackboard and any live character are
        /// not carried over.
        /// </summary>
        public override Record Copy()
        {
            CharacterRecord newRecord = (CharacterRecord)Activator.CreateInstance(this.GetType());
            newRecord.id = this.id;
            newRecord.label = this.label;
            newRecord.transform = this.transform.Copy();
            newRecord.characterData = this.characterData?.Copy();
            newRecord.characterInstanceData = this.characterInstanceData?.Copy();
            newRecord.customFriendlyID = this.customFriendlyID;
            // The list is cloned for the copy, so each record keeps its own home index aligned.
            newRecord.ownedVolumes = ownedVolumes == null ? null : new List<RecordID>(ownedVolumes);
            newRecord.homeOwnedVolume = homeOwnedVolume;

            return newRecord;
        }

        /// <summary>
        /// Builds the name from the stored asset's CharName, or from the instance when there is no
        /// asset, and falls back to the ID string when neither exists. With CharName "Guard" and
        /// customFriendlyID "gate1" the result is "gate1(Guard)". The asset parent's name is used
        /// only when the name is still empty after that step.
        /// </summary>
        public override string GetFriendlyName()
        {
            string name = "";

            if (StoredCharacterData == null)
            {
                if (instancedCharacterData != null)
                    name = instancedCharacterData.CharName;
                else
                    return this.id.id;
            }
            else
                name = StoredCharacterData.CharName;

            if (customFriendlyID != null && customFriendlyID.Length > 0)
                name = customFriendlyID + "(" + name + ")";

            if (name == null || name.Length == 0)
            {
                if (StoredCharacterData != null && StoredCharacterData.parent != null)
                    name = StoredCharacterData.parent.name;
            }

            if (name == null)
                return "";

            return name;
        }

        /// <summary>
        /// Characters enable the reverse proxy, which InstanceRecord disables by default.
        /// </summary>
        public override bool EnableReverseProxy() => true;

        [Serializable]
        public class RuntimeAddedCharacterGraph
        {
            public CharacterGraphContainer graph;
            public string tag;
        }
        public void EditorSetCharacterData(CharacterData characterData)
        {
            this.characterData.ScriptableObject = characterData;
        }
    }
}
