/*
 * Save-game layer that lists existing saves to overwrite and takes a new name to save under.
 * OnOpen rebuilds the list from the save manager's headers, skipping backups, and resets the name
 * box. Picking an entry asks for confirmation before overwriting; typing a name enables the save
 * button only for names the save manager accepts. A finished save shows a message and closes the
 * layer.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class SaveGameUILayer : LayerUI
	{
		[Header("References")]
		public Button saveButton;
		public TMP_InputField inputBox;
		public GameObject saveList;

		[Header("Prefabs")]
		public GameObject SaveFileUIPrefab;

		public string overwriteTitle = "Override File";
		public string overwriteQuestion = "Are you sure you want to override this save file?";

		public override void OnOpen()
		{
			base.OnOpen();

			List<SaveHead> heads = MonoBehaviourSingleton<GlobalSaveManager>.Instance.ReadAllSaveHeads();

			// Destroy takes effect only at the end of the frame, so childCount stays constant
			// during the loop and every old entry is removed.
			for(int i = 0; i < saveList.transform.childCount; i++)
			{
				Destroy(saveList.transform.GetChild(i).gameObject);
			}

			foreach (SaveHead head in heads)
			{
				// Backup files get no entry, so they can't be picked as overwrite targets.
				if (MonoBehaviourSingleton<GlobalSaveManager>.Instance.IsBackup(head.fileName)) continue;

				Instantiate(SaveFileUIPrefab, saveList.transform).GetComponent<SaveFileUI>().Init(head, () =>
				{
					OnFileSelect(head);
				});
			}

			inputBox.text = "";
			saveButton.interactable = false;
		}

		public void OnFileSelect(SaveHead head)
		{
			DialogMessageUI.OpenCancelableDialogMessage(overwriteTitle, overwriteQuestion, () =>
			{
				Save(head.fileName);
			}, null, "Save", "Cancel");
		}

		void Save(string name)
		{
			// The name is turned into a valid file name for storage, while the raw name is passed
			// as the second argument; the layer closes only in the completion callback.
			MonoBehaviourSingleton<GlobalSaveManager>.Instance.SaveGameAsync(MonoBehaviourSingleton<GlobalSaveManager>.Instance.ConvertToValidFilename(name), name, true, false, delegate
			{
				MessagingSystem.SendLegacyMessage(new GenericMessage() { content = "Saved Game" });
				CloseLayer();
			});
		}

		public void UpdateSaveButton(string v)
		{
			// Validity is read from inputBox.text rather than the argument, and an empty box keeps
			// the button disabled as OnOpen left it.
			saveButton.interactable = MonoBehaviourSingleton<GlobalSaveManager>.Instance.IsSavableFilename(inputBox.text);
		}

		public void OnSaveButtonPress()
		{
			Save(inputBox.text);
		}

		public override KeyboundLayerType AllowLayerSwitchKeys()
		{
			return KeyboundLayerType.AllowEscape;
		}

		public override PauseType PausesGame()
		{
			return PauseType.Pause;
		}
	}
}
