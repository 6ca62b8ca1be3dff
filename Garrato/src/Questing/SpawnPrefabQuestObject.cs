/*
 * Quest object that, on Initialize, instantiates its prefab under the game object, names it after
 * the prefab and the quest, and passes the quest instance to a QuestPrefab component if there is
 * one.
 */
using System;
using UnityEngine;

namespace Garrato.Questing
{
    [Serializable]
    public class SpawnPrefabQuestObject : QuestObject
    {
        [SerializeField] public GameObject prefab;

        public SpawnPrefabQuestObject(int id) : base(id)
        {

        }

        public override void Initialize(QuestInstance instance)
        {
            // Each Initialize call creates a new copy.
            var instantiatedPrefab = UnityEngine.Object.Instantiate(prefab);
            instantiatedPrefab.transform.parent = GarratoGame.instance.transform;
            instantiatedPrefab.name = "(QUEST PREFAB) " + prefab.name + " " + instance.questData.questName;
            var questPrefab = instantiatedPrefab.GetComponent<QuestPrefab>();
            if (questPrefab != null)
                questPrefab.Initialize(instance);
        }
    }
}
