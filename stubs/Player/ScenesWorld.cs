// Stand-in for the editor's content of the world scene's managers, the map scene, the boot scene's services and the scenes the game loads by name.
using System;
using Garrato.Questing;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Garrato.Player
{
    public static partial class GameContent
    {
        // The world scene's saved managers (placed before the game, whose Awake loads the world scene's state).
        static void BuildWorldManagers()
        {
            // The faction manager: every faction asset's state (bounties, relationships), saved with the world.
            Saved(new GameObject("FactionManager"), "5a1c3f0e-0b7e-4d51-9a0c-1f6b2e7d0a01").AddComponent<FactionManager>();
            // The quest manager: quest states, journal and markers, saved with the world.
            Saved(new GameObject("QuestManager"), "5a1c3f0e-0b7e-4d51-9a0c-1f6b2e7d0a02").AddComponent<QuestManager>();
            // The UI's event system: the selected object the game's keys check (EventSystem.current).
            new GameObject("EventSystem").AddComponent<EventSystem>();
        }

        // A scene object saved by its static save component, under the id the editor gave its GuidComponent.
        static GameObject Saved(GameObject go, string guid)
        {
            go.AddComponent<StaticSaveComponent>();
            Set(go.GetComponent<GuidComponent>(), "serializedGuid", new Guid(guid).ToByteArray());
            return go;
        }
    }
}
