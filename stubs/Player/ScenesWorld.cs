// Stand-in for the editor's content of the world scene's managers, the map scene, the boot scene's services and the scenes the game loads by name.
using System;
using System.Collections.Generic;
using Garrato.UI;
using Garrato.Questing;
using Garrato.RecordSystem;
using Garrato.Sky;
using UnityEngine;
using UnityEngine.Events;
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
            foreach (var (field, type) in new[] { ("labelPrefab", typeof(TMPro.TextMeshProUGUI)), ("dividerPrefab", typeof(Image)), ("sliderPrefab", typeof(Slider)), ("textInputPrefab", typeof(TMPro.TMP_InputField)), ("togglePrefab", typeof(Toggle)), ("dropdownPrefab", typeof(TMPro.TMP_Dropdown)) })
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

        // The boot scene's services: analytics (its events are sent from then on) and the Steam client (kept across scenes; Steam
        // never runs here, so its start fails and is logged).
        static void BuildBootServices()
        {
            new GameObject("Analytics").AddComponent<AnalyticsInitializer>();
            new GameObject("Steamworks").AddComponent<Garrato.Utility.SteamworksInitializer>();
            // Kept across scene loads: the mixer's volumes follow the settings from the boot on, the menu's Options too.
            new GameObject("SoundManager").AddComponent<SoundManager>();
        }

        // ---- the ending ----

        public const int EndingIndex = 7, CreditsIndex = 8;

        // The scenes the retire boundary leads to, loaded by name: the ending slides, then the credits.
        static void RegisterEndingScenes()
        {
            Scenes.Register("Ending", EndingIndex, BuildEnding);
            Scenes.Register("Credits", CreditsIndex, BuildCredits);
        }

        static Sprite BlankSprite() => Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), Vector2.one / 2);

        // The ending: the chosen slidesets' slides shown one by one on a full-screen image, then the credits.
        static void BuildEnding()
        {
            var canvas = new GameObject("Ending", typeof(RectTransform), typeof(Canvas));
            var ending = canvas.AddComponent<EndingSlideComponentUI>();
            ending.slideShowImage = Child<Image>(canvas, "Slide");
            Set(ending, "fadeSpeed", 1f);
            Set(ending, "startDelay", 1f);
            Set(ending, "inBetweenDelay", 0.5f);
        }

        // The credits: groups (title and names) and special messages made from their text assets, scrolled up until the end mark
        // is a third up the screen; then, after the end hold, back to the main menu. A slide show runs behind them.
        static void BuildCredits()
        {
            var canvas = new GameObject("Credits", typeof(RectTransform), typeof(Canvas));
            var credits = canvas.AddComponent<CreditsUI>();
            credits.textAsset = new TextAsset("Design\nthe team\n:Thanks\nyou, for playing\n");
            credits.specialMessageTextAsset = new TextAsset("tester: for finding the bugs\n");
            credits.scrollingObject = Child<RectTransform>(canvas, "Scroll");
            credits.groupParent = Child<VerticalLayoutGroup>(credits.scrollingObject.gameObject, "Groups").transform;
            credits.specialMessageParent = Child<VerticalLayoutGroup>(credits.scrollingObject.gameObject, "Messages").transform;
            credits.groupPrefab = Prefabs.Build("CreditGroup", TwoTexts);
            credits.specialMessagePrefab = Prefabs.Build("SpecialMessage", TwoTexts);
            credits.endTransform = Child<RectTransform>(credits.scrollingObject.gameObject, "End");
            credits.endTransform.localPosition = new Vector3(0, -Screen.height, 0);
            credits.scrollingImageObject = Child<RectTransform>(canvas, "Images");
            credits.scrolling = new Vector3(0, Screen.height / 4f, 0);
            credits.waitTime = 1;
            credits.endTime = 2;
            credits.onComplete = new UnityEvent();
            // The end calls a scene loader's OpenSceneByName; the loader is disabled, so its Start loads nothing by index.
            var menu = canvas.AddComponent<LoadScene>();
            menu.sceneName = "MainMenu";
            menu.enabled = false;
            UnityEngine.StandIn.Events.AddPersistentListener(credits.onComplete, (UnityAction)menu.OpenSceneByName);
            var slides = Child<CreditsSlideShowUI>(canvas, "SlideShow");
            slides.slideShowImage = slides.gameObject.AddComponent<Image>();
            Set(slides, "slideShows", new List<Sprite> { BlankSprite() });
            Set(slides, "fadeSpeed", 1f);
            Set(slides, "slideTime", 2f);
        }

        static void TwoTexts(GameObject group)
        {
            group.AddComponent<RectTransform>();
            Child<TMPro.TextMeshProUGUI>(group, "Title");
            Child<TMPro.TextMeshProUGUI>(group, "Text");
        }

        // The retire boundary, a post 30 m to the left of the player's spawn: it asks, then ends the game in one slideset of one slide.
        static void RetireBoundary(Vector3 position)
        {
            var post = new GameObject("RetireBoundary").AddComponent<DemoRetireBoundry>();
            post.transform.position = position;
            var slideset = Assets.Create<SlidesetAsset>(null, a =>
            {
                a.conditionAssets = new List<SlidesetConditionAsset.SlidesetConditionAssetContainer>();
                a.conditions = new List<SlidesetAsset.SlidesetCondition>();
                a.slides = new List<SlidesetAsset.SlidesetSlide> { new SlidesetAsset.SlidesetSlide { slide = BlankSprite(), slideTime = 2 } };
            });
            Set(post, "slidesets", new List<SlidesetAsset> { slideset });
            Set(post, "interactName", "Boundary");
            Set(post, "interaction", "Retire");
            Set(post, "fadeSpeed", 1f);
            Set(post, "loadSceneDelay", 1.5f);
            Set(post, "loadSceneName", "Ending");
            Set(post, "onRetireSounds", new List<RaltadexAudioClip>());
            Set(post, "onCancelSounds", new List<RaltadexAudioClip>());
            var box = post.gameObject.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 1.1f, 0);
            box.size = new Vector3(4, 2.2f, 0.2f);
        }

        // ---- map scenes and the second map ----

        public const int CellarMapIndex = 5, CellarCellIndex = 6;
        // The first map's id (a map's scene saver goes by it, so it differs from the world's, "Garrato").
        public const string MapId = "Vale";

        // The scenes of the second map (a cellar of one 20 x 20 cell) that the streamer loads on entering it.
        static void RegisterCellarScenes()
        {
            Scenes.Register("map_Cellar", CellarMapIndex, BuildMapScene);
            Scenes.Register("cell_Cellar_0_0", CellarCellIndex, () =>
            {
                Ground(20);
                PortalDoor("cellar-door", new Vector3(10, 0, 8), "5a1c3f0e-0b7e-4d51-9a0c-1f6b2e7d0a04");
            });
        }

        // A map's scene: the path manager (its AstarPath answers the NPC navigators' path and nearest-point queries over the map's
        // navigation data, which it loads at start), the music manager and the weather manager (which
        // wakes after the music manager, so on a map's first visit its initial music follows the region's playlist).
        static void BuildMapScene()
        {
            new GameObject("AStarPathManager").AddComponent<Garrato.AI.AStarPathManager>();
            new GameObject("MusicManager").AddComponent<MusicManager>();
            // The weather a new game starts in, and a random weather of the region every 10 minutes.
            var weather = new GameObject("WeatherManager").AddComponent<WeatherManager>();
            weather.initialWeather = clearWeather;
            weather.randomWeatherDelay = 600;
        }

        // A cell's ground: a flat box whose top is at y = 0 over the whole cell (size x size from the origin).
        static void Ground(float size)
        {
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.transform.position = new Vector3(size / 2, -0.5f, size / 2);
            ground.size = new Vector3(size, 1, size);
        }

        // A door that leads to another map (a 4 m wide gate): the portal end of its record, a blank leaf to look at and a fixed save id.
        static Door PortalDoor(string record, Vector3 position, string guid)
        {
            var door = Saved(new GameObject("Door " + record), guid).AddComponent<Door>();
            door.transform.position = position;
            door.enablePortal = true;
            door.recordReference = new RecordReference(new RecordID(record, "instances", "portals"));
            door.openSounds = new List<RaltadexAudioClip>();
            door.closeSounds = new List<RaltadexAudioClip>();
            var leaf = new GameObject("Leaf");
            leaf.transform.SetParent(door.transform, false);
            leaf.AddComponent<MeshRenderer>();
            var box = leaf.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 1.1f, 0);
            box.size = new Vector3(4, 2.2f, 0.2f);
            return door;
        }

        // The maps' content: the navigation data, the region every cell is in (its one weather), the first visit's weather and music
        // (clear in the vale, still in the cellar); and the cellar map, its cell and the two portal records that join a gate in the
        // first cell to a door in the cellar.
        static Weather clearWeather;

        static void AddMapAssets(WorldData world, CellData garratoCell)
        {
            var cellar = Assets.Create<MapData>(null, m => { m.id = "Cellar"; m.worldData = world; m.gridSize = new Vector2Int(1, 1);
                m.mapSettings = Assets.Create<MapSettings>(null, s => s.cellSize = 20);
            });
            world.maps.Add(cellar);
            var cellarCell = Assets.Create<CellData>(null, c =>
            {
                c.id = "Cellar_0_0";
                c.map = cellar;
                c.recordTable = Assets.Create<CellRecordTableAsset>(null, t => Set(t, "recordTable", new RecordTable<InstanceRecord>()));
            });
            Assets.Create<GeneratedMapAssets>("generatedassets_" + cellar.id, g => g.runtimeCellList = new List<CellData> { cellarCell });
            clearWeather = MapSetup(world.maps[0], "clear", 20, "vale-theme");
            MapSetup(cellar, "still", 12, "cellar-theme");
            // Each portal record is where the player arrives through the door at the other end.
            Portal(garratoCell, "garrato-door", "cellar-door", new Vector3(80, 0, 50), MapId);
            Portal(cellarCell, "cellar-door", "garrato-door", new Vector3(10, 0, 6.5f), "Cellar");
        }

        static Weather MapSetup(MapData map, string weatherName, float temperature, string musicName)
        {
            // A weather of one sky all day.
            var sky = Assets.Create<SkyTimeOfDay>(null, s => Param(s.temperature, temperature));
            var weather = Ship(Assets.Create<Weather>(null, w =>
            {
                w.name = weatherName;
                Param(w.times, new List<Weather.TimeOfDayContainer> { new Weather.TimeOfDayContainer { sky = sky, time = 0 } });
                Param(w.elementType, new Garrato.ChemistryEngine.ElementType(null, 0));
            }));
            var music = Assets.Create<RaltadexAudioClip>(null, m => { m.name = musicName; m.clip = AudioClip.Create(musicName, 44100 * 120, 1, 44100, false); });
            // The map's region: its weathers and its playlist (the map's theme, heard again on each later visit).
            map.mapSettings.defaultRegion = Assets.Create<Region>(null, r =>
            {
                Param(r.weathers, new List<Region.WeatherContainer> { new Region.WeatherContainer { weather = weather } });
                Param(r.mainSongs, new List<RaltadexAudioClip> { music });
            });
            map.mapSettings.initialWeather = weather;
            map.mapSettings.initialMusic = music;
            // The baked navmesh: a recast graph over the static layers.
            var navigation = new Pathfinding.AstarData();
            ((Pathfinding.RecastGraph)navigation.AddGraph(typeof(Pathfinding.RecastGraph))).mask = GarratoGame.GetStaticLayers();
            ((GeneratedMapAssets)Assets.Find("generatedassets_" + map.id, typeof(GeneratedMapAssets))).navigationData = new TextAsset(navigation.SerializeGraphs());
            return weather;
        }

        static void Portal(CellData cell, string id, string connected, Vector3 arrival, string mapID)
        {
            var portals = new SubRecordTable<InstanceRecord>("portals");
            portals.AddRecord(id, new PortalRecord
            {
                id = new RecordID(id, "instances", "portals"),
                connectedPortal = new RecordReference(new RecordID(connected, "instances", "portals")),
                transform = new InstanceTransform { position = arrival, rotation = Quaternion.identity, scale = Vector3.one, mapID = mapID },
            });
            var table = cell.recordTable.GetStoredRecordTable();
            if (table.GetAllSubTables() == null) Set(table, "subTables", new List<SubRecordTable<InstanceRecord>>());
            table.GetAllSubTables().Add(portals);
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
