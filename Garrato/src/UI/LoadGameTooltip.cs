/*
 * Fills a hover tooltip for one save file from its SaveHead and keeps the tooltip following the
 * mouse. Init copies the screenshot, character name, save name, level and formatted save date into
 * the text fields, then picks which error text, if any, to show. Update moves the tooltip every
 * frame, so Init only has to run once per tooltip.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class LoadGameTooltip : MonoBehaviour
	{
		[SerializeField]
		private RawImage screenshotImage;
		[SerializeField]
		private TMP_Text characterNameText;
		[SerializeField]
		private TMP_Text levelText;
		[SerializeField]
		private TMP_Text dateText;
		[SerializeField]
		private TMP_Text saveNameText;

		[SerializeField]
		private TMP_Text errorText;

		[SerializeField]
		private string dateFormat = "M/d/yyyy t";
		[SerializeField]
		private string oldVersionMessage = "This file is for an old version of Garrato, and cannot be loaded";
		[SerializeField]
		private string errorMessage = "There is an error reading this file, it cannot be loaded";

		[SerializeField]
		private Vector3 offset;
		[SerializeField]
		private List<Transform> hideWhenError;

		public void Init(SaveHead saveHead)
		{
			screenshotImage.texture = saveHead.screenshot;
			characterNameText.text = saveHead.characterName;
			saveNameText.text = saveHead.saveName;
			levelText.text = saveHead.characterLevel.ToString();
			dateText.text = saveHead.SaveDateTimeConverted.ToString(dateFormat);

			// The old-version message takes priority: a save flagged both oldVersion and error
			// shows only the old-version text.
			if (saveHead.oldVersion)
			{
				errorText.text = oldVersionMessage;
			}
			else if (saveHead.error)
			{
				errorText.text = errorMessage;
			}
			else
			{
				errorText.gameObject.SetActive(false);
			}

			// Any unloadable save, for either reason, also hides every transform in hideWhenError,
			// leaving the error text in their place.
			if (saveHead.oldVersion || saveHead.error)
			{
				foreach (var v in hideWhenError)
				{
					v.gameObject.SetActive(false);
				}
			}
		}

		public void Update()
		{
			// Input.mousePosition is in screen pixels, so offset is added in the same units and
			// the tooltip stays at a fixed pixel distance from the cursor.
			transform.position = Input.mousePosition + offset;
		}
	}
}
