/*
 * Options subpanel for audio, screen, camera, mouse, dialog and retro-effect settings.
 * UpdateVisual copies optionsMenu.currentGameSettings into the controls, turning each stored mixer
 * attenuation (from -80 to 0 dB) into a slider value from 0 to volumeMax. OnModify writes only the
 * four volumes straight into GarratoSettings.currentGameSettings before the base call triggers an
 * instant change, so volume edits reach the live settings before Apply. OnApply writes every
 * control back and sends an analytics design event when the pixel effect changed. BuildResolution,
 * run from OnOpen, refills the resolution dropdown and selects the stored resolution.
 */
using Garrato.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace Garrato.UI {
    public class OptionsGamePanel : OptionsMenuSubpanel {
        [Header("Audio")]
        public Slider masterAudioSlider;
        public Slider musicAudioSlider;
        public Slider ambientAudioSlider;
        public Slider sfxAudioSlider;

        [Header("Screen")]
        public TMP_Dropdown resolutionDropdown;
        public Toggle fullscreenToggle;
        public Toggle vsync;
        public Slider screenBrightness;

        [Header("Other")]
        public Slider fovSlider;
        public Toggle enableKillSlowdown;
        public Toggle enableFovKick;
        public TMP_Dropdown cameraShakeStrength;
        public Slider mouseSensitivity;
        public Slider dialogSpeed;
        public Toggle dialogClick;
        public Toggle militaryTime;
        public Toggle mouseInvertX;
        public Toggle mouseInvertY;
        public TMP_Dropdown pixelEffect;

        /// <summary>
        /// Scale between linear volume (0 to 1) and slider value. With 20, a slider value of 10
        /// means volume 0.5.
        /// </summary>
        public int volumeMax = 20;

        private float saved_audio_master;
        private float saved_audio_ambient;
        private float saved_audio_music;
        private float saved_audio_sfx;

        public override void OnOpen() {
            base.OnOpen();

            BuildResolution();
        }

        public override void UpdateVisual() {
            masterAudioSlider.value = AttenuationToVol(optionsMenu.currentGameSettings.audio_master) * volumeMax;
            ambientAudioSlider.value = AttenuationToVol(optionsMenu.currentGameSettings.audio_ambient) * volumeMax;
            musicAudioSlider.value = AttenuationToVol(optionsMenu.currentGameSettings.audio_music) * volumeMax;
            sfxAudioSlider.value = AttenuationToVol(optionsMenu.currentGameSettings.audio_sfx) * volumeMax;

            //Gameplay
            enableKillSlowdown.isOn = optionsMenu.currentGameSettings.enableKillSlowdown;
            enableFovKick.isOn = optionsMenu.currentGameSettings.enableFovKick;
            // The dropdown index is the enum's numeric value, so option order must match the
            // CameraShakeStrength declaration.
            cameraShakeStrength.value = (int) optionsMenu.currentGameSettings.cameraShakeStrength;
            fovSlider.value = optionsMenu.currentGameSettings.FOV;

            //Mouse
            mouseSensitivity.value = optionsMenu.currentGameSettings.mouseSensitivity;
            dialogSpeed.value = optionsMenu.currentGameSettings.dialogSpeedModifier;
            dialogClick.isOn = optionsMenu.currentGameSettings.dialogClick;
            militaryTime.isOn = optionsMenu.currentGameSettings.militaryTime;

            mouseInvertX.isOn = optionsMenu.currentGameSettings.invertMouseX;
            mouseInvertY.isOn = optionsMenu.currentGameSettings.invertMouseY;

            //Screen
            fullscreenToggle.isOn = optionsMenu.currentGameSettings.enableFullscreen;
            vsync.isOn = optionsMenu.currentGameSettings.enableVsync;
            // Brightness is stored at a tenth of the slider value, and OnApply divides by 10 to
            // reverse this.
            screenBrightness.value = optionsMenu.currentGameSettings.brightness * 10f;

            //Effect
            pixelEffect.value = (int) optionsMenu.currentGameSettings.retroEffect;
        }

        public override void OnModify() {
            // These writes go to GarratoSettings.currentGameSettings itself, not to optionsMenu's
            // field.
            GarratoSettings.currentGameSettings.audio_master = VolToAttenuation(masterAudioSlider.value / volumeMax);
            GarratoSettings.currentGameSettings.audio_ambient = VolToAttenuation(ambientAudioSlider.value / volumeMax);
            GarratoSettings.currentGameSettings.audio_music = VolToAttenuation(musicAudioSlider.value / volumeMax);
            GarratoSettings.currentGameSettings.audio_sfx = VolToAttenuation(sfxAudioSlider.value / volumeMax);

            base.OnModify();
        }

        public override void OnApply() {
            base.OnApply();

            // Captured before the overwrite below so the change check and the analytics event can
            // report the previous value.
            var oldPixelEffectSetting = optionsMenu.currentGameSettings.retroEffect;
            
            optionsMenu.currentGameSettings.audio_master = VolToAttenuation(masterAudioSlider.value / volumeMax);
            optionsMenu.currentGameSettings.audio_ambient = VolToAttenuation(ambientAudioSlider.value / volumeMax);
            optionsMenu.currentGameSettings.audio_music = VolToAttenuation(musicAudioSlider.value / volumeMax);
            optionsMenu.currentGameSettings.audio_sfx = VolToAttenuation(sfxAudioSlider.value / volumeMax);

            // Dropdown position indexes ResolutionIds, so BuildResolution must list Resolutions in
            // the same order as ResolutionIds.
            optionsMenu.currentGameSettings.screenResolutionId = GarratoSettings.ResolutionIds[resolutionDropdown.value];
            optionsMenu.currentGameSettings.enableFullscreen = fullscreenToggle.isOn;
            optionsMenu.currentGameSettings.enableVsync = vsync.isOn;
            optionsMenu.currentGameSettings.brightness = screenBrightness.value / 10f;

            optionsMenu.currentGameSettings.FOV = fovSlider.value;
            optionsMenu.currentGameSettings.cameraShakeStrength = (GameSettings.CameraShakeStrength) cameraShakeStrength.value;
            optionsMenu.currentGameSettings.enableKillSlowdown = enableKillSlowdown.isOn;
            optionsMenu.currentGameSettings.enableFovKick = enableFovKick.isOn;

            optionsMenu.currentGameSettings.mouseSensitivity = mouseSensitivity.value;
            optionsMenu.currentGameSettings.dialogSpeedModifier = dialogSpeed.value;
            optionsMenu.currentGameSettings.dialogClick = dialogClick.isOn;
            optionsMenu.currentGameSettings.militaryTime = militaryTime.isOn;
            optionsMenu.currentGameSettings.invertMouseX = mouseInvertX.isOn;
            optionsMenu.currentGameSettings.invertMouseY = mouseInvertY.isOn;

            optionsMenu.currentGameSettings.retroEffect = (GameSettings.PixelizeEffect) pixelEffect.value;

            if (oldPixelEffectSetting != optionsMenu.currentGameSettings.retroEffect) {
                AnalyticsUtil.SubmitDesignEvent("retromode", optionsMenu.currentGameSettings.retroEffect.ToString(), oldPixelEffectSetting.ToString());
            }
        }
        
        private void BuildResolution() {
            resolutionDropdown.ClearOptions();

            var optionList = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
            int option = 0;
            // IndexOf yields -1 when the stored id is not in ResolutionIds, and that -1 is what
            // gets assigned to the dropdown value.
            int resolutionOption = GarratoSettings.ResolutionIds.IndexOf(optionsMenu.currentGameSettings.screenResolutionId);

            foreach (var resolution in GarratoSettings.Resolutions) {
                TMP_Dropdown.OptionData resolutionOptionData = new TMP_Dropdown.OptionData();
                // Produces labels such as "1920x1080 (60Hz)".
                resolutionOptionData.text = resolution.width.ToString() + "x" + resolution.height.ToString() + " (" + resolution.refreshRate + "Hz)";
                optionList.Add(resolutionOptionData);
                option++;
            }
            
            resolutionDropdown.AddOptions(optionList);
            resolutionDropdown.value = resolutionOption;
        }
        
        /// <summary>
        /// Computes vol = (1 + attenuation / 80)², clamped to 0..1. Examples: -20 dB gives 0.75² =
        /// 0.5625, shown as 11.25 on a 20-step slider; 0 dB gives 1 and -80 dB gives 0.
        /// </summary>
        float AttenuationToVol(float attenuation) {
            float vol = Mathf.Pow(-((attenuation / -80.0f) - 1), 2);

            if (vol < 0) {
                vol = 0;
            }

            if (vol > 1) {
                vol = 1;
            }

            return vol;
        }

        /// <summary>
        /// Inverse of AttenuationToVol: attenuation = (1 - √vol) × -80, so 0.5625 gives (1 - 0.75)
        /// × -80 = -20 dB. The result is clamped to -80..0, so a volume above 1 cannot produce
        /// positive gain.
        /// </summary>
        float VolToAttenuation(float vol) {
            float attenuation = (1f - Mathf.Sqrt(vol)) * -80f;

            if (attenuation > 0) {
                attenuation = 0;
            }
            if (attenuation < -80) {
                attenuation = -80;
            }

            return attenuation;
        }
    }
}
