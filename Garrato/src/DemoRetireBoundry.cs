/*
 * Interactable that offers to retire the player character. Interacting opens a cancelable dialog
 * with the character name formatted into its title and message; cancelling plays sounds.
 * Confirming collects the slidesets whose conditions pass into the ending-slide UI's static list,
 * plays sounds, fades to black and, after loadSceneDelay, signals the scene change and loads
 * loadSceneName.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Garrato.UI;

namespace Garrato
{
	public class DemoRetireBoundry : MonoBehaviour, IInteractable
	{
		[Header("Slides")]

		[SerializeField]
		List<SlidesetAsset> slidesets;

		[Header("Interaction")]

		[SerializeField]
		string interactName;
		[SerializeField]
		string interaction;

		[Header("Dialog")]

		[SerializeField]
		string dialogTitle = "Retire {0}";
		[SerializeField]
		string dialogMessage = "Are you sure you wish to RETIRE this character?";
		[SerializeField]
		string dialogYes = "Yes";
		[SerializeField]
		string dialogNo = "No";

		[Header("Fading")]

		[SerializeField]
		float fadeSpeed;
		[SerializeField]
		float loadSceneDelay;
		[SerializeField]
		string loadSceneName;

		[Header("Sounds")]

		[SerializeField]
		List<RaltadexAudioClip> onRetireSounds;
		[SerializeField]
		List<RaltadexAudioClip> onCancelSounds;

		GameObject IInteractable.GameObject => gameObject;

		InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
		{
			InteractionBaseData data = new InteractionBaseData();
			data.enabled = true;
			data.name = interactName;
			return data;
		}

		InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
		{
			InteractionData data = new InteractionData();
			data.enabled = true;
			data.value = interaction;
			data.onInteract = OnInteract;
			return data;
		}

		/// <summary>
		/// A default InteractionData, left with every field unset.
		/// </summary>
		InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
		{
			return new InteractionData();
		}

		private void OnInteract(CharacterBase character)
		{
			string title = string.Format(dialogTitle, PlayerCharacter.instance.characterData.CharName);
			string message = string.Format(dialogMessage, PlayerCharacter.instance.characterData.CharName);

			DialogMessageUI.OpenCancelableDialogMessage(title, message, OnRetire, OnCancel, dialogYes, dialogNo, false);
		}

		void OnCancel()
		{
			SoundManager.PlayAudio(onCancelSounds, MixerGroup.ui, 1, false);
		}

		void OnRetire()
		{
			//Save slides if there are any passed slides
			EndingSlideComponentUI.chosenSlidesets = new List<SlidesetAsset>();
			foreach (var slide in slidesets)
			{
				if (slide.PassesConditions())
					EndingSlideComponentUI.chosenSlidesets.Add(slide);
			}

			SoundManager.PlayAudio(onRetireSounds, MixerGroup.ui, 1, false);
			GarratoGame.instance.gameUI.FadeInToBlack(fadeSpeed);
			// The scene-change signal fires just before LoadScene, once the delay has passed.
			Utility.CoroutineManager.RunDelayingCoroutine(loadSceneDelay, delegate {
				GarratoMaster.TriggerOnActiveSceneChange();
				SceneManager.LoadScene(loadSceneName);
			}, false);
		}
	}
}
