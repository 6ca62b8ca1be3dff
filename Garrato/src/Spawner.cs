/*
 * Base component for objects that spawn something once and persist whether they have done so.
 * Subclasses override Spawn, SpawnEditorVisual and ReadyToSpawn. The save system drives
 * CreateState and LoadState. CreateState either spawns immediately and sets the spawned flag, or,
 * when EnableCustomSpawning is true, defers to ReadyToSpawn. In play mode, Start removes the
 * editor visual and spawns directly for prefab-embedded spawners.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Garrato
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(StaticSaveComponent))]
    public class Spawner : MonoBehaviour, IComponentSaver
    {
        /// <summary>
        /// Saved form holding the spawned flag and the spawned object's ID.
        /// </summary>
        [System.Serializable]
        public class SpawnerSave : ComponentState
        {
            public bool spawned;
            public string spawnedID;
        }
        public bool inPrefab;

        protected bool spawned;

        [HideInInspector]
        public GameObject editorVisual;

        protected GameObject spawnedObject;

        protected string spawnedID;

        public float GetAsyncCost(SceneSaver.StackMode stackMode)
        {
            return GetSpawnerAsyncCost(stackMode);
        }

        /// <summary>
        /// The save system's cost per spawner is 0.5 in start stack mode and 0.1 otherwise.
        /// </summary>
        protected virtual float GetSpawnerAsyncCost(SceneSaver.StackMode stackMode)
        {
            if (stackMode == SceneSaver.StackMode.start)
            {
                return 0.5f;
            }
            else
            {
                return 0.1f;
            }
        }
        private bool IsNotInCell()
        {
            return !gameObject.scene.name.StartsWith("cell_");
        }

        protected virtual bool EnableCustomSpawning()
        {
            return false;
        }

        /// <summary>
        /// Runs only in play mode, because the class also executes in the editor. A prefab spawner
        /// calls Spawn here without setting the spawned flag.
        /// </summary>
        public virtual void Start()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (editorVisual != null)
            {
                Destroy(editorVisual);
            }

            if (inPrefab)
            {
                Spawn();
                return;
            }
        }

        public void Init()
        {
        }

        /// <summary>
        /// Uses DestroyImmediate because this can run outside play mode, and then rebuilds the
        /// visual.
        /// </summary>
        public void UpdateVisual()
        {
            if (editorVisual != null)
            {
                DestroyImmediate(editorVisual);
            }
            SpawnEditorVisual();
        }


        public virtual void SpawnEditorVisual()
        {

        }

        public virtual void Spawn()
        {

        }

        protected virtual void ReadyToSpawn()
        {

        }


        /// <summary>
        /// When custom spawning is enabled, spawned is left untouched here, so the subclass's
        /// ReadyToSpawn path decides when spawning counts as done.
        /// </summary>
        public void CreateState()
        {
            if (!spawned)
            {
                if (EnableCustomSpawning())
                {
                    ReadyToSpawn();
                }
                else
                {
                    Spawn();
                    spawned = true;
                }

            }
        }

        public virtual ComponentState SaveState(SaveReason reason)
        {
            return new SpawnerSave() { spawned = spawned, spawnedID = spawnedID };
        }

        /// <summary>
        /// saveData must be a SpawnerSave. Another type fails the cast, and null throws when its
        /// fields are read.
        /// </summary>
        public virtual void LoadState(ComponentState saveData, SaveReason reason)
        {
            SpawnerSave data = (SpawnerSave)saveData;
            spawned = data.spawned;
            spawnedID = data.spawnedID;
            CreateState();
        }
    }
}
