/*
 * Defines the saved settings model and the static manager that loads, applies and saves it.
 * GameSettings holds player preferences and GraphicSettings holds quality options. GarratoSettings
 * keeps the current instances in static fields, reads game.json and graphics.json from
 * Application.persistentDataPath, and applies the values to screen resolution, vsync,
 * QualitySettings and the active URP asset. Loading starts from a copy of
 * DefaultGameSettingsAsset's defaults, overlays the saved JSON, and then picks either a preset
 * graphics level or the custom graphics file. Every UpdateSettings overload notifies the
 * SettingsChangeAction and InstantChangeAction subscribers afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Garrato.Utility;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering.Universal;

namespace Garrato
{
    [Serializable]
    public class GameSettings
    {
        /// <summary>
        /// Values are fixed explicitly because JsonUtility stores enums as integers in game.json.
        /// Renumbering them would change the meaning of existing saves.
        /// </summary>
        public enum CameraShakeStrength
        {
            High = 0,
            Medium = 1,
            Low = 2,
            None = 3
        }

        public enum PixelizeEffect {  None, Low, High, Extreme };

        public bool enableFullscreen = true;
        public float FOV;
        public int language;
        public string screenResolutionId;
        public bool enableVsync;    
        /// <summary>
        /// -1 means custom graphics read from graphics.json. Any other value is an index into
        /// DefaultGameSettingsAsset's preset levels. UpdateSettings overwrites this field with the
        /// level it applies.
        /// </summary>
        public int currentGraphicsSettingLevel = -1;
        public float gamma;
        public float brightness;
        public float audio_master = 0.9f;
        public float audio_sfx = 1f;
        public float audio_music = 1f;
        public float audio_ambient = 1f;
        public float cameraSmoothing;
        public CameraShakeStrength cameraShakeStrength = CameraShakeStrength.Medium;
        public float mouseSensitivity;
        public bool militaryTime;
        public bool enableKillSlowdown = true;

        public bool enableFovKick = true;

        /// <summary>
        /// When not null, it is handed to InputManager.OverrideMappings by the full UpdateSettings
        /// overload.
        /// </summary>
        public List<InputMappingSetting> inputMappings;
        public bool invertMouseX = false;
        public bool invertMouseY = false;

        public bool dialogClick = true;
        public float dialogSpeedModifier = 1f;

        public PixelizeEffect retroEffect;

        /// <summary>
        /// Makes an Odin serialization copy, so that JSON overwrites and later edits change the
        /// copy rather than the default settings held by DefaultGameSettingsAsset.
        /// </summary>
        public GameSettings Copy()
        {
            return (GameSettings)Sirenix.Serialization.SerializationUtility.CreateCopy(this);
        }
    }

    [Serializable]
    public class GraphicSettings
    {
        public enum AmbientOcclusion { Ultra, Fancy, Normal, Simple, None }
        public enum SunShaftsQuality { Fancy, Normal, Simple, None }
        public enum WaterQuality { High, Low }
        public enum FoliageShadows { Fancy, Normal, None }
        /// <summary>
        /// Also serves as the lookup key for AdvancedGraphicsOptions' foliage shadow and NGSS
        /// lists, and selects the branch in UpdateURPQualitySettings.
        /// </summary>
        public enum ShadowQuality { Ultra, Fancy, Normal, Simple, None }
        public enum AntialiasingMode { SMAA, FXAA, None }

        [Header("Post Processing")]
        public AntialiasingMode antialiasingMode;
        public AmbientOcclusion ambientOcclusion;
        public SunShaftsQuality sunShaftQuality;

        public bool motionBlur;
        public bool bloom;

        // Shadows
        public bool superDistantShadows = true;
        /// <summary>
        /// Used as-is for Ultra and Fancy shadows. For Normal and Simple it is clamped to the caps
        /// in AdvancedGraphicsOptions.
        /// </summary>
        public float shadowDistance = 150;
        [Header("Shadows")]
        public ShadowQuality shadowQuality;
        public FoliageShadows foliageShadows;

        // Rendering
        [Header("Rendering")]
        public float foliageDistanceMultiplier = 1;
        /// <summary>
        /// Copied to QualitySettings.lodBias whenever UpdateURPQualitySettings runs.
        /// </summary>
        public float lodBias = 2;
        public float lightDistance = 1f;
        public bool clouds = true;

        // World
        [Header("World")]
        public float distantTerrainDistance;
        public float distantTerrainObjectDistance;
        public float renderDistance;
        public WaterQuality waterQuality;

        public bool terrainCastShadows;
        public bool terrainGrassShadows;

        // TERRAIN
        [Header("Terrain")]
        public int heightmapMaximumLOD = 1;
        public float terrainGrassDistanceMultiplier = 1;

        // Other
        [Header("Other")]
        public SkinWeights skinWeights = SkinWeights.FourBones;
        /// <summary>
        /// Copied to QualitySettings together with skinWeights in UpdateURPQualitySettings.
        /// </summary>
        public int maxQueuedFrames = 3;

        // Helper
        public float GetDistantTerrainDistance()
        {
            return distantTerrainDistance;
        }

        /// <summary>
        /// Only exactly 0 turns distant terrain off. Any other value, including a negative one,
        /// counts as enabled.
        /// </summary>
        public bool GetEnableDistantTerrain()
        {
            if (distantTerrainDistance == 0) return false;
            return true;
        }

        public bool GetEnableAmbientOcclusion()
        {
            if (ambientOcclusion != GraphicSettings.AmbientOcclusion.None) return true;
            return false;
        }

        public bool GetEnableSunShafts()
        {
            if (sunShaftQuality != GraphicSettings.SunShaftsQuality.None) return true;
            return false;
        }    
    }

    [Serializable]
    [ScanClassForReload]
    public class GarratoSettings
    {
        [ClearOnReload]
        public static UniversalRenderPipelineAsset instancedURPAsset;

        [ClearOnReload]
        public static GraphicSettings currentGraphicsSettings;

        [ClearOnReload]
        public static GameSettings currentGameSettings;

        [ClearOnReload]
        public static AdvancedGraphicsOptions advancedGraphicSettings;

        /// <summary>
        /// Filled once from Screen.resolutions and then never refreshed. ResolutionIds is built
        /// from it, so the indexes of the two lists line up.
        /// </summary>
        [ClearOnReload]
        private static List<Resolution> resolutions;

        [ClearOnReload]
        static event Action SettingsChangeAction;

        [ClearOnReload]
        static event Action InstantChangeAction;

        [ClearOnReload]
        private static List<string> resolutionIds;

        /// <summary>
        /// Built lazily in the same order as Resolutions, using the format "width height
        /// refreshRate", for example "1920 1080 60". This lets UpdateSettings turn an IndexOf
        /// result straight into a Resolutions entry.
        /// </summary>
        public static List<string> ResolutionIds
        {
            get
            {
                if (resolutionIds == null)
                {
                    resolutionIds = new List<string>();
                    foreach (var item in Resolutions)
                    {
                        resolutionIds.Add(item.width.ToString() + " " + item.height.ToString() + " " + item.refreshRate);
                    }
                }
                return resolutionIds;
            }
        }

        /// <summary>
        /// The list is copied on first access, so later changes to Screen.resolutions, such as
        /// after a display change, are not seen.
        /// </summary>
        public static List<Resolution> Resolutions
        {
            get
            {
                if (resolutions == null)
                {
                    resolutions = new List<Resolution>();
                    foreach (var item in Screen.resolutions)
                    {
                        resolutions.Add(item);
                    }
                }

                return resolutions;
            }
        }

        /// <summary>
        /// An empty saved id takes the current screen resolution. A non-empty id is replaced only
        /// when the current screen resolution is missing from ResolutionIds. Otherwise the saved id
        /// is kept even if it is not in the list, and UpdateSettings then falls back to the current
        /// resolution.
        /// </summary>
        public static void InitializeScreenResolution(GameSettings gameSettings)
        {
            Resolution res = Screen.currentResolution;

            string currentResId = res.width.ToString() + " " + res.height.ToString() + " " + res.refreshRate;

            if (string.IsNullOrEmpty(gameSettings.screenResolutionId))
            {
                gameSettings.screenResolutionId = currentResId;
            }
            else
            {
                if (!ResolutionIds.Contains(currentResId))
                {
                    gameSettings.screenResolutionId = currentResId;
                }
            }
        }

        public static void LoadAllSettingsFromFile()
        {
            // Must be assigned before any UpdateSettings call, because UpdateURPQualitySettings
            // reads cascade splits and shadow caps from it.
            advancedGraphicSettings = DefaultGameSettingsAsset.Instance.advancedGraphicOptions;
                    
            GameSettings defaultSettings = DefaultGameSettingsAsset.Instance.defaultGameSettings;

            string gamePath = Application.persistentDataPath + "/game.json";
            // First run: defaults are applied with preset level 0, and nothing is written to disk
            // here.
            if (!File.Exists(gamePath))
            {
                GameSettings copySettings = defaultSettings.Copy();
                InitializeScreenResolution(copySettings);

                UpdateSettings(copySettings, DefaultGameSettingsAsset.Instance.InstantiateGraphicsSettingsLevel(0), 0);
            }
            else
            {
                string contents = File.ReadAllText(gamePath);

                GameSettings gameSettings = defaultSettings.Copy();

                // FromJsonOverwrite replaces only fields present in the file, so fields missing
                // from an older save keep their default values.
                JsonUtility.FromJsonOverwrite(contents, gameSettings);
                InitializeScreenResolution(gameSettings);

                int graphicLevel = gameSettings.currentGraphicsSettingLevel;

                // A valid preset index loads that preset and ignores graphics.json. For example,
                // with 4 levels, level 2 loads preset 2, while 7 or -1 falls through to the custom
                // path.
                if (graphicLevel != -1 && graphicLevel < DefaultGameSettingsAsset.Instance.GraphicSettingsLevelCount())
                {
                    var graph = DefaultGameSettingsAsset.Instance.InstantiateGraphicsSettingsLevel(graphicLevel);

                    UpdateSettings(gameSettings, graph, graphicLevel);
                }
                else
                {
                    string graphicsPath = Application.persistentDataPath + "/graphics.json";

                    // Custom level but no graphics file: preset 0 is used and the level becomes 0.
                    if (!File.Exists(graphicsPath))
                    {
                        UpdateSettings(gameSettings, DefaultGameSettingsAsset.Instance.InstantiateGraphicsSettingsLevel(0), 0);
                    }
                    else
                    {
                        string graphicsContent = File.ReadAllText(graphicsPath);

                        GraphicSettings graphicsSettings = (GraphicSettings)JsonUtility.FromJson(graphicsContent, typeof(GraphicSettings));

                        // Custom settings loaded from file keep level -1, so they are still
                        // treated as custom after loading.
                        UpdateSettings(gameSettings, graphicsSettings, -1);
                    }
                }
            }
        }

        public static void SaveGraphicSettings()
        {
            // Only custom graphics (level -1) are written. Presets are rebuilt from their index on
            // load.
            if (currentGameSettings.currentGraphicsSettingLevel != -1) return;

            var path = Application.persistentDataPath + "/graphics.json";
            var content = JsonUtility.ToJson(currentGraphicsSettings, true);

            File.WriteAllText(path, content);
        }

        public static void SaveGameSettings()
        {
            // Writes the whole current GameSettings as indented JSON, replacing any existing
            // game.json.
            var path = Application.persistentDataPath + "/game.json";
            var content = JsonUtility.ToJson(currentGameSettings, true);

            File.WriteAllText(path, content);
        }

        /// <summary>
        /// Full apply, in order: normalize the level, override input mappings, store both settings
        /// objects, push quality to URP, notify subscribers, then change resolution, fullscreen,
        /// vsync and frame rate. Subscribers therefore run before the screen resolution changes.
        /// </summary>
        public static void UpdateSettings(GameSettings gameSettings, GraphicSettings graphicSettings, int level)
        {
            // An index at or beyond the preset count becomes -1, so the graphics are treated and
            // saved as custom. Negative values are left unchanged.
            if (level >= DefaultGameSettingsAsset.Instance.GraphicSettingsLevelCount())
            {
                level = -1;
            }

            if (gameSettings.inputMappings != null)
            {
                InputManager.OverrideMappings(gameSettings.inputMappings);
            }

            currentGameSettings = gameSettings;
            currentGameSettings.currentGraphicsSettingLevel = level;

            currentGraphicsSettings = graphicSettings;

            UpdateURPQualitySettings();

            RunOnSettingsChange();

            Resolution newRes = Screen.currentResolution;
            // When the saved id is not found, IndexOf returns -1 and the current screen resolution
            // is kept.
            int resIndex = ResolutionIds.IndexOf(currentGameSettings.screenResolutionId);

            if (resIndex != -1)
            {
                newRes = Resolutions[resIndex];
            }

            FullScreenMode fullscreenMode = currentGameSettings.enableFullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;

            // Only width and height are applied. The refresh rate part of the id is used only for
            // matching.
            Screen.SetResolution(newRes.width, newRes.height, fullscreenMode);

            if (currentGameSettings.enableVsync)
            {
                QualitySettings.vSyncCount = 1;
            } else
            {
                QualitySettings.vSyncCount = 0;
            }


            // -1 tells Unity to use the platform's default frame rate instead of a fixed cap.
            Application.targetFrameRate = -1;
        }

        /// <summary>
        /// Graphics-only apply. It needs currentGameSettings to have been set by a full
        /// UpdateSettings first. It does not range-check the level and does not touch the screen,
        /// vsync or input mappings.
        /// </summary>
        public static void UpdateSettings(GraphicSettings graphicSettings, int level)
        {
            currentGameSettings.currentGraphicsSettingLevel = level;

            currentGraphicsSettings = graphicSettings;

            UpdateURPQualitySettings();

            RunOnSettingsChange();
        }

        /// <summary>
        /// Game-only apply. It skips input mappings, URP quality, resolution and fullscreen, and
        /// only refreshes vsync after notifying subscribers. The graphics level is taken as stored
        /// in the new object.
        /// </summary>
        public static void UpdateSettings(GameSettings gameSettings)
        {
            currentGameSettings = gameSettings;

            RunOnSettingsChange();

            if (currentGameSettings.enableVsync)
            {
                QualitySettings.vSyncCount = 1;
            }
            else
            {
                QualitySettings.vSyncCount = 0;
            }
        }

        /// <summary>
        /// Pushes the current graphics choice into the active URP asset by writing its private
        /// fields through reflection. The field names used here must match the URP version in use.
        /// It then copies a few QualitySettings values.
        /// </summary>
        public static void UpdateURPQualitySettings()
        {
            if (instancedURPAsset == null)
            {
                // The render pipeline asset is fetched once and cached in a static field until it
                // is cleared.
                instancedURPAsset = (UniversalRenderPipelineAsset)UnityEngine.Rendering.GraphicsSettings.renderPipelineAsset;
            }

            BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance;

            FieldInfo mainLightShadowmapField = instancedURPAsset.GetType().GetField("m_MainLightShadowmapResolution", bindingFlags);
            FieldInfo addLightShadowmapField = instancedURPAsset.GetType().GetField("m_AdditionalLightsShadowmapResolution", bindingFlags);
            FieldInfo shadowDistanceField = instancedURPAsset.GetType().GetField("m_ShadowDistance", bindingFlags);
            FieldInfo cascade2SplitField = instancedURPAsset.GetType().GetField("m_Cascade2Split", bindingFlags);
            FieldInfo cascade4SplitField = instancedURPAsset.GetType().GetField("m_Cascade4Split", bindingFlags);
            FieldInfo shadowCascadesField = instancedURPAsset.GetType().GetField("m_ShadowCascades", bindingFlags);

            FieldInfo mainLightShadowEnabled = instancedURPAsset.GetType().GetField("m_MainLightShadowsSupported", bindingFlags);
            FieldInfo addLightShadowEnabled = instancedURPAsset.GetType().GetField("m_AdditionalLightShadowsSupported", bindingFlags);

            GraphicSettings.ShadowQuality shadowQuality = currentGraphicsSettings.shadowQuality;

            cascade2SplitField.SetValue(instancedURPAsset, advancedGraphicSettings.shadowCascade2Split);
            cascade4SplitField.SetValue(instancedURPAsset, advancedGraphicSettings.shadowCascade4Split);

            // Shadow map sizes per quality, main/additional: Ultra 4096/1024 with four cascades,
            // Fancy 1024/512 with four, Normal 1024/512 with two, Simple 512/256 with two. The
            // branches are independent ifs, but only one can match.
            if (shadowQuality == GraphicSettings.ShadowQuality.Ultra)
            {
                mainLightShadowEnabled.SetValue(instancedURPAsset, true);
                addLightShadowEnabled.SetValue(instancedURPAsset, true);
                mainLightShadowmapField.SetValue(instancedURPAsset, 4096);
                addLightShadowmapField.SetValue(instancedURPAsset, 1024);
                shadowDistanceField.SetValue(instancedURPAsset, currentGraphicsSettings.shadowDistance);
                shadowCascadesField.SetValue(instancedURPAsset, ShadowCascadesOption.FourCascades);
            }
            if (shadowQuality == GraphicSettings.ShadowQuality.Fancy)
            {
                mainLightShadowEnabled.SetValue(instancedURPAsset, true);
                addLightShadowEnabled.SetValue(instancedURPAsset, true);
                mainLightShadowmapField.SetValue(instancedURPAsset, 1024);
                addLightShadowmapField.SetValue(instancedURPAsset, 512);
                shadowDistanceField.SetValue(instancedURPAsset, currentGraphicsSettings.shadowDistance);
                shadowCascadesField.SetValue(instancedURPAsset, ShadowCascadesOption.FourCascades);
            }
            if (shadowQuality == GraphicSettings.ShadowQuality.Normal)
            {
                mainLightShadowEnabled.SetValue(instancedURPAsset, true);
                addLightShadowEnabled.SetValue(instancedURPAsset, true);
                mainLightShadowmapField.SetValue(instancedURPAsset, 1024);
                addLightShadowmapField.SetValue(instancedURPAsset, 512);
                // Example: shadowDistance 150 with normalMaxShadowDistance 45 writes 45. A
                // negative distance is raised to 0.
                shadowDistanceField.SetValue(instancedURPAsset, Mathf.Clamp(currentGraphicsSettings.shadowDistance, 0, advancedGraphicSettings.normalMaxShadowDistance));
                shadowCascadesField.SetValue(instancedURPAsset, ShadowCascadesOption.TwoCascades);
            }
            if (shadowQuality == GraphicSettings.ShadowQuality.Simple)
            {
                mainLightShadowEnabled.SetValue(instancedURPAsset, true);
                addLightShadowEnabled.SetValue(instancedURPAsset, true);
                mainLightShadowmapField.SetValue(instancedURPAsset, 512);
                addLightShadowmapField.SetValue(instancedURPAsset, 256);
                shadowDistanceField.SetValue(instancedURPAsset, Mathf.Clamp(currentGraphicsSettings.shadowDistance, 0, advancedGraphicSettings.simpleMaxShadowDistance));
                shadowCascadesField.SetValue(instancedURPAsset, ShadowCascadesOption.TwoCascades);
            }
            if (shadowQuality == GraphicSettings.ShadowQuality.None)
            {
                // None only turns shadow support off. Resolution, distance and cascade fields keep
                // whatever the previous quality wrote.
                mainLightShadowEnabled.SetValue(instancedURPAsset, false);
                addLightShadowEnabled.SetValue(instancedURPAsset, false);
            }

            QualitySettings.maxQueuedFrames = currentGraphicsSettings.maxQueuedFrames;
            QualitySettings.skinWeights = currentGraphicsSettings.skinWeights;
            QualitySettings.lodBias = currentGraphicsSettings.lodBias;

            // Texture streaming is switched on and the full texture resolution is set on every
            // call, whatever the graphics settings.
            QualitySettings.streamingMipmapsActive = true;
            QualitySettings.masterTextureLimit = 0;
        }

        /// <summary>
        /// Outside play mode this returns null and subscribes nothing. The action is not removed
        /// first, so registering the same delegate twice makes it run twice. The action is returned
        /// so callers can keep it for RemoveFromSettingsChange.
        /// </summary>
        public static Action AddToSettingsChange(Action action, bool runNow = true)
        {
            if (!Application.isPlaying) return null;

            SettingsChangeAction += action;

            if (runNow)
            {
                action.Invoke();
            }

            return action;
        }

        public static Action AddToSettingsInstantChange(Action action, bool runNow = true)
        {
            if (!Application.isPlaying) return null;

            // Removing before adding keeps a delegate from being subscribed twice to the instant
            // list.
            InstantChangeAction -= action;
            InstantChangeAction += action;

            if (runNow)
            {
                action.Invoke();
            }

            return action;
        }

        public static void RemoveFromInstantChange(Action action)
        {
            InstantChangeAction -= action;
        }

        public static void RemoveFromSettingsChange(Action action)
        {
            SettingsChangeAction -= action;
        }

        /// <summary>
        /// Fires only the instant listeners. SettingsChangeAction subscribers are not called.
        /// </summary>
        public static void TriggerInstantChange()
        {
            if (InstantChangeAction != null)
            {
                InstantChangeAction.Invoke();
            }
        }

        /// <summary>
        /// Settings listeners run first, then instant listeners. A delegate registered on both
        /// lists runs twice.
        /// </summary>
        public static void RunOnSettingsChange()
        {
            if (SettingsChangeAction != null)
            {
                SettingsChangeAction.Invoke();
            }

            if (InstantChangeAction != null)
            {
                InstantChangeAction.Invoke();
            }
        }
    }
}
