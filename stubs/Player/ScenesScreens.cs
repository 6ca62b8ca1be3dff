// Stand-in for the editor's content of the game's screens: main-menu options, credits, fast play and version; the in-game photo, debug, options controls; the world's screenshot and free camera.
using System;
using System.Collections.Generic;
using Garrato.Avatar;
using Garrato.UI;
using Garrato.UI.Debugging;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Garrato.Player
{
    public static partial class GameContent
    {
        // ---- main menu ----

        // The main menu's Options and Credits buttons and layers, the fast-play layer (a button per preset character and Back) and the version text.
        static void MenuScreens(GameObject gui, MenuGUIManager manager, MainMenuUI menu)
        {
            Button(menu.gameObject, "Options", menu.OnOptions);
            Button(menu.gameObject, "Credits", menu.OnCredits);
            manager.optionsLayer = OptionsMenu(gui);
            manager.creditsLayer = Child<LayerUI>(gui, "CreditsLayer");
            manager.creditsLayer.gameObject.SetActive(false);

            manager.fastPlayLayer = Child<LayerUI>(gui, "FastPlayLayer");
            foreach (CharacterData preset in fastPlayCharacters)
                Button(manager.fastPlayLayer.gameObject, preset.name, () => menu.OnFastPlaySelect(preset));
            Button(manager.fastPlayLayer.gameObject, "Back", manager.fastPlayLayer.CloseLayer);
            manager.fastPlayLayer.gameObject.SetActive(false);

            var version = Child<VersionTextUI>(menu.gameObject, "Version");
            version.text = Child<TMPro.TextMeshProUGUI>(version.gameObject, "Text");
        }

        // The characters the fast-play layer offers (made with the world's assets).
        static List<CharacterData> fastPlayCharacters;

        static void AddScreenAssets()
        {
            fastPlayCharacters = new List<CharacterData> { NewCharacterData(c => c.name = "Adventurer") };
            Assets.Add("free-camera", Prefabs.Build("FreeCamera", BuildFreeCamera));
        }

        // ---- world ----

        // The world's screenshot key: F12 writes a PNG under the data folder's Screenshots.
        static void WorldScreens()
        {
            var screenshots = new GameObject("ScreenshotManager").AddComponent<ScreenshotManager>();
            screenshots.hotkey = "f12";
            screenshots.fileType = ScreenshotManager.FileType.PNG;
        }

        // The photo-mode camera: a camera with its settings (smoothing the photo layer sets), the free-flying control and the depth-of-field focuser.
        static void BuildFreeCamera(GameObject root)
        {
            root.AddComponent<Camera>();
            var settings = root.AddComponent<CameraSettings>();
            Set(settings, "enableSmoothing", true);
            Set(settings, "customSmoothing", true);
            var fly = root.AddComponent<FreeCamera>();
            fly.moveSpeed = 0.1f;
            fly.fastMoveSpeed = 0.3f;
            root.AddComponent<DOFFocus>();
        }

        // ---- in-game screens ----

        // The photo-mode layer (saved inactive): its post-processing volume, the controls shown in photo mode, the effects panel and the inactive cinematic tool.
        static FreeCameraLayerUI PhotoLayer(GameObject root)
        {
            var photo = Child<FreeCameraLayerUI>(root, "FreeCamera");
            var volume = photo.gameObject.AddComponent<Volume>();
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.sharedProfile.Add<DepthOfField>();
            volume.sharedProfile.Add<ColorAdjustments>();
            volume.sharedProfile.Add<Vignette>();
            volume.sharedProfile.Add<ColorLookup>();
            photo.gui = Child<RectTransform>(photo.gameObject, "Controls").gameObject;
            var effects = photo.effectsGUI = Child<RectTransform>(photo.gui, "Effects").gameObject;
            photo.toggleDofButton = Child<Toggle>(effects, "DepthOfField");
            photo.dofModeAutoFocus = Child<Toggle>(effects, "AutoFocus");
            photo.autoFocusDofEffects = Child<RectTransform>(effects, "AutoFocusEffects");
            photo.manualFocusEffects = Child<RectTransform>(effects, "ManualFocusEffects");
            photo.autoFocusDistanceSlider = Slider(photo.autoFocusDofEffects.gameObject, "AutoFocusDistance", 0, 100);
            photo.aperatureSlider2 = Slider(photo.autoFocusDofEffects.gameObject, "Aperture", 1, 32);
            photo.focusDistanceSlider = Slider(photo.manualFocusEffects.gameObject, "FocusDistance", 0.1f, 50);
            photo.focalLengthSlider = Slider(photo.manualFocusEffects.gameObject, "FocalLength", 1, 300);
            photo.aperatureSlider = Slider(photo.manualFocusEffects.gameObject, "Aperture", 1, 32);
            photo.vignetteStrength = Slider(effects, "Vignette", 0, 1);
            photo.contrastStrength = Slider(effects, "Contrast", -100, 100);
            photo.brightnessStrength = Slider(effects, "Brightness", -30, 30);
            photo.saturationStrength = Slider(effects, "Saturation", -100, 100);
            photo.lutDropdown = Child<TMPro.TMP_Dropdown>(effects, "Lut");
            photo.lutStrength = Slider(effects, "LutStrength", 0, 1);
            photo.luts = new List<FreeCameraLayerUI.LUT> { new FreeCameraLayerUI.LUT { name = "Sepia", texture = new Texture2D(256, 16) } };
            photo.poseDropdown = Child<TMPro.TMP_Dropdown>(effects, "Pose");
            photo.poses = new List<FreeCameraLayerUI.Pose> { new FreeCameraLayerUI.Pose { name = "Wave", clip = new AnimationClip { name = "wave" } } };
            photo.expressionDropdown = Child<TMPro.TMP_Dropdown>(effects, "Expression");
            photo.expressions = new List<FreeCameraLayerUI.Expression> { new FreeCameraLayerUI.Expression { name = "Happy", expression = ExpressionAnimator.Expression.happy } };
            photo.fovSlider = Slider(effects, "FieldOfView", 10, 120);
            photo.speedSlider = Slider(effects, "Speed", 0, 2);
            photo.smoothSlider = Slider(effects, "Smoothing", 0, 20);
            photo.showPlayer = Child<Toggle>(effects, "ShowPlayer");
            photo.resetSettings = Wired(effects, "Reset", photo.ResetSettings);
            photo.cinematicCameraUI = Child<CinematicCameraUILayer>(photo.gui, "Cinematic");
            photo.cinematicCameraUI.gameObject.SetActive(false);
            photo.gameObject.SetActive(false);
            return photo;
        }

        static Slider Slider(GameObject parent, string name, float min, float max)
        {
            var slider = Child<Slider>(parent, name);
            slider.minValue = min;
            slider.maxValue = max;
            return slider;
        }

        // The debug tools (F1 in a build with debug tools on, saved inactive): the ImGui screen over the UI canvas with its tab components, and the stat overlay (F2) with its hidden panel.
        static DearDebuggingScreenUI DebugScreens(GameObject root, Canvas canvas)
        {
            var debug = Child<DearDebuggingScreenUI>(root, "DebugTools");
            Set(debug, "uiCanvas", canvas);
            foreach (Type tab in new[] { typeof(UtilityDebuggers), typeof(GeneralDebugger), typeof(CharacterDebugger), typeof(QuestDebugger),
                typeof(EnchantmentDebugger), typeof(FactionDebugger), typeof(GraphicsDebugger), typeof(RecordingDebugger) })
                debug.gameObject.AddComponent(tab);
            debug.gameObject.SetActive(false);

            var stats = Child<StatDebuggerUI>(root, "StatDebugger");
            var container = Child<RectTransform>(stats.gameObject, "Container");
            Set(stats, "container", container);
            Set(stats, "debugText", Child<TMPro.TextMeshProUGUI>(container.gameObject, "Stats"));
            var log = Child<ScrollRect>(container.gameObject, "Log");
            Set(stats, "debugRPGLogScrollRect", log);
            Set(stats, "debugRPGLogText", Child<TMPro.TextMeshProUGUI>(log.gameObject, "Text"));
            container.gameObject.SetActive(false);
            return debug;
        }

        // ---- options ----

        // The options' tab buttons, one a panel.
        static void OptionsTabs(OptionsMenuUI options)
        {
            Wired(options.gameObject, "Game", options.OnGameButton);
            Wired(options.gameObject, "Controls", options.OnControlButton);
            Wired(options.gameObject, "Screen", options.OnScreenButton);
            Wired(options.gameObject, "Graphics", options.OnGraphicButton);
        }

        // The controls panel: the list the rows go in and the row prefab (the input's name and a button with its label per key slot).
        static OptionsInputPanel InputPanel(GameObject parent)
        {
            var panel = Child<OptionsInputPanel>(parent, "ControlsPanel");
            Set(panel, "inputListTransform", Child<RectTransform>(panel.gameObject, "Inputs"));
            Set(panel, "inputPrefab", Prefabs.Build("InputRow", r =>
            {
                r.AddComponent<RectTransform>();
                var row = r.AddComponent<InputEditUI>();
                Set(row, "inputName", Child<TMPro.TextMeshProUGUI>(r, "Name"));
                var slots = new List<InputEditUI.KeySlot>();
                for (int i = 0; i < 2; i++)
                {
                    var key = Child<Button>(r, "Key" + i);
                    slots.Add(new InputEditUI.KeySlot { button = key, label = Child<TMPro.TextMeshProUGUI>(key.gameObject, "Label") });
                }
                Set(row, "keySlots", slots);
            }));
            return panel;
        }

        // A panel control's change as the editor wires it: the graphics panel's controls switch its preset to Custom, its preset list loads the preset, the rest mark the menu modified.
        static void WireControl(UnityEventBase changed, OptionsMenuSubpanel panel, string field, OptionsMenuUI menu)
        {
            if (panel is OptionsGraphicPanel graphics)
                Events.AddPersistentListener(changed, field == "graphicsLevelDropdown" ? (Delegate)(UnityAction)graphics.OnGraphicLevelChange : (UnityAction)menu.OnGraphicOptionModify);
            else
                Events.AddPersistentListener(changed, (UnityAction)menu.OnModify);
        }

        // A dropdown's options as the editor lists them: the names of the setting it chooses, in the enum's order (the queued frames count from 1).
        static void DropdownOptions(TMPro.TMP_Dropdown dropdown, string field)
        {
            Type choices;
            if (!OptionChoices.TryGetValue(field, out choices)) return;
            dropdown.AddOptions(choices == typeof(int) ? new List<string> { "1", "2", "3" } : new List<string>(Enum.GetNames(choices)));
        }

        static readonly Dictionary<string, Type> OptionChoices = new Dictionary<string, Type>
        {
            { "cameraShakeStrength", typeof(GameSettings.CameraShakeStrength) }, { "pixelEffect", typeof(GameSettings.PixelizeEffect) },
            { "shadowQuality", typeof(GraphicSettings.ShadowQuality) }, { "foliageShadows", typeof(GraphicSettings.FoliageShadows) },
            { "antialiasingMode", typeof(GraphicSettings.AntialiasingMode) }, { "ambientOcclusion", typeof(GraphicSettings.AmbientOcclusion) },
            { "sunShafts", typeof(GraphicSettings.SunShaftsQuality) }, { "waterQuality", typeof(GraphicSettings.WaterQuality) },
            { "maxQueuedFrames", typeof(int) },
        };
    }
}
