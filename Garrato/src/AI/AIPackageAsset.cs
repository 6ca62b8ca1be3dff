/*
 * Base type for AI behaviour packages, kept as ScriptableObject assets and run as per-character
 * copies. CreatePackageInstance makes a runtime copy that links back to the master asset. Init
 * then binds the copy to its controller and character, and CreateState or LoadState gives it
 * instance data. SaveState records the master link, instance data and customID so a later load can
 * rebuild the copy from the master. The lifecycle and gizmo hooks do nothing here; subclasses
 * override the ones they need.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Garrato.AI
{
    public abstract class AIPackageAsset : AIPackageAssetCore
    {
        // Set when an instance of this asset is created at runtime, to allow us to
        // load it from save games and track a link to the master asset.
        [NonSerialized] public AIPackageAsset originalAsset;

        public NPCDialogFlag dialogFlag = NPCDialogFlag.None;

        public enum NPCDialogFlag
        {
            None = 0,
            Working,
            Resting
        }

        protected PackageInstanceData m_instanceData;

        public abstract Type PackageInstanceDataType { get; }

        public string customID { get; private set; } // Can be used to differentiate between package instances

        public NonPlayerCharacter Character { get; private set; }
        public CharacterAIController Manager { get; private set; }
        /// <summary>
        /// Null until Init has set Character. The cast throws if the character's record is not an
        /// NPCRecord.
        /// </summary>
        public RecordSystem.NPCRecord CharacterRecord => (RecordSystem.NPCRecord)Character?.Record;
        /// <summary>
        /// Throws a NullReferenceException if read before Init, because Manager is still null.
        /// </summary>
        protected BlackboardWrapper Blackboard => Manager.BlackboardWrapper;

        public bool isEnabled { get; set; }

        public PackageInstanceData InstanceData
        {
            get => m_instanceData;
            set => m_instanceData = value;
        }

        /// <summary>
        /// PackageStack calls this before CreateState or LoadState, so subclasses can rely on
        /// Manager and Character there.
        /// </summary>
        public virtual void Init(CharacterAIController aiManager)
        {
            Manager = aiManager;
            Character = aiManager.Character;
        }

        public void SetCustomID(string id)
        {
            customID = id;
        }

        public virtual PackageAssetSaveState SaveState()
        {
            var state = new PackageAssetSaveState();
            return SaveState(state);
        }

        /// <summary>
        /// Stores the master asset rather than this copy, so loading can call CreatePackageInstance
        /// on it. parentAsset is null when this object never came from CreatePackageInstance,
        /// because originalAsset is only set there.
        /// </summary>
        public virtual PackageAssetSaveState SaveState(PackageAssetSaveState state)
        {
            state.parentAsset = originalAsset;
            state.instanceData = InstanceData;
            state.customID = customID;
            return state;
        }

        /// <summary>
        /// Does not restore originalAsset; the copy made by CreatePackageInstance already has it
        /// before this runs.
        /// </summary>
        public virtual void LoadState(PackageAssetSaveState state)
        {
            InstanceData = state.instanceData;
            customID = state.customID;
        }

        public virtual void CreateState(PackageInstanceData instanceData)
        {
            InstanceData = instanceData;
        }

        public virtual void DrawEditorGizmos(Vector3 characterPosition, RecordSystem.CharacterRecord characterRecord, PackageInstanceData instanceData)
        {
        }

        public virtual void DrawRuntimeGizmos()
        {
        }

        public virtual bool PassesConditions(NonPlayerCharacter character)
        {
            return true;
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnLeave()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnUnPause()
        {
        }

        /// <summary>
        /// Copying a copy keeps pointing at the first master: master M gives copy A (original M),
        /// and copying A gives B (original M). The name is copied because Unity's Instantiate
        /// appends "(Clone)".
        /// </summary>
        public AIPackageAsset CreatePackageInstance()
        {
            var instance = Instantiate(this);
            instance.name = name;
            instance.originalAsset = originalAsset ? originalAsset : this;
            return instance;
        }

        /// <summary>
        /// Destroys this object itself; PackageStack calls it on its runtime copies.
        /// </summary>
        public virtual void DestroyPackage()
        {
            Destroy(this);
        }

        public virtual bool IsBusy()
        {
            return false;
        }

        public virtual void DrawDearDebugger(bool isActive)
        {
        }

        [Serializable]
        public class PackageAssetSaveState
        {
            public AIPackageAsset parentAsset;
            public string customID;
            public PackageInstanceData instanceData;
        }
    }

    // Some packages have derived classes for sharing some common data and functionality.
    public abstract class AIPackageAssetCore : SerializedScriptableObject
    {
    }
}
