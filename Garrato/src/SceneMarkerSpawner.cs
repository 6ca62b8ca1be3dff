/*
 * While this object is enabled, registers a marker clone that follows its transform with the quest
 * manager, and removes that clone on disable.
 */
using UnityEngine;
using Garrato.Questing;
using Garrato;

public class SceneMarkerSpawner : MonoBehaviour
{
    public SceneMarkerData sceneMarker;
    [Tooltip("If set, marker will only appear if quest is active")]
    public QuestData owningQuestData;
    SceneMarkerData instance;

    private void OnEnable()
    {
        // Each enable makes a new clone with a new id.
        instance = sceneMarker.CreateMarkerInstance(owningQuestData);
        instance.SetTarget(transform, WorldManager.instance.loadedMap.id);
        WorldSingleton<QuestManager>.Instance.AddMarker(instance);
    }

    private void OnDisable()
    {
        WorldSingleton<QuestManager>.Instance.RemoveMarker(instance);
    }

}
