// Stand-in for the editor's content of the world scene's managers, the map scene, the boot scene's services and the scenes the game loads by name.
using System;
using System.Collections.Generic;
using Garrato.UI;
using Garrato.Questing;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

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
            // Autosaves when the first load screen closes on a new or loaded game, at each later load screen and every 300 s of play.
            new GameObject("AutoSaver").AddComponent<AutoSaver>();
            // The path manager: its AstarPath answers the NPC navigators' path and nearest-point queries.
            new GameObject("AStarPathManager").AddComponent<Garrato.AI.AStarPathManager>();
            // The UI's event system: the selected object the game's keys check (EventSystem.current).
            new GameObject("EventSystem").AddComponent<EventSystem>();
        }

        // The modal message box (saved inactive): title, message, the OK and cancel buttons with their labels, the container and prefabs of its optional controls.
        internal static DialogMessageUI DialogMessage(GameObject root, FadingScreenUI fadingScreen)
        {
            var dialog = Child<DialogMessageUI>(root, "DialogMessage");
            Set(dialog, "titleText", Child<TMPro.TextMeshProUGUI>(dialog.gameObject, "Title"));
            Set(dialog, "messageText", Child<TMPro.TextMeshProUGUI>(dialog.gameObject, "Message"));
            var ok = Wired(dialog.gameObject, "Ok", dialog.OnOkButtonClick);
            Child<TMPro.TextMeshProUGUI>(ok.gameObject, "Text").text = "OK";
            Set(dialog, "okButton", ok);
            var cancel = Wired(dialog.gameObject, "Cancel", dialog.OnCancelButtonClick);
            Child<TMPro.TextMeshProUGUI>(cancel.gameObject, "Text").text = "Cancel";
            Set(dialog, "cancelButton", cancel);
            Set(dialog, "objectContainer", Child<RectTransform>(dialog.gameObject, "Objects"));
            foreach (string sounds in new[] { "onOpenSounds", "onCloseCancelSounds", "onCloseSuccessSounds" })
                Set(dialog, sounds, new List<RaltadexAudioClip>());
            foreach (var (field, type) in new[] { ("labelPrefab", typeof(TMPro.TextMeshProUGUI)), ("dividerPrefab", typeof(Image)), ("sliderPrefab", typeof(Slider)), ("textInputPrefab", typeof(TMPro.TMP_InputField)), ("togglePrefab", typeof(Toggle)) })
                Set(dialog, field, Prefabs.Build(field, p => { p.AddComponent<RectTransform>(); p.AddComponent(type); }));
            // It sits on the UI's canvas, and moves in front of the fader when asked to show over it.
            dialog.behindScreenTransform = root.transform;
            dialog.fadingScreen = fadingScreen;
            dialog.inFrontScreenTransform = fadingScreen.transform;
            dialog.gameObject.SetActive(false);
            return dialog;
        }

        // The race's NPC navigator (RichAI on the body's character controller, turning 360 degrees a second) and the body it sizes the controller to.
        static void NPCNavigator(CharacterRace race)
        {
            Param(race.defaultNavigator, Assets.Create<Garrato.AI.RichAINavigator>(null, n =>
            {
                n.rotationSpeed = 360;
                n.acceleration = 5;
                n.endReachedDistance = 0.2f;
                n.groundLayerMask = GarratoGame.GetStaticLayers();
            }));
            Param(race.physicsHeight, 2f);
            Param(race.physicsRadius, 0.5f);
            Param(race.physicsOffset, new Vector3(0, 1, 0));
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
