/*
 * Spawns prefabs as children of the applier character, not the target, at a local position and
 * rotation offset. Random picks one prefab, AllAtOnce spawns every one, and Level picks the one
 * indexed by the effect's level. Each spawned object can be given the target as owner, the
 * effect's color and the effect instance's level. Remove destroys all of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class SpawnPrefabOnSelfEffect : Effect
    {
        /// <summary>
        /// Random spawns one prefab, AllAtOnce spawns all of them, and Level uses the level as an
        /// index.
        /// </summary>
        protected enum SelectionMode { Random, AllAtOnce, Level }
        [SerializeField]
        protected List<GameObject> prefabsToSpawn = new List<GameObject>();
        [SerializeField]
        protected SelectionMode selectionMode;
        [SerializeField]
        protected Vector3 positionalOffset;
        [SerializeField]
        protected Vector3 rotationalOffset;
        [SerializeField]
        protected bool applyOwner;
        [SerializeField]
        protected bool applyColor;
        [SerializeField]
        protected bool applyLevel;

        /// <summary>
        /// Every object spawned by this instance, kept so Remove can destroy them.
        /// </summary>
        List<GameObject> prefabs;

        public override void CreateState()
        {
            if (ApplierCharacter == null)
                return;

            prefabs = new List<GameObject>();
            if (selectionMode == SelectionMode.Random)
            {
                // The integer Range excludes its upper end, so the index runs from 0 to Count - 1.
                int index = UnityEngine.Random.Range(0, prefabsToSpawn.Count);
                SpawnPrefab(index);
            }
            else if (selectionMode == SelectionMode.AllAtOnce)
            {
                for (int i = 0; i < prefabsToSpawn.Count; i++)
                {
                    SpawnPrefab(i);
                }
            }
            else if (selectionMode == SelectionMode.Level && prefabsToSpawn.Count > 0)
            {
                // The level is clamped to the valid indices and then rounded. Example: with 3
                // prefabs, level 1.6 gives 2, level 7 gives 2 and level -1 gives 0.
                int index = Mathf.RoundToInt(Mathf.Clamp(Level, 0, prefabsToSpawn.Count - 1));
                SpawnPrefab(index);
            }
        }

        private void SpawnPrefab(int index)
        {
            GameObject obj = UnityEngine.Object.Instantiate(prefabsToSpawn[index], ApplierCharacter.transform);
            obj.transform.localPosition = positionalOffset;
            obj.transform.localRotation = Quaternion.Euler(rotationalOffset);

            if (applyOwner)
            {
                // The owner is the target, even though the object is parented to the applier.
                OwnedObject.ApplyOwnerTo(TargetCharacter, obj);
            }

            if (applyColor)
            {
                ColorApplier.Apply(statusEffectData.Color, obj);
            }

            if (applyLevel)
            {
                LevelApplier.ApplyLevel(statusEffectInstance.level, obj);
            }

            prefabs.Add(obj);
        }

        public override void Remove()
        {
            // Nothing is destroyed when the applier is gone, matching the guard in CreateState.
            if (ApplierCharacter == null)
                return;

            foreach (var prefab in prefabs)
            {
                GameObject.Destroy(prefab);
            }
        }

        public override void Update()
        {
            
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }
    }
}
