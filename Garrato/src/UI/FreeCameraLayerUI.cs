/*
 * Runs a photo-mode camera layer: every frame UpdateEffectsInterface copies the UI controls into
 * the URP overrides on this object's Volume (depth of field, color adjustments, vignette, color
 * lookup), into the current camera's field of view, smoothing and fly speed, and into the player
 * avatar's visibility, pose and expression. OnOpen must run first, because it fetches the Volume
 * overrides, the auto-focuser and the emote player that the other methods use. It then resets the
 * controls on the first open or reapplies the remembered choices on later opens. Without debug
 * tools, Update keeps the camera near the player's eyes, and OnClose restores the player's
 * visibility, emote and expression.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using TMPro;
using Garrato.Utility;
using Garrato.Animation;
using Garrato.Avatar;

namespace Garrato.UI
{
	public class FreeCameraLayerUI : LayerUI
	{
		/// <summary>
		/// Input names passed to InputManager.GetKeyDown in Update: the first flips the cinematic
		/// panel (debug builds only) and the second flips the effects panel.
		/// </summary>
		private const string ToggleCinematicInput = "favoriteMenu";
		private const string ToggleEffectsInput = "interact";

		[Header("References")]
		public GameObject gui;
		public GameObject effectsGUI;
		public CinematicCameraUILayer cinematicCameraUI;

		[Header("Effects: DoF")]
		public Toggle toggleDofButton;
		public Slider focusDistanceSlider;
		public Slider focalLengthSlider;
		public Slider aperatureSlider;
		public Toggle dofModeAutoFocus;
		public Slider aperatureSlider2;
		public Slider autoFocusDistanceSlider;
		public Transform autoFocusDofEffects;
		public Transform manualFocusEffects;

		[Header("Simple Effects")]
		public Slider vignetteStrength;
		public Slider contrastStrength;
		public Slider brightnessStrength;
		public Slider saturationStrength;

		[Header("Effects: LUT")]
		public TMP_Dropdown lutDropdown;
		public Slider lutStrength;
		/// <summary>
		/// Index 0 of the LUT, pose and expression dropdowns is the extra noLutName entry, so a
		/// dropdown value n maps to list item n - 1; for example, LUT value 3 uses luts[2].
		/// </summary>
		public List<LUT> luts;
		public string noLutName = "None";
		
		[Header("Effects: Pose")]
		public List<Pose> poses;
		public List<Expression> expressions;
		public TMP_Dropdown poseDropdown;
		public TMP_Dropdown expressionDropdown;

		[Header("Effects: FOV")]
		public Slider fovSlider;

		[Header("Effects: Camera")]
		public Slider speedSlider;
		public Slider smoothSlider;

		[Header("Effects Toggles")]
		public Toggle showPlayer;
		public Button resetSettings;
		private Volume postProcessVolume;
		private DepthOfField depthofFieldEffect;
		private ColorAdjustments colorAdjustmentsEffect;
		private Vignette vignetteEffect;
		private ColorLookup colorLookupEffect;
        private CharacterEmotePlayer playerEmotePlayer;
		private DOFFocus autoFocuser;
		
		private bool showEffectsInterface = false;
		private bool showCinematicModeInterface = false;

		[Header("Default Settings")]
		public float nonDebugSpeed = 0.4f;
		public float nonDebugSmoothness = 9.3f;
		public float nonDebugMaxDistance = 10f;

		/// <summary>
		/// Divides the brightness slider before it becomes post exposure: with 30, a slider value
		/// of 15 gives 0.5.
		/// </summary>
		public float brightnesMultiplier = 30f;
		/// <summary>
		/// Remembered choices that survive closing the layer; OnOpen reapplies them on later opens,
		/// and UpdateEffectsInterface compares them with the controls so each change is applied
		/// only once.
		/// </summary>
		private bool playerShown = true;
		private int currentLut = 0;
		private int currentPose = 0;
		private int currentExpression = 0;
		/// <summary>
		/// False until the first OnOpen finishes; it gates the one-time ResetSettings call and the
		/// dropdown option setup.
		/// </summary>
		private bool initializedUI = false;

		private void Start()
		{
            if (!GarratoMaster.Instance.buildSettings.enableDebugTools)
            {
				smoothSlider.value = nonDebugSmoothness;
				speedSlider.value = nonDebugSpeed;
            }
        }

		/// <summary>
		/// Returns the controls to starting values; the new values reach the effects on the next
		/// UpdateEffectsInterface pass. FOV, smoothing and speed are read from the current camera
		/// rather than constants. Needs playerEmotePlayer and colorLookupEffect, which OnOpen
		/// assigns before calling this.
		/// </summary>
		public void ResetSettings() {

            dofModeAutoFocus.isOn = true;
            toggleDofButton.isOn = true;

            autoFocusDistanceSlider.value = 50f;
            focalLengthSlider.value = 5;
            focusDistanceSlider.value = 1.1f;
            aperatureSlider.value = 5.6f;
            aperatureSlider2.value = 12;


            vignetteStrength.value = 0;
            contrastStrength.value = 0;
            brightnessStrength.value = 0;

			fovSlider.value = CameraManager.CurrentCamera.fieldOfView;

			smoothSlider.value = CameraManager.CurrentCamera.GetComponent<CameraSettings>().GetSmoothing();
			speedSlider.value = CameraManager.CurrentCamera.GetComponent<FreeCamera>().SpeedMultiplier;

            showPlayer.isOn = true;

            // currentLut and currentPose are zeroed along with the dropdowns, so the change checks
            // in UpdateEffectsInterface see no change and don't reapply a LUT or emote.
            currentLut = 0;
            lutDropdown.value = 0;

            currentPose = 0;
            poseDropdown.value = 0;

            if (playerEmotePlayer.PlayingEmote)
            {
                playerEmotePlayer.StopEmote();
            }

            PlayerCharacter.instance.avatar.SetExpression(ExpressionAnimator.Expression.idle, true);

            // With both override states off, this Volume stops overriding the color lookup, the
            // same as choosing the 'none' dropdown entry.
            colorLookupEffect.texture.overrideState = false;
            colorLookupEffect.contribution.overrideState = false;
        }
		/// <summary>
		/// Expression the avatar had when the layer opened; OnClose restores it.
		/// </summary>
		ExpressionAnimator.Expression expressionBefore;
		public override void OnOpen()
		{
			base.OnOpen();
			expressionBefore = PlayerCharacter.instance.avatar.GetExpression();

            // The override components are fetched from this object's Volume profile on every open;
            // TryGet leaves a field null when the profile lacks that override.
            postProcessVolume = GetComponent<Volume>();
            postProcessVolume.profile.TryGet(out depthofFieldEffect);
            postProcessVolume.profile.TryGet(out colorAdjustmentsEffect);
            postProcessVolume.profile.TryGet(out vignetteEffect);
			postProcessVolume.profile.TryGet(out colorLookupEffect);

            // The current camera's DOFFocus is given this Volume's depth of field, so that
            // auto-focus mode can drive it.
            autoFocuser = CameraManager.CurrentCamera.GetComponent<DOFFocus>();
            autoFocuser.depthOfField = depthofFieldEffect;

            playerEmotePlayer = PlayerCharacter.instance?.GetComponent<CharacterEmotePlayer>();


            // The first open resets everything. Later opens reapply the stored hidden state,
            // expression and pose, because OnClose showed the avatar, stopped the emote and
            // restored the earlier expression.
            if (!initializedUI)
            {
                ResetSettings();
            }
            else
            {
                if (!playerShown)
                {
                    PlayerCharacter.instance.avatar.Hide();
                }

                if (currentExpression != 0)
                {
                    PlayerCharacter.instance.avatar.SetExpression(expressions[currentExpression - 1].expression, true);
                }
                else
                {
                    PlayerCharacter.instance.avatar.SetExpression(ExpressionAnimator.Expression.idle, true);
                }

                if (currentPose != 0)
                {
                    playerEmotePlayer.PlayEmote(poses[currentPose - 1].clip);
                }
            }


			// Pushes the control values to the effects right away instead of waiting for the next
			// Update.
			UpdateEffectsInterface();

			// Hides the layer's GUI for the duration of a screenshot; these handlers are removed
			// in OnClose.
			ScreenshotManager.instance.PreScreenshot += PreScreenshot;
			ScreenshotManager.instance.PostScreenshot += PostScreenshot;

			// Each open starts with both panels hidden and the mouse locked.
			showEffectsInterface = false;
            showCinematicModeInterface = false;
            effectsGUI.gameObject.SetActive(false);
            cinematicCameraUI.gameObject.SetActive(false);
            GarratoGame.instance.LockMouse(true);

            // Dropdown options are built once; each list starts with the noLutName entry at index
            // 0, which is why the other methods subtract one from the dropdown value.
            if (!initializedUI)
            {
                List<string> lutNames = new List<string>();
                lutNames.Add(noLutName);
                foreach (var lut in luts)
                {
                    lutNames.Add(lut.name);
                }
                lutDropdown.ClearOptions();
                lutDropdown.AddOptions(lutNames);


                List<string> poseNames = new List<string>();
                poseNames.Add(noLutName);
                foreach (var pose in poses)
                {
                    poseNames.Add(pose.name);
                }
                poseDropdown.ClearOptions();
                poseDropdown.AddOptions(poseNames);


                List<string> expressionNames = new List<string>();
                expressionNames.Add(noLutName);
                foreach (var expression in expressions)
                {
                    expressionNames.Add(expression.name);
                }
                expressionDropdown.ClearOptions();
                expressionDropdown.AddOptions(expressionNames);
            }

			initializedUI = true;
        }

		[Serializable]
		public class LUT
		{
			public string name;
			public Texture2D texture;
		}

		[Serializable]
		public class Pose
		{
			public string name;
			public AnimationClip clip;
		}

        [Serializable]
        public class Expression
        {
            public string name;
            public ExpressionAnimator.Expression expression;
        }

        /// <summary>
        /// Mirrors OnOpen: it removes the screenshot handlers, turns off the cinematic free camera,
        /// shows the avatar if it was hidden and stops any emote. playerShown and the dropdown
        /// choices are kept so that the next OnOpen can reapply them.
        /// </summary>
        public override void OnClose(bool hidden)
		{
			base.OnClose(hidden);
			ScreenshotManager.instance.PreScreenshot -= PreScreenshot;
			ScreenshotManager.instance.PostScreenshot -= PostScreenshot;
			
			cinematicCameraUI.DisableFreeCamera();
			if (!playerShown)
			{
                PlayerCharacter.instance.avatar.Show();
            }

            if (playerEmotePlayer.PlayingEmote)
            {
                playerEmotePlayer.StopEmote();
            }

			PlayerCharacter.instance.avatar.SetExpression(expressionBefore, true);

            GarratoGame.instance.DisableFreeCamera();
        }

		private void PreScreenshot()
		{
			gui.SetActive(false);

        }
		private void PostScreenshot()
		{
			gui.SetActive(true);
        }

		/// <summary>
		/// UpdateEffectsInterface runs before the pause check, so control changes keep taking
		/// effect while the game is paused; input handling and the distance limit only run when
		/// unpaused.
		/// </summary>
		private void Update()
		{
			UpdateEffectsInterface();

			if (GarratoGame.instance.isPaused) { return; }

			// A right click sets the manual focus distance, but only while the effects panel is
			// open.
			if (Input.GetMouseButtonDown(1) && showEffectsInterface)
			{
				FocusOnClick();
			}

			// HasFocus keeps the toggle key from firing while a text field is selected. Showing
			// the effects panel unlocks the mouse and hides the cinematic panel.
			if (InputManager.GetKeyDown(ToggleEffectsInput) && HasFocus())
            {
				showEffectsInterface = !showEffectsInterface;
                GarratoGame.instance.LockMouse(!showEffectsInterface);

				effectsGUI.gameObject.SetActive(showEffectsInterface);
				cinematicCameraUI.gameObject.SetActive(false);
            }

            // The cinematic panel toggle works only with debug tools; opening it hides the effects
            // panel and unlocks the mouse.
            if (InputManager.GetKeyDown(ToggleCinematicInput) && HasFocus() && GarratoMaster.Instance.buildSettings.enableDebugTools)
            {
                showCinematicModeInterface = !showCinematicModeInterface;

                GarratoGame.instance.LockMouse(!showCinematicModeInterface);

                effectsGUI.gameObject.SetActive(false);
                cinematicCameraUI.gameObject.SetActive(showCinematicModeInterface);
            }


			// When the camera is farther than nonDebugMaxDistance from the eye position, it is
			// pulled back along the same direction onto that radius. With radius 10 and the camera
			// 15 units away, it ends up 10 units away on the same line.
			if (!GarratoMaster.Instance.buildSettings.enableDebugTools)
			{
				var cameraTransform = CameraManager.CurrentCamera.transform;


				if (Vector3.Distance(cameraTransform.position, PlayerCharacter.instance.EyePosition) > nonDebugMaxDistance)
				{
					cameraTransform.position = PlayerCharacter.instance.EyePosition + (cameraTransform.position - PlayerCharacter.instance.EyePosition).normalized * nonDebugMaxDistance;
				}
            }
        }

		/// <summary>
		/// Overrides for the layer base: no blur, Escape allowed, and PauseType.Unpause.
		/// </summary>
		public override bool EnableBlurEffect()
		{
			return false;
		}

		public override bool AllowEscape()
		{
			return true;
		}

		public override PauseType PausesGame()
		{
			return PauseType.Unpause;
		}

		/// <summary>
		/// Raycasts from the cursor through the current camera with default range and layers. On a
		/// hit, the distance goes into the focus slider and UpdateEffectsInterface applies it; on a
		/// miss, the slider keeps its value.
		/// </summary>
		private void FocusOnClick()
		{
			// Shoot a raycast from the mouse position and see if it hit something
			var ray = CameraManager.CurrentCamera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
				focusDistanceSlider.value = hit.distance;
            }
        }


        /// <summary>
        /// Copies every control into its target each frame. The toggle switches depth of field on
        /// or off and sets it to Bokeh. Auto-focus mode uses the second aperture slider and the
        /// auto-focus distance slider and aims the DOFFocus at the player's eyes; manual mode uses
        /// the first aperture slider. While DoF is off, its parameters are left as they were.
        /// </summary>
        private void UpdateEffectsInterface()
        {
            depthofFieldEffect.active = toggleDofButton.isOn;

            if (toggleDofButton.isOn)
            {
                autoFocusDofEffects.gameObject.SetActive(dofModeAutoFocus.isOn);
                manualFocusEffects.gameObject.SetActive(!dofModeAutoFocus.isOn);

                depthofFieldEffect.mode.Override(DepthOfFieldMode.Bokeh);

                if (dofModeAutoFocus.isOn)
                {
                    autoFocuser.lengthAdd = autoFocusDistanceSlider.value;
                    depthofFieldEffect.aperture.Override(aperatureSlider2.value);
                    depthofFieldEffect.focusDistance.Override(focusDistanceSlider.value);
                    depthofFieldEffect.focalLength.Override(focalLengthSlider.value);

                    autoFocuser.SetFocus(PlayerCharacter.instance.EyePosition);
                }
                else
                {
                    depthofFieldEffect.focusDistance.Override(focusDistanceSlider.value);
                    depthofFieldEffect.focalLength.Override(focalLengthSlider.value);
                    depthofFieldEffect.aperture.Override(aperatureSlider.value);
                }
            }

            // Show and Hide run only when the toggle differs from the remembered state, not every
            // frame.
            if (playerShown != showPlayer.isOn)
            {
                playerShown = showPlayer.isOn;
                if (playerShown)
                {
                    PlayerCharacter.instance.avatar.Show();
                }
                else
                {
                    PlayerCharacter.instance.avatar.Hide();
                }
            }

            // A slider at exactly 0 releases the override instead of writing 0, so this Volume
            // stops overriding that parameter; contrast and saturation follow the same rule.
            if (brightnessStrength.value == 0)
            {
                colorAdjustmentsEffect.postExposure.overrideState = false;
            }
            else
            {
                colorAdjustmentsEffect.postExposure.Override(brightnessStrength.value / brightnesMultiplier);
            }

            if (contrastStrength.value == 0)
            {
                colorAdjustmentsEffect.contrast.overrideState = false;
            }
            else
            {
                colorAdjustmentsEffect.contrast.Override(contrastStrength.value);
            }

            if (saturationStrength.value == 0)
            {
                colorAdjustmentsEffect.saturation.overrideState = false;
            }
            else
            {
                colorAdjustmentsEffect.saturation.Override(saturationStrength.value);
            }

            // The LUT texture is rewritten only when the dropdown changes, and entry 0 releases
            // both texture and contribution. The strength is then applied every frame while any
            // LUT is chosen.
            if (lutDropdown.value != currentLut)
            {
                currentLut = lutDropdown.value;

                if (currentLut == 0)
                {
                    colorLookupEffect.texture.overrideState = false;
                    colorLookupEffect.contribution.overrideState = false;
                }
                else
                {
                    colorLookupEffect.texture.Override(luts[currentLut - 1].texture);
                }
            }

            if (currentLut != 0)
            {
                colorLookupEffect.contribution.Override(lutStrength.value);
            }


            // Pose changes: entry 0 stops a running emote, and any other entry plays that pose's
            // clip.
            if (poseDropdown.value != currentPose)
            {
                currentPose = poseDropdown.value;

                if (currentPose == 0)
                {
                    if (playerEmotePlayer.PlayingEmote)
                    {
                        playerEmotePlayer.StopEmote();
                    }
                }
                else
                {
                    playerEmotePlayer.PlayEmote(poses[currentPose - 1].clip);
                }
            }

            if (expressionDropdown.value != currentExpression)
            {
                currentExpression = expressionDropdown.value;

                if (currentExpression != 0)
                {
                    PlayerCharacter.instance.avatar.SetExpression(expressions[currentExpression - 1].expression,true);
                }
                else
                {
                    PlayerCharacter.instance.avatar.SetExpression(ExpressionAnimator.Expression.idle,true);
                }
            }

            vignetteEffect.intensity.Override(vignetteStrength.value);

			CameraManager.CurrentCamera.fieldOfView = fovSlider.value;

			// Smoothing is enabled only for a positive slider value, which is also passed as the
			// amount.
			CameraManager.CurrentCamera.GetComponent<CameraSettings>().SetSmoothing(smoothSlider.value > 0, smoothSlider.value);

			// Fly speed is set only when the camera has a FreeCamera component.
			FreeCamera flyCam = CameraManager.CurrentCamera.GetComponent<FreeCamera>();
			if (flyCam != null)
			{
				flyCam.SpeedMultiplier = speedSlider.value;
			}
		}


		/// <summary>
		/// Returns false while the selected UI object is an InputField or TMP_InputField, so
		/// keyboard toggles are ignored during typing. The last selected object and its text-field
		/// flag are cached, so GetComponent runs only when the selection changes. With nothing
		/// selected, it returns true and clears the cache.
		/// </summary>
		private bool HasFocus()
		{
			GameObject uiSelectedObject = EventSystem.current.currentSelectedGameObject;
			if (uiSelectedObject == null)
			{
				focusedObject = null;
				focusedObjectIsTextField = false;
				return true;
			}
			else if (uiSelectedObject == focusedObject)
			{
				return !focusedObjectIsTextField;
			}

			focusedObject = uiSelectedObject;
			var inputField = focusedObject.GetComponent<InputField>();
			var tmpInputField = focusedObject.GetComponent<TMP_InputField>();
			focusedObjectIsTextField = (inputField != null || tmpInputField != null);
			return !focusedObjectIsTextField;
		}

		private GameObject focusedObject;
		private bool focusedObjectIsTextField;
	}
}
