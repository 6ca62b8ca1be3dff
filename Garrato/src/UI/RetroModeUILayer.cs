/*
 * Layer that lets the player switch the pixelated retro effect on or off. OnOpen sets the
 * selection from the saved setting without sounds. Clicking an option either changes the
 * selection, updating the preview and playing a sound, or applies it if it is already selected.
 * Applying writes the setting, saves it, optionally sends a first-time analytics event and closes
 * the layer. Escape and layer-switch keys are blocked, so the player must choose.
 */
using Garrato.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class RetroModeUILayer : LayerUI, IInitializeUI
	{
		[SerializeField]
		private RaltadexAudioClip soundOnStart;
		[SerializeField]
		private RaltadexAudioClip soundOnComplete;
		[SerializeField]
		private RaltadexAudioClip soundOnNone;
		[SerializeField]
		private RaltadexAudioClip soundOnLight;

		[SerializeField]
		private Button applyButton;
		[SerializeField]
		private Button noneButton;
		[SerializeField]
		private Button highButton;

		[SerializeField]
		private RawImage rawImage;
		[SerializeField]
		private Texture2D noneTex;
		[SerializeField]
		private Texture2D lightTex;
		[SerializeField]
		private Texture2D highTex;

		private int selection = 0;

		private bool isFirstTime = false;
		private void SetSelectionInternal(int selection, bool playSounds)
		{
			this.selection = selection;

			// Selection 0 shows the none preview, 1 the light preview, and any other value the
			// high preview.
			rawImage.texture = (selection) switch
			{
				0 => noneTex,
				1 => lightTex,
				_ => highTex,
			};

			// Only selections 0 and 1 light a button: 0 highlights the none button and 1 the high
			// button.
			noneButton.GetComponent<ButtonAnimator>().SetActive(selection == 0);
			highButton.GetComponent<ButtonAnimator>().SetActive(selection == 1);

			if (playSounds)
			{
				// Any non-zero selection plays the light sound.
				SoundManager.PlayAudio(selection == 0 ? soundOnNone : soundOnLight, MixerGroup.ui, 1, false, null);
			}
		}

		public void SetSelection(int selection)
		{
			// Clicking the option already chosen counts as confirming it and applies right away.
			if(this.selection == selection)
			{
				OnApplyClick();
				return;
			}
			SetSelectionInternal(selection, true);
		}

		public void SetFirstTime()
		{
			isFirstTime = true;
		}

		public override void OnOpen()
		{
			base.OnOpen();

			// Every saved effect other than None opens as selection 1.
			int val = GarratoSettings.currentGameSettings.retroEffect == GameSettings.PixelizeEffect.None ? 0 : 1;

			SetSelectionInternal(val, false);
		}

		public void OnApplyClick()
		{
			GameSettings gameSettings = GarratoSettings.currentGameSettings;
			GraphicSettings graphicSettings = GarratoSettings.currentGraphicsSettings;

			// Any non-zero selection is saved as the High effect, so 1 or 2 both give High.
			gameSettings.retroEffect = selection == 0 ? GameSettings.PixelizeEffect.None : GameSettings.PixelizeEffect.High;

			GarratoSettings.UpdateSettings(gameSettings, graphicSettings, gameSettings.currentGraphicsSettingLevel);
			GarratoSettings.SaveGameSettings();

			// The analytics event fires only on the apply after SetFirstTime was called; the flag
			// is cleared afterwards so later applies don't send it.
			if(isFirstTime)
			{
				AnalyticsUtil.SubmitDesignEvent("intro_retromode", new string[] { gameSettings.retroEffect.ToString() });
			}

			SoundManager.PlayAudio(soundOnComplete, MixerGroup.ui, 1, false, null);
			CloseLayer();
			isFirstTime = false;
		}

		void IInitializeUI.Initialize()
		{
		}

		void IInitializeUI.Uninitialize()
		{
		}

		public override bool AllowEscape()
		{
			return false;
		}

		public override KeyboundLayerType AllowLayerSwitchKeys()
		{
			return KeyboundLayerType.AllowNone;
		}

		public override PauseType PausesGame()
		{
			return PauseType.Pause;
		}

		public override bool EnableBlurEffect()
		{
			return true;
		}
	}
}
