// Stand-in for the editor's content of the game's screens: the main menu's options, credits, fast play and version; in game the journal, map, fast travel, photo mode, debug tools and options controls; the world's screenshot key, free camera, map managers and locations.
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

        // The main menu's Options and Credits buttons and layers (the credits page is blank art with its Back button), the fast-play layer (a button per preset character and Back) and the version text.
        static void MenuScreens(GameObject gui, MenuGUIManager manager, MainMenuUI menu)
        {
            Button(menu.gameObject, "Options", menu.OnOptions);
            Button(menu.gameObject, "Credits", menu.OnCredits);
            manager.optionsLayer = OptionsMenu(gui);
            manager.creditsLayer = Child<LayerUI>(gui, "CreditsLayer");
            Button(manager.creditsLayer.gameObject, "Back", manager.creditsLayer.CloseLayer);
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
            AddLocations(((GarratoMasterData)Assets.Find("garrato-master-data", typeof(GarratoMasterData))).worldData.maps[0]);
            Assets.Add("free-camera", Prefabs.Build("FreeCamera", BuildFreeCamera));
        }

        // ---- world ----

        // The world's map managers, saved with the world: the locations the player has entered and the player's map markers.
        static void MapManagers()
        {
            var managers = Saved(new GameObject("MapManagers"), "5a1c3f0e-0b7e-4d51-9a0c-1f6b2e7d0a10");
            managers.AddComponent<MapLocationEntryManager>();
            managers.AddComponent<CustomMapMarkerManager>();
        }

        // Two places on the world's map, shown on the map once entered and open to fast travel: the camp where the player starts and the ridge 30 m ahead.
        static void AddLocations(MapData map)
        {
            foreach (var (name, z) in new[] { ("Camp", 50f), ("Ridge", 80f) })
                map.locations.Add(Assets.Create<Location>(null, l =>
                {
                    l.locationName = l.name = name;
                    l.locationID = name.ToLowerInvariant();
                    l.showOnMap = l.allowFastTravel = true;
                    l.mapPosition = l.fastTravelPosition = new Vector3(50, 0, z);
                    l.volumes.Add(new Location.Volume { center = new Vector3(50, 1, z), size = new Vector3(10, 4, 10) });
                }));
        }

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

        // The journal (saved inactive): the two-page book with its arrows, page numbers, quest filter and date, the quest and history tabs, the quest list and the factions panel.
        static JournalBookUI JournalLayer(GameObject root)
        {
            var journal = Child<JournalBookUI>(root, "Journal");
            var book = journal.gameObject;
            journal.leftPage = Page(book, "LeftPage");
            journal.rightPage = Page(book, "RightPage");
            journal.leftArrow = Wired(book, "PreviousPage", journal.PreviousPage).gameObject;
            journal.rightArrow = Wired(book, "NextPage", journal.NextPage).gameObject;
            journal.leftPageNumberText = Child<TMPro.TextMeshProUGUI>(book, "LeftPageNumber");
            journal.rightPageNumberText = Child<TMPro.TextMeshProUGUI>(book, "RightPageNumber");
            journal.filterObject = Child<RectTransform>(book, "Filter").gameObject;
            journal.filterText = Child<TMPro.TextMeshProUGUI>(journal.filterObject, "Text");
            journal.timeText = Child<TMPro.TextMeshProUGUI>(book, "Date");
            journal.filterTextString = "Quest: {0}";
            journal.pageTextString = "{0} / {1}";
            journal.titleString = "{1} - {0}";
            journal.titleNoQuestTitleString = "{0}";
            // Tab 0 filters the book by the chosen quest, tab 1 (the default) shows the whole history.
            journal.tabs = Tabs(book, "Tabs", 1, "QuestTab", "HistoryTab");
            journal.questUI = QuestList(book);
            FactionList(book);
            journal.gameObject.SetActive(false);
            return journal;
        }

        static TMPro.TextMeshProUGUI Page(GameObject parent, string name)
        {
            var page = Child<TMPro.TextMeshProUGUI>(parent, name);
            page.rectTransform.sizeDelta = new Vector2(400, 600);
            page.overflowMode = TMPro.TextOverflowModes.Page;
            return page;
        }

        // Tab buttons whose click selects their index; the default one is selected on enable.
        static TabsUI Tabs(GameObject parent, string name, int defaultIndex, params string[] buttons)
        {
            var tabs = Child<TabsUI>(parent, name);
            Set(tabs, "buttons", new List<Button>(Array.ConvertAll(buttons, b => Child<Button>(tabs.gameObject, b))));
            Set(tabs, "defaultIndex", defaultIndex);
            return tabs;
        }

        // The quest list: its in-progress and completed tabs, the slot list (a row prefab with the quest name, background and active mark) and the chosen quest's panel (name, state and the current phase with its objectives).
        static QuestUI QuestList(GameObject parent)
        {
            var quests = Child<QuestUI>(parent, "Quests");
            var kind = Tabs(quests.gameObject, "QuestTabs", 0, "InProgress", "Completed");
            Events.AddPersistentListener((UnityEventBase)Get(kind, "onTabSelect"), (UnityAction<int>)quests.OnQuestTypeTabClick);
            Set(quests, "slotList", Child<RectTransform>(quests.gameObject, "Slots"));
            Set(quests, "slotPrefab", Prefabs.Build("QuestSlot", s =>
            {
                s.AddComponent<RectTransform>();
                var slot = s.AddComponent<QuestSlotUI>();
                Set(slot, "questNameText", Child<TMPro.TextMeshProUGUI>(s, "Name"));
                Set(slot, "backgroundImage", s.AddComponent<Image>());
                Set(slot, "activeImage", Child<Image>(s, "Active"));
            }));
            var selected = Child<SelectedQuestUI>(quests.gameObject, "Selected");
            Set(quests, "selectedQuestUI", selected);
            Set(selected, "questName", Child<TMPro.TextMeshProUGUI>(selected.gameObject, "Name"));
            Set(selected, "questStateName", Child<TMPro.TextMeshProUGUI>(selected.gameObject, "State"));
            Set(selected, "phaseTransform", Child<RectTransform>(selected.gameObject, "Phase"));
            Set(selected, "phasePrefab", Prefabs.Build("QuestPhase", p =>
            {
                p.AddComponent<RectTransform>();
                var phase = p.AddComponent<QuestPhaseUI>();
                Set(phase, "infoText", Child<TMPro.TextMeshProUGUI>(p, "Info"));
                Set(phase, "objectiveList", Child<RectTransform>(p, "Objectives"));
                Set(phase, "objectivePrefab", Prefabs.Build("QuestObjective", o =>
                {
                    o.AddComponent<RectTransform>();
                    var objective = o.AddComponent<QuestObjectiveUI>();
                    Set(objective, "infoText", Child<TMPro.TextMeshProUGUI>(o, "Info"));
                    Set(objective, "statusImage", Child<Image>(o, "Status"));
                }));
            }));
            return quests;
        }

        // The factions panel: rebuilt from the faction assets each time it shows, a row prefab each (name, reputation, bounty and icon).
        static FactionListUI FactionList(GameObject parent)
        {
            var factions = Child<FactionListUI>(parent, "Factions");
            Set(factions, "listTransform", Child<RectTransform>(factions.gameObject, "List"));
            Set(factions, "factionListItemPrefab", Prefabs.Build("FactionItem", f =>
            {
                f.AddComponent<RectTransform>();
                var item = f.AddComponent<FactionListItemUI>();
                foreach (string text in new[] { "factionNameText", "factionRepText", "bountyText" })
                    Set(item, text, Child<TMPro.TextMeshProUGUI>(f, text));
                Set(item, "image", f.AddComponent<Image>());
            }));
            return factions;
        }

        // The map layer (saved inactive): the player's world map with its location icons.
        static LayerUI MapLayer(GameObject root, GameObject location)
        {
            var map = Child<LayerUI>(root, "Map");
            WorldMap(map.gameObject, location);
            map.gameObject.SetActive(false);
            return map;
        }

        // A location icon or row: its name, icon and button.
        static GameObject LocationPrefab()
        {
            return Prefabs.Build("Location", l =>
            {
                l.AddComponent<RectTransform>();
                var location = l.AddComponent<LocationUI>();
                location.button = l.AddComponent<Button>();
                location.locationImage = l.AddComponent<Image>();
                location.locationNameText = Child<TMPro.TextMeshProUGUI>(l, "Name");
            });
        }

        // The player's world map: the map view (background, map parts, fog and icon roots; a press on it starts a drag or click) with the location icon and the player's compass icon.
        static PlayerWorldMapUI WorldMap(GameObject parent, GameObject location)
        {
            var player = Child<PlayerWorldMapUI>(parent, "WorldMap");
            player.locationPrefab = location;
            player.playerCompassPrefab = Prefabs.Build("PlayerIcon", i => i.AddComponent<RectTransform>());
            player.customMarker = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), Vector2.one / 2);
            var map = player.mapUI = player.gameObject.AddComponent<WorldMapUI>();
            map.scrollSensitivity = map.dragSensitivity = 1;
            map.backgroundImage = player.gameObject.AddComponent<Image>();
            player.gameObject.AddComponent<WorldMapUIClickDetection>().worldMapUI = map;
            map.maskRoot = Child<RectTransform>(player.gameObject, "Mask");
            map.mapPartRoot = Child<RectTransform>(map.maskRoot.gameObject, "Parts");
            map.fogOfWarRoot = Child<RectTransform>(map.maskRoot.gameObject, "Fog");
            map.iconListRoot = Child<RectTransform>(map.maskRoot.gameObject, "Icons");
            return player;
        }

        // The fast-travel layer (saved inactive): its world map, the list of locations, the travel button with its text and the cancel button.
        static FastTravelUILayer FastTravelLayer(GameObject root, GameObject location)
        {
            var travel = Child<FastTravelUILayer>(root, "FastTravel");
            Set(travel, "locationPrefab", location);
            Set(travel, "worldMapUI", WorldMap(travel.gameObject, location));
            Set(travel, "locationListTransform", Child<RectTransform>(travel.gameObject, "Locations"));
            var button = Child<Button>(travel.gameObject, "Travel");
            Set(travel, "travelButton", button);
            Set(travel, "travelButtonText", Child<TMPro.TextMeshProUGUI>(button.gameObject, "Text"));
            Set(travel, "cancelButton", Child<Button>(travel.gameObject, "Cancel"));
            travel.gameObject.SetActive(false);
            return travel;
        }

        // The journal, map and fast-travel layers; the journal and map keys open and close theirs from the HUD.
        static List<KeyboundLayerUI> QuestAndMapScreens(GameObject root, GameGUIManager gui)
        {
            var location = LocationPrefab();
            var journal = JournalLayer(root);
            var map = MapLayer(root, location);
            gui.fastTravelLayer = FastTravelLayer(root, location);
            return new List<KeyboundLayerUI>
            {
                new KeyboundLayerUI { layer = journal, activateKeys = new List<string> { "journal" }, deactivateKeys = new List<string> { "journal" }, onlyActivateOnBaseLayer = true },
                new KeyboundLayerUI { layer = map, activateKeys = new List<string> { "map" }, deactivateKeys = new List<string> { "map" }, onlyActivateOnBaseLayer = true },
            };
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

        // The controls panel: its button back to the default keys, the list the rows go in and the row prefab (the input's name and a button with its label per key slot).
        static OptionsInputPanel InputPanel(GameObject parent)
        {
            var panel = Child<OptionsInputPanel>(parent, "ControlsPanel");
            Wired(panel.gameObject, "DefaultControls", panel.ResetMapping);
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
