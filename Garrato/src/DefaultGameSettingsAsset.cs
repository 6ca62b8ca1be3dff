/*
 * Holds default game, graphics and audio settings as a ScriptableObject. It is loaded from the
 * Resources path "default-settings" the first time Instance is read and cached after that. The
 * three graphics methods index the same selectableGraphicSettings list, so valid indices run from
 * 0 to GraphicSettingsLevelCount() - 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Single/Game Settings Asset")]
    [ScanClassForReload]
    public class DefaultGameSettingsAsset : ScriptableObject
    {
        [ClearOnReload]
        static DefaultGameSettingsAsset instance;

        public static DefaultGameSettingsAsset Instance
        {
            get
            {
                // If the load finds nothing, instance stays null and the load is tried again on
                // the next access.
                if (instance == null)
                {
                    instance = Resources.Load<DefaultGameSettingsAsset>("default-settings");
                }

                return instance;
            }
        }

        [Header("Game Settings")]
        [SerializeField] List<GraphicSettingsLevel> selectableGraphicSettings;
        public GameSettings defaultGameSettings;
        public AdvancedGraphicsOptions advancedGraphicOptions;

        [Header("Audio")]
        public AudioMixer mixer;
        public List<AudioMixerGroupSelection> mixerGroups;
        public AudioRolloffMode defaultSoundRolloffMode;
        public float defaultSoundMinDistance = 1;
        public float defaultSoundMaxDistance = 500;

        [System.Serializable]
        public class AudioMixerGroupSelection
        {
            public AudioMixerGroup group;
            public MixerGroup type;
            public float volumeMultiplier = 1;
        }

        public GraphicSettings InstantiateGraphicsSettingsLevel(int index)
        {
            // Instantiate clones the level asset, so changes to the returned settings leave the
            // stored asset as it was.
            return Instantiate(selectableGraphicSettings[index]).graphicSettings;
        }

        public string GraphicsSettingID(int index)
        {
            return selectableGraphicSettings[index].settingName;
        }

        public int GraphicSettingsLevelCount()
        {
            return selectableGraphicSettings.Count;
        }
    }
}
