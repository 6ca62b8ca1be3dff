// Stand-in for the Unity player's content: the game's scenes and Resources assets, made with the fields the editor would set.
using System;
using System.Collections.Generic;
using Garrato;
using Garrato.Avatar;
using Garrato.RecordSystem;
using Garrato.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Garrato.Player
{
    public static partial class GameContent
    {
        public const int BootIndex = 0, MainMenuIndex = 1, WorldIndex = 2, MapIndex = 3, CellIndex = 4;

        // Registers the scenes and assets, then loads the boot scene (build index 0) as the player does.
        public static void Start(string persistentDataPath)
        {
            // A world still running goes away with the old process: its objects' OnDestroy sees the world reloading.
            WorldManager.isReloading = true;
            PlayerLoop.Reset();
            Assets.Clear();
            // The game's statics start clean, as in a new player process.
            DomainReloadHelper.DomainReloadHandler.Reload();
            App.persistentDataPath = persistentDataPath;
            Scenes.Clear();
            Scenes.Register("Boot", BootIndex, BuildBoot);
            Scenes.Register("MainMenu", MainMenuIndex, BuildMainMenu);
            Scenes.Register("world_Garrato", WorldIndex, BuildWorld);
            // The world's streamer loads its map and cell scenes additively (LoadMapTask, LoadCellTask).
            Scenes.Register("map_" + MapId, MapIndex, BuildMap);
            Scenes.Register("cell_0_0", CellIndex, BuildCell);
            RegisterCellarScenes();
            RegisterEndingScenes();
            AddAssets();
            PlayerLoop.RunInitializeOnLoadMethods(false);
            UnityEngine.SceneManagement.SceneManager.LoadScene(BootIndex);
            Scenes.ProcessPending();
            PlayerLoop.RunInitializeOnLoadMethods(true);
        }

        // ---- scenes ----

        static void BuildBoot()
        {
            var boot = new GameObject("Boot").AddComponent<Boot>();
            boot.sceneIndex = MainMenuIndex;
            boot.loadingBarRoot = new GameObject("LoadingBar", typeof(RectTransform));
            boot.loadingBar = boot.loadingBarRoot.AddComponent<Image>();
            BuildBootServices();
        }

        static void BuildMainMenu()
        {
            var gui = new GameObject("MenuGUI", typeof(RectTransform), typeof(Canvas));
            var manager = gui.AddComponent<MenuGUIManager>();
            manager.canvas = gui.GetComponent<Canvas>();
            manager.player = gui.AddComponent<VideoPlayer>();
            manager.player.playOnAwake = false;
            manager.player.clip = new VideoClip { length = 10 };

            var menu = Child<MainMenuUI>(gui, "MainMenu");
            manager.menuLayer = menu;
            Button(menu.gameObject, "Play", menu.OnPlay);
            menu.continueButton = Button(menu.gameObject, "Continue", menu.OnQuickLoad);
            menu.loadButton = Button(menu.gameObject, "Load", menu.OnLoadGame);
            menu.fastPlayButton = Button(menu.gameObject, "FastPlay", menu.OnFastPlay);
            Button(menu.gameObject, "Quit", menu.Quit);
            MenuScreens(gui, manager, menu);

            manager.loadScreen = LoadScreen(gui);
            // The menu's load list loads behind the load screen.
            manager.loadGameLayer = SaveLayer<LoadGameUILayer>(gui, "LoadGame");
            manager.loadGameLayer.showLoadingScreen = true;

            var retro = Child<RetroModeUILayer>(gui, "RetroMode");
            manager.retroModeScreen = retro;
            Set(retro, "rawImage", Child<RawImage>(retro.gameObject, "Preview"));
            Set(retro, "applyButton", Button(retro.gameObject, "Apply", retro.OnApplyClick));
            var none = Button(retro.gameObject, "None", () => retro.SetSelection(0));
            none.gameObject.AddComponent<Animator>();
            none.gameObject.AddComponent<ButtonAnimator>();
            Set(retro, "noneButton", none);
            var high = Button(retro.gameObject, "High", () => retro.SetSelection(1));
            high.gameObject.AddComponent<Animator>();
            high.gameObject.AddComponent<ButtonAnimator>();
            Set(retro, "highButton", high);
        }

        static LoadScreenUI LoadScreen(GameObject parent)
        {
            var load = Child<LoadScreenUI>(parent, "LoadScreen");
            load.fadingScreen = Child<FadingScreenUI>(load.gameObject, "Fade");
            load.loadBar = Child<Image>(load.gameObject, "LoadBar");
            return load;
        }

        static void BuildWorld()
        {
            var world = GarratoMasterData.Instance.worldData;
            var managers = new GameObject("WorldManager");
            managers.AddComponent<AmbienceManager>();
            managers.AddComponent<CharacterManager>();
            // Editor-placed NPCs look up the volumes they stand in when they first spawn.
            managers.AddComponent<VolumeReferenceManager>();
            var worldManager = managers.AddComponent<WorldManager>();
            worldManager.worldData = world;
            Set(worldManager, "defaultMap", world.maps[0]);
            // NPCs' sight weighs how lit the seen point is.
            managers.AddComponent<LightSceneManager>();
            BuildWorldManagers();
            BuildCreator();
            MapManagers();

            var game = new GameObject("GarratoGame").AddComponent<GarratoGame>();
            game.worldData = world;
            game.playerRecordReference = new RecordReference(new RecordID(PlayerRecordId, "instances", "characters"));
            game.playerPrefab = Assets.Find("player", typeof(GameObject)) as GameObject;
            game.uiManagerPrefab = Assets.Find("ui-manager", typeof(GameObject)) as GameObject;
            game.freeCameraPrefab = Assets.Find("free-camera", typeof(GameObject)) as GameObject;
            WorldScreens();

            // Wakes after the game: its first map update opens the game's load screen.
            new GameObject("WorldStreamer").AddComponent<WorldStreamer>();
        }

        // The map scene: its path manager, weather and music (the map's art is left out).
        static void BuildMap()
        {
            BuildMapScene();
        }

        // The one cell: its ground, a flat box whose top is at y = 0 over the whole cell (100 x 100 from the origin), the gate to the cellar 30 m to the right of the player's spawn and the retire boundary 30 m to its left, both facing it.
        static void BuildCell()
        {
            Ground(100);
            PortalDoor("garrato-door", new Vector3(80, 0, 52), "5a1c3f0e-0b7e-4d51-9a0c-1f6b2e7d0a03");
            RetireBoundary(new Vector3(20, 0, 52));
        }

        // ---- assets ----

        const string PlayerRecordId = "player";

        static void AddAssets()
        {
            AddWorldAssets();
            LayerAssets();
            AddScreenAssets();
            Assets.Add("ui-manager", Prefabs.Build("GameUI", BuildGameUI));
            Assets.Add("player", Prefabs.Build("Player", BuildPlayer));
            // Project settings: the render pipeline is URP.
            UnityEngine.Rendering.GraphicsSettings.renderPipelineAsset = ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset>();
            // Project settings: the layer interiors turn their volumes solid on stops the weather's particles, not bodies.
            for (int layer = 0; layer < 32; layer++) Physics.IgnoreLayerCollision(GarratoGame.weatherCollisionLayer, layer);
            var level = Assets.Create<GraphicSettingsLevel>(null, l => l.settingName = "Default");
            Assets.Create<DefaultGameSettingsAsset>("default-settings", d =>
            {
                Set(d, "selectableGraphicSettings", new List<GraphicSettingsLevel> { level });
                d.advancedGraphicOptions = Assets.Create<AdvancedGraphicsOptions>(null, null);
                // The cameras' field of view; the look's sensitivity (Standard Assets' MouseLook default); full volumes (0 dB).
                d.defaultGameSettings.FOV = 70;
                d.defaultGameSettings.mouseSensitivity = 2;
                d.defaultGameSettings.audio_master = d.defaultGameSettings.audio_music = d.defaultGameSettings.audio_ambient = d.defaultGameSettings.audio_sfx = 0;
                // The game's mixer, with the rain low-pass cutoff exposed (open: the weather manager's disabled value)
                // and the volume of Master and of its Music, Ambient and SFX groups in dB, named as the settings (0: full).
                d.mixer = new UnityEngine.Audio.AudioMixer("GameMixer");
                d.mixer.ExposeParameter("rain_weather_lowpass", 22000);
                foreach (string volume in new[] { "audio_master", "audio_music", "audio_ambient", "audio_sfx" }) d.mixer.ExposeParameter(volume, 0);
                // Each sound type's group: music in Music, ambience and rain in Ambient, every other sound in SFX.
                var master = d.mixer.FindMatchingGroups("Master")[0];
                var music = d.mixer.CreateGroup("Music", master);
                var ambient = d.mixer.CreateGroup("Ambient", master);
                var sfx = d.mixer.CreateGroup("SFX", master);
                d.mixerGroups = new List<DefaultGameSettingsAsset.AudioMixerGroupSelection>();
                foreach (MixerGroup type in Enum.GetValues(typeof(MixerGroup)))
                    d.mixerGroups.Add(new DefaultGameSettingsAsset.AudioMixerGroupSelection { type = type,
                        group = type == MixerGroup.master ? master : type == MixerGroup.music ? music : type == MixerGroup.ambient || type == MixerGroup.rainWeather ? ambient : sfx });
            });
        }

        // The world: one map of one cell whose record table holds the player's record.
        static void AddWorldAssets()
        {
            var world = Assets.Create<WorldData>(null, w => w.id = "Garrato");
            var map = Assets.Create<MapData>(null, m => { m.id = MapId; m.worldData = world; m.gridSize = new Vector2Int(1, 1);
                m.mapSettings = Assets.Create<MapSettings>(null, s => s.cellSize = 100);
            });
            world.maps.Add(map);

            var player = new PlayerRecord { transform = new InstanceTransform { position = new Vector3(50, 1, 50), rotation = Quaternion.identity, scale = Vector3.one, mapID = map.id } };
            player.id = new RecordID(PlayerRecordId, "instances", "characters");
            race = Assets.Create<CharacterRace>(null, r =>
            {
                Param(r.bodySkin, BodySkin());
                Param(r.avatarScale, Vector3.one);
                // The eyes sit at the height the cameras look from; the AI aims and paths by it.
                Param(r.eyeHeight, 1.6f);
                Param(r.animator, new RuntimeAnimatorController { name = "race-animator" });
                // NPCs of the race are made from its character prefab.
                Param(r.characterPrefab, Prefabs.Build("NPC", BuildNPC));
                // Each NPC gets its own copy of the race's navigator, which walks its character controller along A* paths.
                NPCNavigator(r);
            });
            lookupTable = Assets.Create<BuiltLookupTable>("lookup-table", null);
            var playerData = NewCharacterData(PlayerName);
            player.EditorSetCharacterData(playerData);
            // Saves refer to game assets by their GUID in the lookup table the build ships.
            var records = new RecordTable<InstanceRecord>();
            characters = new SubRecordTable<InstanceRecord>("characters");
            var sub = characters;
            sub.AddRecord(PlayerRecordId, player);
            Set(records, "subTables", new List<SubRecordTable<InstanceRecord>> { sub });
            var cell = Assets.Create<CellData>(null, c =>
            {
                c.id = "0_0";
                c.map = map;
                c.recordTable = Assets.Create<CellRecordTableAsset>(null, t => Set(t, "recordTable", records));
            });
            Assets.Create<GeneratedMapAssets>("generatedassets_" + map.id, g => g.runtimeCellList = new List<CellData> { cell });
            AddMapAssets(world, cell);

            var instances = new InstanceCellRecordTableWrapper();
            Set(instances, "worldData", world);
            world.masterRecordTable = Assets.Create<MasterRecordTable>(null, t =>
            {
                t.worldData = world;
                t.tables = new Dictionary<string, RecordTableWrapper> { { "instances", instances } };
            });
            Assets.Create<GarratoMasterData>("garrato-master-data", d =>
            {
                d.worldData = world;
                d.characterAtlasMaterial = new Material(Shader.Find("Standard"));
            });
            Assets.Create<RPGBalance>("rpgbalance", Balance);
            Assets.Create<RPGBalanceSheet>("rpgbalance-sheet", BalanceSheet);
            // The default key bindings of every input id the game reads (the README lists them).
            Assets.Create<Garrato.Utility.InputMappingAsset>("input-mappings", m =>
            {
                foreach (var (id, key) in Bindings)
                    m.InputMappings.Add(new Garrato.Utility.InputMappingAsset.InputMapping { inputID = id, keyCodes = new List<KeyCode> { key } });
            });
        }

        static readonly List<(string, KeyCode)> Bindings = new List<(string, KeyCode)>
        {
            ("moveForward", KeyCode.W), ("moveBackward", KeyCode.S), ("moveLeft", KeyCode.A), ("moveRight", KeyCode.D),
            ("jump", KeyCode.Space), ("crouch", KeyCode.C), ("run", KeyCode.LeftShift), ("toggleCamera", KeyCode.H),
            ("interact", KeyCode.E), ("altInteract", KeyCode.F), ("dropItem", KeyCode.X), ("menuEscape", KeyCode.Escape), ("inventory", KeyCode.Tab),
            ("quicksave", KeyCode.F5), ("quickload", KeyCode.F9),
            ("quickslot0", KeyCode.Alpha0), ("quickslot1", KeyCode.Alpha1), ("quickslot2", KeyCode.Alpha2), ("quickslot3", KeyCode.Alpha3), ("quickslot4", KeyCode.Alpha4),
            ("quickslot5", KeyCode.Alpha5), ("quickslot6", KeyCode.Alpha6), ("quickslot7", KeyCode.Alpha7), ("quickslot8", KeyCode.Alpha8), ("quickslot9", KeyCode.Alpha9),
            ("mousePrimary", KeyCode.Mouse0), ("mouseSecondary", KeyCode.Mouse1), ("mousePivot", KeyCode.Mouse2),
            ("freeCamera", KeyCode.P), ("toggleUI", KeyCode.F10), ("favoriteMenu", KeyCode.Q), ("followmode", KeyCode.B), ("rest", KeyCode.T), ("journal", KeyCode.J), ("map", KeyCode.M),
        };

        static CharacterRace race;
        static BuiltLookupTable lookupTable;

        // Lists a game asset in the build's lookup table (saves and the new game's record copy refer to it by GUID).
        public static T Ship<T>(T asset) where T : UnityEngine.Object
        {
            lookupTable.guids.Add("asset-" + lookupTable.assets.Count);
            lookupTable.assets.Add(asset);
            return asset;
        }

        static SubRecordTable<InstanceRecord> characters;

        // A character of the world's race, as the editor makes one (name, empty perks, skills, attributes, level and merchant categories); setup adds the rest.
        public static CharacterData NewCharacterData(Action<CharacterData> setup)
        {
            return Ship(Assets.Create<CharacterData>(null, c =>
            {
                Param((Parameter)Get(c, "charName"), new CharacterRandomName());
                Param(c.perks, new List<Garrato.Perk>());
                Param(c.majorSkills, new CharMajorSkillsDataList());
                Param(c.startingAttributes, new CharAttributeDataList());
                Param(c.startingLevel, new LevelValue());
                Param(c.merchantCategories, new List<MerchantCategory>());
                Param((Parameter)Get(c, "simpleRace"), race);
                setup?.Invoke(c);
            }));
        }

        // Places a character record in the cell's record table (the "characters" table of "instances"), as the editor does; call before Play.
        public static void AddCharacterRecord(string id, InstanceRecord record)
        {
            record.id = new RecordID(id, "instances", "characters");
            characters.AddRecord(id, record);
        }

        // The race's character prefab: NonPlayerCharacter with its body capsule and avatar.
        static void BuildNPC(GameObject root)
        {
            root.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
            root.AddComponent<NonPlayerCharacter>();
            var avatar = new GameObject("Avatar");
            avatar.transform.SetParent(root.transform, false);
            avatar.AddComponent<CharacterAvatar>();
        }

        // The race's body: a skin of a body type whose rig is a root bone (bound by a skinned renderer, no mesh) with the two hands in its bone list, and its body and face parts (RigParts, BodyColliders).
        static BodySkin BodySkin()
        {
            var rig = Prefabs.Build("rig", r =>
            {
                var root = new GameObject("Root").transform;
                root.SetParent(r.transform, false);
                // The hands items and spells attach to.
                foreach (string hand in new[] { "RightHand", "LeftHand" })
                    new GameObject(hand).transform.SetParent(root, false);
                ItemHooks(root);
                var skinned = r.AddComponent<SkinnedMeshRenderer>();
                skinned.rootBone = root;
                skinned.bones = new[] { root };
                RigParts(r, root);
            });
            var rigBase = Assets.Create<RigBase>(null, b =>
            {
                b.rigFBX = rig;
                Set(b, "colliderList", BodyColliders());
                Set(b, "boneList", new BoneList { bones = new List<BoneList.BoneEntry> { new BoneList.BoneEntry { id = "righthand", bone = "RightHand" }, new BoneList.BoneEntry { id = "lefthand", bone = "LeftHand" } } });
                Set(b, "bodySlotList", new BodySlotList { slots = { new BodySlot { id = "body" } } });
            });
            var bodyType = Assets.Create<BodyType>(null, t => t.rigBase = rigBase);
            // The body slot's mesh (blank: one triangle) and its material; worn clothing is combined with it into one renderer.
            var body = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
            var material = new AvatarMaterial();
            Set(material, "material", new Material(Shader.Find("Standard")));
            return Assets.Create<BodySkin>(null, s =>
            {
                s.bodyType = bodyType;
                s.bodySlotMeshes.Add(new BodySlotMesh { slotId = "body", mesh = body });
                s.MaterialList.materials.Add(material);
            });
        }

        // The in-game UI manager prefab: the HUD layer and the load screen.
        static void BuildGameUI(GameObject root)
        {
            root.AddComponent<RectTransform>();
            var gui = root.AddComponent<GameGUIManager>();
            gui.canvas = root.AddComponent<Canvas>();
            gui.hudLayer = Child<GameHUD>(root, "HUD");
            gui.hudLayer.lookAtUI = LookatUI(gui.hudLayer.gameObject);
            // The focused enemy's bar: name, level, background and the fill in its container.
            var enemyBar = Child<EnemyHealthbarUI>(gui.hudLayer.gameObject, "EnemyHealthbar");
            enemyBar.enemyHealthbarName = Child<TMPro.TextMeshProUGUI>(enemyBar.gameObject, "Name");
            enemyBar.enemyHealthbarLevel = Child<TMPro.TextMeshProUGUI>(enemyBar.gameObject, "Level");
            enemyBar.background = Child<Image>(enemyBar.gameObject, "Background").gameObject;
            var barContainer = Child<RectTransform>(enemyBar.gameObject, "Bar").gameObject;
            enemyBar.enemyBarData = new AttributeBarData { containerUI = barContainer, fill = Child<Image>(barContainer, "Fill") };
            gui.hudLayer.enemyHealthbarUI = enemyBar;
            gui.freeCameraLayer = PhotoLayer(root);
            gui.debugToolsScreen = DebugScreens(root, gui.canvas);
            gui.inGameUI = new GameObject("InGameUI", typeof(RectTransform)).transform;
            gui.inGameUI.SetParent(root.transform, false);
            gui.loadScreen = LoadScreen(root);
            // The world opens behind its load screen until the streamer has loaded the map and cells.
            gui.loadScreen.fadeAtStart = true;
            gui.fadingScreen = gui.loadScreen.fadingScreen;
            // The death screen is saved inactive until the player dies.
            gui.deathLayer = Child<DeathUILayer>(root, "Death");
            Set(gui.deathLayer, "loadLastCheckpoint", Wired(gui.deathLayer.gameObject, "LoadLastCheckpoint", gui.deathLayer.ButtonLoadLastSave));
            foreach (string fader in new[] { "backgroundFader", "deathTextFader", "buttonListFader" })
                Set(gui.deathLayer, fader, Child<Garrato.Utility.FaderUI>(gui.deathLayer.gameObject, fader));
            gui.deathLayer.gameObject.SetActive(false);
            gui.dialogPanel = DialogUI(root);
            DialogMessage(root, gui.fadingScreen);
            // The inventory, pause and options layers are saved inactive; Escape opens the pause menu from the HUD, the inventory key opens and closes the inventory there.
            root.AddComponent<GraphicRaycaster>();
            var inventory = InventoryLayer(root);
            Layers(gui, root, inventory);
            gui.pausePanel = PauseMenu(root);
            gui.optionsPanel = OptionsMenu(root);
            // The save layer: a name box whose change updates its save button, and the list of saves; saving hides the UI through the canvas group.
            gui.saveGamePanel = SaveLayer<SaveGameUILayer>(root, "SaveGame");
            gui.saveGamePanel.inputBox = Child<TMPro.TMP_InputField>(gui.saveGamePanel.gameObject, "Name");
            UnityEngine.StandIn.Events.AddPersistentListener(gui.saveGamePanel.inputBox.onValueChanged, (UnityAction<string>)gui.saveGamePanel.UpdateSaveButton);
            gui.saveGamePanel.saveButton = Wired(gui.saveGamePanel.gameObject, "SaveGameButton", gui.saveGamePanel.OnSaveButtonPress);
            gui.loadGamePanel = SaveLayer<LoadGameUILayer>(root, "LoadGame");
            gui.canvasGroup = root.AddComponent<CanvasGroup>();
            gui.keyboundLayers = new List<KeyboundLayerUI>
            {
                new KeyboundLayerUI { layer = gui.pausePanel, activateKeys = new List<string> { "menuEscape" }, deactivateKeys = new List<string>(), settingsLayer = true },
                new KeyboundLayerUI { layer = inventory, activateKeys = new List<string> { "inventory" }, deactivateKeys = new List<string> { "inventory" }, onlyActivateOnBaseLayer = true },
            };
            gui.keyboundLayers.AddRange(QuestAndMapScreens(root, gui));
            BuildHUD(gui, inventory);
        }

        static PauseMenuUI PauseMenu(GameObject root)
        {
            var pause = Child<PauseMenuUI>(root, "Pause");
            Set(pause, "resumeButton", Wired(pause.gameObject, "Resume", pause.OnResume));
            Set(pause, "saveButton", Wired(pause.gameObject, "Save", pause.OnSave));
            Set(pause, "photoButton", Wired(pause.gameObject, "Photo", pause.OnPhotoMode));
            Set(pause, "loadButton", Wired(pause.gameObject, "Load", pause.OnLoad));
            Set(pause, "optionsButton", Wired(pause.gameObject, "Options", pause.OnOptions));
            Set(pause, "quitButton", Wired(pause.gameObject, "Quit", pause.OnQuit));
            var quitGroup = Child<RectTransform>(pause.gameObject, "QuitGroup").gameObject;
            Wired(quitGroup, "QuitToMenu", pause.OnQuitToMenu);
            Wired(quitGroup, "QuitToDesktop", pause.OnQuitToDesktop);
            Set(pause, "quitGroup", quitGroup);
            pause.gameObject.SetActive(false);
            return pause;
        }

        // A save or load layer (saved inactive): its list and the row prefab (button, save name, character name and date).
        static T SaveLayer<T>(GameObject root, string name) where T : LayerUI
        {
            var layer = Child<T>(root, name);
            var list = Child<RectTransform>(layer.gameObject, "Saves").gameObject;
            var row = Prefabs.Build("SaveFile", r =>
            {
                r.AddComponent<RectTransform>();
                var file = r.AddComponent<SaveFileUI>();
                Set(file, "button", r.AddComponent<Button>());
                foreach (string text in new[] { "filenameText", "characternameText", "dateText" })
                    Set(file, text, Child<TMPro.TextMeshProUGUI>(r, text));
            });
            typeof(T).GetField("saveList").SetValue(layer, list);
            typeof(T).GetField("SaveFileUIPrefab").SetValue(layer, row);
            layer.gameObject.SetActive(false);
            return layer;
        }

        // The options layer: its four panels and their tab buttons, each control a blank one wired to the menu, and the close, cancel and apply buttons.
        static OptionsMenuUI OptionsMenu(GameObject root)
        {
            var options = Child<OptionsMenuUI>(root, "Options");
            options.gamePanel = Controls(Child<OptionsGamePanel>(options.gameObject, "GamePanel"), options);
            options.controlsPanel = Controls(InputPanel(options.gameObject), options);
            options.screenPanel = Controls(Child<OptionsScreenPanel>(options.gameObject, "ScreenPanel"), options);
            options.graphicsPanel = Controls(Child<OptionsGraphicPanel>(options.gameObject, "GraphicsPanel"), options);
            options.closeButton = Wired(options.gameObject, "Close", options.CloseLayer);
            options.cancelButton = Wired(options.gameObject, "Cancel", options.OnCancel);
            options.applyButton = Wired(options.gameObject, "Apply", options.OnApply);
            OptionsTabs(options);
            options.gameObject.SetActive(false);
            return options;
        }

        static T Controls<T>(T panel, OptionsMenuUI menu) where T : OptionsMenuSubpanel
        {
            panel.optionsMenu = menu;
            foreach (var f in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                if (f.FieldType == typeof(Slider))
                {
                    var slider = Child<Slider>(panel.gameObject, f.Name);
                    slider.maxValue = 1000;
                    WireControl(slider.onValueChanged, panel, f.Name, menu);
                    f.SetValue(panel, slider);
                }
                else if (f.FieldType == typeof(Toggle))
                {
                    var toggle = Child<Toggle>(panel.gameObject, f.Name);
                    WireControl(toggle.onValueChanged, panel, f.Name, menu);
                    f.SetValue(panel, toggle);
                }
                else if (f.FieldType == typeof(TMPro.TMP_Dropdown))
                {
                    var dropdown = Child<TMPro.TMP_Dropdown>(panel.gameObject, f.Name);
                    DropdownOptions(dropdown, f.Name);
                    WireControl(dropdown.onValueChanged, panel, f.Name, menu);
                    f.SetValue(panel, dropdown);
                }
            }
            return panel;
        }

        // The inventory layer: the player's item list with its category tabs (all items, apparel, misc) and a name column; slots, tabs and column headers come from blank prefabs.
        static LayerUI InventoryLayer(GameObject root)
        {
            var layer = Child<LayerUI>(root, "Inventory");
            var list = ItemList<InventoryUI>(layer.gameObject, "PlayerInventory", null);
            // Its hovered item lists its own key hints (Equip, Quickslot, Favorite).
            list.showItemContext = true;
            layer.gameObject.AddComponent<PlayerInventoryAttacher>().playerInventory = list;
            layer.gameObject.SetActive(false);
            return layer;
        }

        // The dialog layer: the speech text and continue mark in its group, the options group and the option prefab (text, icon and button); saved inactive until a dialog opens.
        static DialogUI DialogUI(GameObject root)
        {
            var dialog = Child<DialogUI>(root, "Dialog");
            dialog.uiGroup = Child<RectTransform>(dialog.gameObject, "Group").gameObject;
            dialog.speechText = Child<TMPro.TextMeshProUGUI>(dialog.uiGroup, "Speech");
            dialog.continueImage = Child<Image>(dialog.uiGroup, "Continue");
            dialog.optionsGroup = Child<RectTransform>(dialog.uiGroup, "Options").gameObject;
            dialog.typingSounds = new List<RaltadexAudioClip>();
            dialog.choiceOptionPrefab = Prefabs.Build("DialogOption", o =>
            {
                o.AddComponent<RectTransform>();
                var option = o.AddComponent<DialogOptionUI>();
                option.button = o.AddComponent<Button>();
                option.textObject = Child<TMPro.TextMeshProUGUI>(o, "Text");
                option.iconImage = Child<Image>(o, "Icon");
            });
            dialog.gameObject.SetActive(false);
            return dialog;
        }

        // The HUD's crosshair overlay: what it shows with nothing looked at (crosshairs, hidden text rows, tooltip and quick loot).
        static LookatUI LookatUI(GameObject hud)
        {
            var look = Child<LookatUI>(hud, "Lookat");
            look.crosshairImage = Child<Image>(look.gameObject, "Crosshair");
            look.additionalCrosshairImage = Child<Image>(look.gameObject, "StealthCrosshair");
            look.nameContainer = Child<RectTransform>(look.gameObject, "Name").gameObject;
            look.nameText = Child<TMPro.TextMeshProUGUI>(look.nameContainer, "Text");
            look.iconContainer = Child<RectTransform>(look.nameContainer, "Icons").gameObject;
            look.interactionContainer = Child<RectTransform>(look.gameObject, "Interaction").gameObject;
            look.interactTextContainer = Child<RectTransform>(look.interactionContainer, "Interact").gameObject;
            look.interactText = Child<TMPro.TextMeshProUGUI>(look.interactTextContainer, "Text");
            look.altInteractTextContainer = Child<RectTransform>(look.interactionContainer, "AltInteract").gameObject;
            look.altInteractText = Child<TMPro.TextMeshProUGUI>(look.altInteractTextContainer, "Text");
            look.interactKey = Child<InputKeyDisplayUI>(look.interactTextContainer, "Key");
            look.altInteractKey = Child<InputKeyDisplayUI>(look.altInteractTextContainer, "Key");
            look.lookatPickupUI = Child<TooltipUI>(look.gameObject, "PickupTooltip");
            look.lookatPickupUI.gameObject.SetActive(false);
            look.quickLootMenu = Child<QuickLootMenuUI>(look.gameObject, "QuickLoot");
            look.quickLootMenu.gameObject.SetActive(false);
            return look;
        }

        // The player prefab: PlayerCharacter with its controllers (first and third person of each kind), camera and input, and its parts for play (PlayerParts).
        static void BuildPlayer(GameObject root)
        {
            // The body's capsule stands on the object's origin (its feet).
            root.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
            var player = root.AddComponent<PlayerCharacter>();
            Set(player, "walkControllerFP", Assets.Create<PlayerController>(null, null));
            Set(player, "walkControllerTP", Assets.Create<PlayerControllerTP>(null, null));
            Set(player, "swimControllerFP", Assets.Create<SwimmingPlayerController>(null, null));
            Set(player, "swimControllerTP", Assets.Create<SwimmingPlayerController>(null, null));
            Set(player, "overridingControllerFP", Assets.Create<OverridingPlayerController>(null, null));
            Set(player, "overridingControllerTP", Assets.Create<OverridingPlayerController>(null, null));
            Set(player, "flyingControllerFP", Assets.Create<FlyingPlayerController>(null, null));
            Set(player, "flyingControllerTP", Assets.Create<FlyingPlayerController>(null, null));
            Set(player, "ladderControllerFP", Assets.Create<LadderPlayerController>(null, null));
            Set(player, "ladderControllerTP", Assets.Create<LadderPlayerController>(null, null));
            var cameras = root.AddComponent<PlayerCameraController>();
            foreach (string view in new[] { "firstPerson", "thirdPerson" })
            {
                var pivot = new GameObject(view + "CameraPivot").transform;
                pivot.SetParent(root.transform, false);
                // The cameras look from the body's eye height.
                pivot.localPosition = new Vector3(0, 1.6f, 0);
                var camera = new GameObject(view + "Camera", typeof(CameraSettings)).AddComponent<Camera>();
                camera.transform.SetParent(pivot, false);
                Set(cameras, view + "CameraPivot", pivot);
                Set(cameras, view + "Camera", camera);
            }
            root.AddComponent<PlayerCharacterInput>();
            Set(player, "playerLookat", root.AddComponent<PlayerLookat>());
            Set(player, "navigatorAsset", Assets.Create<Garrato.AI.CharControllerNavigator>(null, null));
            player.firstPersonController = new RuntimeAnimatorController { name = "first-person-animator" };
            var avatar = new GameObject("Avatar");
            avatar.transform.SetParent(root.transform, false);
            player.avatar = avatar.AddComponent<CharacterAvatar>();
            // The first-person view turns the avatar with the camera.
            Set(cameras, "firstPersonAvatarRotater", avatar.transform);
            PlayerParts(root, player);
        }

        // ---- helpers ----

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        static Button Button(GameObject parent, string name, UnityAction onClick)
        {
            var b = Child<Button>(parent, name);
            b.onClick.AddListener(onClick);
            return b;
        }

        // A prefab's button: its click is wired in the editor, so Instantiate carries it over to the copy.
        static Button Wired(GameObject parent, string name, UnityAction onClick)
        {
            var b = Child<Button>(parent, name);
            UnityEngine.StandIn.Events.AddPersistentListener(b.onClick, onClick);
            return b;
        }

        // A parameter's value as the editor stores it in the asset.
        public static void Param(Parameter p, object value)
        {
            Set(p, "value", value);
            Set(p, "isSet", true);
        }

        // A list parameter's items as the editor stores them in the asset (each with its id).
        public static void ListParam<T>(SmartListParameter<T> p, List<T> items)
        {
            var ids = new List<int>();
            for (int i = 0; i < items.Count; i++) ids.Add(i);
            Set(p.SmartList, "values", items);
            Set(p.SmartList, "valueIds", ids);
            p.SmartList.idCount = items.Count;
            Set(p, "isSet", true);
        }

        static object Get(object target, string field) => target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        // Sets a private [SerializeField] field, as the editor does.
        static void Set(object target, string field, object value)
        {
            System.Reflection.FieldInfo f = null;
            for (var t = target.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
            if (f == null) throw new MissingFieldException(target.GetType().Name, field);
            f.SetValue(target, value);
        }
    }
}
