// Stand-in for the Unity player's content: the game's scenes and Resources assets, made with the fields the editor would set.
using System;
using System.Collections.Generic;
using Garrato;
using Garrato.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Garrato.Player
{
    public static class GameContent
    {
        public const int BootIndex = 0, MainMenuIndex = 1, WorldIndex = 2;

        // Registers the scenes and assets, then loads the boot scene (build index 0) as the player does.
        public static void Start(string persistentDataPath)
        {
            PlayerLoop.Reset();
            Assets.Clear();
            App.persistentDataPath = persistentDataPath;
            Scenes.Clear();
            Scenes.Register("Boot", BootIndex, BuildBoot);
            Scenes.Register("MainMenu", MainMenuIndex, BuildMainMenu);
            Scenes.Register("world_Garrato", WorldIndex, BuildWorld);
            AddAssets();
            UnityEngine.SceneManagement.SceneManager.LoadScene(BootIndex);
            Scenes.ProcessPending();
        }

        // ---- scenes ----

        static void BuildBoot()
        {
            var boot = new GameObject("Boot").AddComponent<Boot>();
            boot.sceneIndex = MainMenuIndex;
            boot.loadingBarRoot = new GameObject("LoadingBar", typeof(RectTransform));
            boot.loadingBar = boot.loadingBarRoot.AddComponent<Image>();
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
            menu.fastPlayButton = Button(menu.gameObject, "FastPlay", menu.OnFastPlay);
            Button(menu.gameObject, "Quit", menu.Quit);
            manager.fastPlayLayer = Child<LayerUI>(gui, "FastPlayLayer");

            manager.loadScreen = LoadScreen(gui);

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
        }

        // ---- assets ----

        static void AddAssets()
        {
            // Project settings: the render pipeline is URP.
            UnityEngine.Rendering.GraphicsSettings.renderPipelineAsset = ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset>();
            var level = Assets.Create<GraphicSettingsLevel>(null, l => l.settingName = "Default");
            Assets.Create<DefaultGameSettingsAsset>("default-settings", d =>
            {
                Set(d, "selectableGraphicSettings", new List<GraphicSettingsLevel> { level });
                d.advancedGraphicOptions = Assets.Create<AdvancedGraphicsOptions>(null, null);
            });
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

        // Sets a private [SerializeField] field, as the editor does.
        static void Set(object target, string field, object value)
        {
            var f = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            if (f == null) throw new MissingFieldException(target.GetType().Name, field);
            f.SetValue(target, value);
        }
    }
}
