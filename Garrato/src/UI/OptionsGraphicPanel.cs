/*
 * Options subpanel for graphics quality. Its level dropdown lists each preset from
 * DefaultGameSettingsAsset plus a final "Custom" entry. Picking a preset loads a fresh copy into
 * optionsMenu.currentGraphicSettings and redraws the controls under isModifyingVisual. Editing an
 * individual control, through OnGraphicOptionsModify, moves the dropdown to Custom. OnApply either
 * hands the chosen preset to GarratoSettings or, for Custom, writes every control into the current
 * graphic settings, converting slider units with the multiplier fields that UpdateVisual divides
 * back out. OnModify disables the shadow sub-options while shadow quality is None.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Garrato.UI {
    public class OptionsGraphicPanel : OptionsMenuSubpanel {
        [Header("Reference")]
        public TMP_Dropdown graphicsLevelDropdown;
        [Header("Multipliers")]
        public float foliageDistanceDivider = 10f;
        public float renderDistanceMultiplier = 100f;
        public float lightDistanceMultiplier = 10f;
        public float distantObjectDistanceMultiplier = 100f;

        [Header("Shadows")]
        public TMP_Dropdown lightQuality;
        public TMP_Dropdown shadowQuality;
        public UnityEngine.UI.Slider shadowDistance;
        public TMP_Dropdown foliageShadows;
        public UnityEngine.UI.Toggle terrainShadows;
        public UnityEngine.UI.Toggle grassShadows;

        [Header("Distance")]
        public UnityEngine.UI.Slider renderDistance;
        public UnityEngine.UI.Slider distanceTerrain;
        public UnityEngine.UI.Slider distanceTerrainObject;
        public UnityEngine.UI.Slider foliageDistance;
        public UnityEngine.UI.Slider grassDistance;
        public UnityEngine.UI.Slider lodDistance;
        public UnityEngine.UI.Slider lightDistance;

        [Header("Effects")]
        public TMP_Dropdown antialiasingMode;
        public TMP_Dropdown ambientOcclusion;
        public UnityEngine.UI.Toggle motionBlur;
        public UnityEngine.UI.Toggle bloom;
        public TMP_Dropdown sunShafts;
        public UnityEngine.UI.Toggle clouds;
        public UnityEngine.UI.Toggle superDistantShadows;
        public TMP_Dropdown maxQueuedFrames;
        public TMP_Dropdown waterQuality;

        public override void OnOpen() {
            // Rebuilt on every open so the selection follows the stored
            // currentGraphicsSettingLevel.
            BuildGraphicLevelDropdown();

            base.OnOpen();
        }

        public override void OnModify() {
            // Compares a dropdown index with an enum value, so option order must match the
            // ShadowQuality declaration.
            if (shadowQuality.value == (int) GraphicSettings.ShadowQuality.None) {
                shadowDistance.interactable = false;
                foliageShadows.interactable = false;
                terrainShadows.interactable = false;
                grassShadows.interactable = false;
            }
            else {
                shadowDistance.interactable = true;
                foliageShadows.interactable = true;
                terrainShadows.interactable = true;
                grassShadows.interactable = true;
            }

            base.OnModify();
        }

        public void OnGraphicOptionsModify() {
            // Skips programmatic redraws so that UpdateVisual after a preset pick does not
            // immediately turn the choice into Custom.
            if (optionsMenu.isModifyingVisual)
                return;
            
            // The last option is always Custom, because BuildGraphicLevelDropdown appends it after
            // every preset.
            graphicsLevelDropdown.value = (graphicsLevelDropdown.options.Count - 1);
        }

        public override void OnCancel() {
            
        }

        public override void OnApply() {
            base.OnApply();

            int newGraphicsLevel = graphicsLevelDropdown.value;
            // An index of Count - 1 means Custom; any lower index is a preset level number.
            if (newGraphicsLevel != graphicsLevelDropdown.options.Count - 1) {
                // Preset path: a fresh instance of the level is passed to GarratoSettings together
                // with the level number, and no control values are read.
                GarratoSettings.UpdateSettings(DefaultGameSettingsAsset.Instance.InstantiateGraphicsSettingsLevel(newGraphicsLevel), newGraphicsLevel);
            }
            else {
                // Custom path: this mutates the object that optionsMenu later passes to
                // GarratoSettings.UpdateSettings after every opened panel has applied.
                var g = optionsMenu.currentGraphicSettings;
                g.lodBias = lodDistance.value;

                g.shadowQuality = (GraphicSettings.ShadowQuality) shadowQuality.value;
                g.shadowDistance = shadowDistance.value;
                g.foliageShadows = (GraphicSettings.FoliageShadows) foliageShadows.value;
                g.distantTerrainDistance = distanceTerrain.value;
                // Example: slider value 3 with multiplier 100 stores 300.
                g.distantTerrainObjectDistance = distanceTerrainObject.value * distantObjectDistanceMultiplier;

                g.antialiasingMode = (GraphicSettings.AntialiasingMode) antialiasingMode.value;
                g.ambientOcclusion = (GraphicSettings.AmbientOcclusion) ambientOcclusion.value;
                g.sunShaftQuality = (GraphicSettings.SunShaftsQuality) sunShafts.value;

                g.terrainCastShadows = terrainShadows.isOn;
                g.terrainGrassShadows = grassShadows.isOn;
                g.terrainGrassDistanceMultiplier = grassDistance.value;

                // This one divides rather than multiplies: slider value 15 with divider 10 stores
                // 1.5.
                g.foliageDistanceMultiplier = foliageDistance.value / foliageDistanceDivider;
                g.renderDistance = renderDistance.value * renderDistanceMultiplier;
                g.lightDistance = lightDistance.value * lightDistanceMultiplier;

                g.motionBlur = motionBlur.isOn;
                g.bloom = bloom.isOn;
                g.clouds = clouds.isOn;
                g.superDistantShadows = superDistantShadows.isOn;

                // Dropdown index 0 stands for one queued frame, and UpdateVisual subtracts 1 to
                // map back.
                g.maxQueuedFrames = maxQueuedFrames.value + 1;
                g.waterQuality = (GraphicSettings.WaterQuality) waterQuality.value;
            }
        }

        /// <summary>
        /// A preset pick replaces currentGraphicSettings and redraws the controls with
        /// isModifyingVisual set, so their change events are ignored. Picking Custom keeps the
        /// current values. The level is stored either way, as Count - 1 for Custom, and
        /// OnModifyNoRedraw only enables Apply and Cancel without calling any panel's OnModify.
        /// </summary>
        public void OnGraphicLevelChange() {
            int newGraphicsLevel = graphicsLevelDropdown.value;
            if (newGraphicsLevel != graphicsLevelDropdown.options.Count - 1) {
                optionsMenu.currentGraphicSettings = DefaultGameSettingsAsset.Instance.InstantiateGraphicsSettingsLevel(newGraphicsLevel);
                optionsMenu.isModifyingVisual = true;
                UpdateVisual();
                optionsMenu.isModifyingVisual = false;
            }

            optionsMenu.currentGameSettings.currentGraphicsSettingLevel = newGraphicsLevel;
            optionsMenu.OnModifyNoRedraw();
        }

        public override void UpdateVisual() {
            var g = optionsMenu.currentGraphicSettings;

            //Shadows
            shadowQuality.value = (int) g.shadowQuality;
            shadowDistance.value = g.shadowDistance;
            foliageShadows.value = (int) g.foliageShadows;

            //Distance
            distanceTerrain.value = g.distantTerrainDistance;
            // Reverses the multiplication in OnApply.
            distanceTerrainObject.value = g.distantTerrainObjectDistance / distantObjectDistanceMultiplier;

            //Effects
            antialiasingMode.value = (int) g.antialiasingMode;
            ambientOcclusion.value = (int) g.ambientOcclusion;
            sunShafts.value = (int) g.sunShaftQuality;

            terrainShadows.isOn = g.terrainCastShadows;
            grassShadows.isOn = g.terrainGrassShadows;
            foliageDistance.value = g.foliageDistanceMultiplier * foliageDistanceDivider;
            grassDistance.value = g.terrainGrassDistanceMultiplier;
            lodDistance.value = g.lodBias;

            renderDistance.value = (g.renderDistance / renderDistanceMultiplier);
            lightDistance.value = (g.lightDistance / lightDistanceMultiplier);
            
            motionBlur.isOn = g.motionBlur;
            bloom.isOn = g.bloom;
            clouds.isOn = g.clouds;
            superDistantShadows.isOn = g.superDistantShadows;

            maxQueuedFrames.value = g.maxQueuedFrames - 1;
            waterQuality.value = (int) g.waterQuality;
        }

        private void BuildGraphicLevelDropdown() {
            // The flag stays set through the whole rebuild, so the option and value changes below
            // are not treated as user edits.
            optionsMenu.isModifyingVisual = true;

            graphicsLevelDropdown.ClearOptions();
            var optionList = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < DefaultGameSettingsAsset.Instance.GraphicSettingsLevelCount(); i++) {
                TMP_Dropdown.OptionData graphicsOption = new TMP_Dropdown.OptionData();
                graphicsOption.text = DefaultGameSettingsAsset.Instance.GraphicsSettingID(i);
                optionList.Add(graphicsOption);
            }
            var customOption = new TMP_Dropdown.OptionData();
            customOption.text = "Custom";
            optionList.Add(customOption);
            graphicsLevelDropdown.AddOptions(optionList);

            // A stored level of -1 also selects Custom.
            if (optionsMenu.currentGameSettings.currentGraphicsSettingLevel == -1)
                graphicsLevelDropdown.value = graphicsLevelDropdown.options.Count - 1;
            else
                graphicsLevelDropdown.value = optionsMenu.currentGameSettings.currentGraphicsSettingLevel;

            optionsMenu.isModifyingVisual = false;
        }
    }
}
