/*
 * Places a non-player character in the scene once, when the current camera comes within the
 * world's NPC spawn distance. CreateState and LoadState are the entry points used by the save
 * system, and both funnel into WaitForSpawning. WaitForSpawning starts a per-frame coroutine that
 * ends in SimpleSpawn. SimpleSpawn builds a child instance of the chosen CharacterData, merges the
 * inspector overrides and any overlapping affector volumes into it, and hands it to
 * NPCSpawningUtility. The hasSpawned flag is saved and restored so that a reload does not spawn
 * the same character twice, unless the record path (isRecordEnabled) is in use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garrato.RecordSystem;
using Garrato.Utility;
using Drawing;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Garrato
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(StaticSaveComponent))]
    public class NPCSpawner : MonoBehaviour, IPreviewBatched, IInstanceRecordSceneObject, IComponentSaver, IDrawGizmos
    {
        /// <summary>
        /// Backing store for the savedGuid property of IInstanceRecordSceneObject.
        /// </summary>
        public string trySaveGuid;
        public RecordReference recordReference = new RecordReference();
        
        public CharacterData simpleCharacterData;
        public ScriptableObjectWrapper customCharacterData;
        public bool enableCustomData;
        [Serializable]
        public class SimpleCharacterDataOverride
        {
            /// <summary>
            /// Passed to NPCSpawningUtility.SpawnNPC as the starting level.
            /// </summary>
            public LevelValue level;
            [HeaderAttribute("Faction")]
            public System.Collections.Generic.List<Faction> factions;
            public System.Collections.Generic.List<Faction> removingFactions;
            [HeaderAttribute("Inventory")]
            public System.Collections.Generic.List<Garrato.Item.ItemListAsset> itemLists;
            public System.Collections.Generic.List<Garrato.Item.CountedItemData> additionalItems;
            public float idleRadius = 10;
        }
        
        public SimpleCharacterDataOverride simpleCharacterDataOverride = new SimpleCharacterDataOverride();
        public CharacterOverrideValues simpleCharacterOverrideValues = new CharacterOverrideValues();
        public CharacterInstanceData simpleInstanceData = new CharacterInstanceData();

        GameObject editorVisual;
        public bool isRecordEnabled;

        /// <summary>
        /// Set just before SimpleSpawn runs and persisted through SaveState, so a loaded spawner
        /// that already fired stays idle.
        /// </summary>
        private bool hasSpawned;

        /// <summary>
        /// Virtual so that subclasses such as PlayerSpawner can report a different record type.
        /// </summary>
        public virtual Type RecordType
        {
            get
            {
                return typeof(NPCRecord);
            }
        }

        public RecordReference RecordReference => recordReference;

        string IInstanceRecordSceneObject.savedGuid { get => trySaveGuid; set => trySaveGuid = value; }
        /// <summary>
        /// Records for this object are filed in the "characters" sub-table.
        /// </summary>
        string IInstanceRecordSceneObject.SubTable => "characters";
        RecordReference IInstanceRecordSceneObject.Reference { get => recordReference; set => recordReference = value; }
        GameObject IInstanceRecordSceneObject.GameObject => gameObject;

        bool IInstanceRecordSceneObject.Enable => isRecordEnabled;

        Vector3 IInstanceRecordSceneObject.Position => transform.position;

        Quaternion IInstanceRecordSceneObject.Rotation => transform.rotation;

        /// <summary>
        /// Scale is reported as one regardless of the transform's own scale.
        /// </summary>
        Vector3 IInstanceRecordSceneObject.Scale => Vector3.one;

        private EditorHoverUtility.EditorHoverState editorHovered;

        void IInstanceRecordSceneObject.SetEditorHoverState(EditorHoverUtility.EditorHoverState state)
        {
            editorHovered = state;
        }

        void IInstanceRecordSceneObject.PrepareHover(bool initialize)
        {
        }
        
        /// <summary>
        /// Removes the spawner object itself immediately when preview batching begins.
        /// </summary>
        void IPreviewBatched.PreBatch()
        {
            DestroyImmediate(gameObject);
        }
        

        /// <summary>
        /// Picks the data source. With enableCustomData set, the wrapped ScriptableObject is used
        /// only if it is a CharacterData; any other type yields null through the as-cast. Otherwise
        /// simpleCharacterData is used.
        /// </summary>
        private CharacterData SimpleCharacterData
        {
            get
            {
                if (enableCustomData)
                {
                    if (customCharacterData != null && customCharacterData.ScriptableObject != null)
                    {
                        return customCharacterData.ScriptableObject as CharacterData;
                    }
                    return null;

                }
                else
                {
                    return simpleCharacterData;
                }

            }
        }
        CharacterData editorTempCharacterData;


        
        /// <summary>
        /// Returns without spawning when there is no CharacterData or it reports invalid.
        /// hasSpawned then stays false, so a later CreateState or LoadState tries again.
        /// </summary>
        protected void WaitForSpawning()
        {
            if (SimpleCharacterData == null)
            {
                return;
            }
            if (!SimpleCharacterData.IsValid())
            {
                return;
            }

            StartCoroutine(WaitForSpawningCoro());
        }

        private void SimpleSpawn()
        {
            // race stays null when complex races are disabled or ComplexRace is null. In either
            // case settings.forceRace imposes no race.
            CharacterRace race = null;
            if (SimpleCharacterData.enableComplexRace.Get())
            {
                race = SimpleCharacterData.ComplexRace?.GetRace(simpleCharacterOverrideValues.age, simpleCharacterOverrideValues.gender);
            }
            CharacterBase.SpawnCharacterSettings settings = new CharacterBase.SpawnCharacterSettings();
            settings.forceRace = race;

            // All later edits go to this child instance rather than to SimpleCharacterData
            // directly.
            CharacterData instanceData = ParameterizedObject.CreateChildInstance(SimpleCharacterData) as CharacterData;
            
            List<Faction> factionList = new List<Faction>(instanceData.startingFactions.Get());

            foreach (Faction faction in simpleCharacterDataOverride.factions)
            {
                factionList.Add(faction);
            }

            // List.Remove drops only the first matching entry. For example, with base factions
            // [A], an added A, and a removal of A, the result is still [A].
            foreach (Faction faction in simpleCharacterDataOverride.removingFactions)
            {
                factionList.Remove(faction);
            }
            
            instanceData.startingFactions.Set(factionList);
            
            List<Garrato.Item.CountedItemListAsset> itemListsList = new List<Garrato.Item.CountedItemListAsset>(instanceData.itemLists.Get());

            // Each plain item list is wrapped as a counted list with count 1 and appended after
            // the data's own lists.
            foreach (Garrato.Item.ItemListAsset itemList in simpleCharacterDataOverride.itemLists)
            {
                Garrato.Item.CountedItemListAsset asset = new Garrato.Item.CountedItemListAsset();
                asset.list = itemList;
                asset.count = 1;
                itemListsList.Add(asset);
            }
            instanceData.itemLists.Set(itemListsList);
            
            List<Garrato.Item.CountedItemData> additionalItems = new List<Garrato.Item.CountedItemData>(instanceData.additionalItems.Get());

            foreach (Garrato.Item.CountedItemData itemData in simpleCharacterDataOverride.additionalItems)
            {
                additionalItems.Add(itemData);
            }
            instanceData.additionalItems.Set(additionalItems);
            
            // The override idle radius always replaces the data's value, and its default is 10.
            instanceData.idleRadius.Set(simpleCharacterDataOverride.idleRadius);
            
            // Affector volumes covering the spawner's position edit the character data before
            // spawning, and the same volumes edit the record after spawning.
            var volumes = WorldSingleton<VolumeReferenceManager>.Instance.GetVolumesOfTypeOverlappingPoint<IStaticNPCAffectorVolume>(transform.position);
            foreach (var volume in volumes)
            {
                volume.ApplyToCharacterData(instanceData);
            }
            // The position type is left at its default none, so the character appears exactly at
            // the spawner's transform.
            NonPlayerCharacter npc = NPCSpawningUtility.SpawnNPC(instanceData, 
                simpleInstanceData, 
                transform.position, 
                transform.rotation, 
                simpleCharacterDataOverride.level, 
                failIfPositionTypeFails: false, 
                settings: settings);

            // Gender and age are written onto the spawned character's data after creation. The
            // same values were already used to pick the race above.
            npc.characterData.gender.Set(simpleCharacterOverrideValues.gender);
            npc.characterData.age.Set(simpleCharacterOverrideValues.age);
            foreach (var volume in volumes)
            {
                volume.ApplyToRecord(npc.Record);
            }
        }

        
        public void Init()
        {

        }

        void IDrawGizmos.DrawGizmos()
        {
        }

        /// <summary>
        /// Does nothing if this spawner already fired, or if the record system owns this character.
        /// Otherwise it begins waiting for the camera.
        /// </summary>
        public void CreateState()
        {
            if (hasSpawned)
            {
                return;
            }
            if (isRecordEnabled)
            {
                return;
            }
            WaitForSpawning();
        }


        /// <summary>
        /// Returns null on the record path. Otherwise only the hasSpawned flag is stored.
        /// </summary>
        public ComponentState SaveState(SaveReason reason)
        {
            if (isRecordEnabled)
            {
                return null;
            }
            
            return new ComponentState() { basicdata = hasSpawned };
        }

        /// <summary>
        /// With no saved data, the spawner behaves as fresh. With saved data, the stored flag is
        /// restored before CreateState, so CreateState can skip an already-spawned character.
        /// </summary>
        public void LoadState(ComponentState saveData, SaveReason reason)
        {
            if (saveData == null)
            {
                CreateState();
                return;
            }

            hasSpawned = (bool)saveData.basicdata;

            CreateState();
        }

        /// <summary>
        /// Fixed cost of 1 for the save system's async scheduling.
        /// </summary>
        public float GetAsyncCost(SceneSaver.StackMode stackMode)
        {
            return 1;
        }

        /// <summary>
        /// Polls once per frame. While no camera exists it keeps waiting, and once the camera is
        /// closer than npcSpawnDistance the loop breaks and the spawn happens.
        /// </summary>
        IEnumerator WaitForSpawningCoro()
        {
            while (true)
            {
                if (CameraManager.CurrentCamera == null)
                {
                    yield return null;
                    continue;
                }

                // For example, with npcSpawnDistance 50, a camera 60 units away keeps waiting,
                // while one 49 units away triggers the spawn.
                if (Vector3.Distance(CameraManager.CurrentCamera.transform.position, transform.position) < WorldManager.instance.worldData.npcSpawnDistance)
                {
                    break;
                }

                yield return null;
            }
            // The flag is set before spawning, so a save taken after this point records the
            // character as spawned.
            hasSpawned = true;
            SimpleSpawn();
        }
    }
}
