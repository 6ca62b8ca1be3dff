/*
 * Options subpanel for resolution, fullscreen, vsync, gamma and brightness. OnOpen rebuilds the
 * resolution list from GarratoSettings.Resolutions and selects the index of the stored resolution
 * id. UpdateVisual sets the other controls from optionsMenu.currentGameSettings. OnApply writes
 * all of them back, scaling gamma by 20 and brightness by 10 on the way in and out.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI {
    public class OptionsScreenPanel : OptionsMenuSubpanel {
        [Header("Reference")]
        public TMP_Dropdown resolutionDropdown;
        public Toggle fullscreenToggle;
        public Toggle vsync;
        public Slider screenGamma;
        public Slider screenBrightness;

        public override void OnOpen() {
            base.OnOpen();

            BuildResolution();
        }

        public override void OnModify() {
            base.OnModify();
        }

        public override void OnCancel() {
            
        }

        public override void OnApply() {
            base.OnApply();

            // The dropdown index maps into ResolutionIds, so Resolutions and ResolutionIds must be
            // in the same order.
            optionsMenu.currentGameSettings.screenResolutionId = GarratoSettings.ResolutionIds[resolutionDropdown.value];
            optionsMenu.currentGameSettings.enableFullscreen = fullscreenToggle.isOn;
            optionsMenu.currentGameSettings.enableVsync = vsync.isOn;

            // Example: a gamma slider value of 22 stores 1.1, and a brightness slider value of 10
            // stores 1.
            optionsMenu.currentGameSettings.gamma = screenGamma.value / 20f;
            optionsMenu.currentGameSettings.brightness = screenBrightness.value / 10f;
        }

        private void BuildResolution() {
            resolutionDropdown.ClearOptions();

            var optionList = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
            int option = 0;
            // IndexOf yields -1 when the stored id is not found, and that -1 is assigned to the
            // dropdown value.
            int resolutionOption = GarratoSettings.ResolutionIds.IndexOf(optionsMenu.currentGameSettings.screenResolutionId);

            foreach (var resolution in GarratoSettings.Resolutions) {
                TMP_Dropdown.OptionData resolutionOptionData = new TMP_Dropdown.OptionData();
                resolutionOptionData.text = resolution.width.ToString() + "x" + resolution.height.ToString() + " (" + resolution.refreshRate + "Hz)";
                optionList.Add(resolutionOptionData);
                option++;
            }
            
            resolutionDropdown.AddOptions(optionList);
            resolutionDropdown.value = resolutionOption;
        }

        public override void UpdateVisual() {
            fullscreenToggle.isOn = optionsMenu.currentGameSettings.enableFullscreen;
            vsync.isOn = optionsMenu.currentGameSettings.enableVsync;

            screenGamma.value = optionsMenu.currentGameSettings.gamma * 20f;
            screenBrightness.value = optionsMenu.currentGameSettings.brightness * 10f;
        }
    }
}
