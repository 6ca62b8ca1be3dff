/*
 * Restyles a Dropdown in order: the object's own Image and ColorBlock, its caption Text and an
 * arrow image, then the option template's background, scroll speed and item toggle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	[CreateAssetMenu(menuName = "Garrato/UIStyle/Dropdown")]
	public class DropdownUIStyle : UIStyle
	{
		[Header("Main Dropdown")]
		public Color color;
		public Sprite sprite;
		public ColorBlock colorBlock;

		public Color labelColor;
		public int labelFontSize;

		public Sprite arrowIcon;
		public Color arrowIconColor;

		[Header("Options")]
		public ColorBlock optionColorBlock;
		public Sprite optionSprite;
		public Color optionTextColor;
		public int optionTextSize;

		public Sprite optionSelectedIcon;

		[Header("Dropdown Background")]
		public Color backgroundColor;
		public Sprite backgroundSprite;

		[Header("Other")]
		public float scrollSensitivity = 40;

		public override void StyleObject(GameObject objectToStyle)
		{
			Image img = objectToStyle.GetComponent<Image>();
			img.color = color;
			img.sprite = sprite;

			Dropdown dropdown = objectToStyle.GetComponent<Dropdown>();
			dropdown.colors = colorBlock;

			// Inactive children are skipped here, so Text inside an inactive template is not
			// matched.
			Text label = objectToStyle.GetComponentInChildren<Text>();
			label.color = labelColor;
			label.fontSize = labelFontSize;

			// The first Image found in hierarchy order that is not on the dropdown itself is taken
			// as the arrow, so the arrow must come before any other child Image.
			foreach (Image childImg in dropdown.GetComponentsInChildren<Image>())
			{
				if (childImg.gameObject != dropdown.gameObject)
				{
					childImg.sprite = arrowIcon;
					childImg.color = arrowIconColor;
					break;
				}
			}

			Transform dropdownTemplate = dropdown.template;
			dropdownTemplate.GetComponent<Image>().color = backgroundColor;
			dropdownTemplate.GetComponent<Image>().sprite = backgroundSprite;
			dropdownTemplate.GetComponent<ScrollRect>().scrollSensitivity = scrollSensitivity;

			// The template is searched with includeInactive true because it may be inactive, and
			// the first Toggle found is the one styled as the option item.
			Toggle itemToggle = dropdownTemplate.GetComponentInChildren<Toggle>(true);
			itemToggle.colors = optionColorBlock;

			// The first Image under the toggle is set to white, so the option sprite shows without
			// an extra tint.
			itemToggle.GetComponentInChildren<Image>(true).color = Color.white;
			itemToggle.GetComponentInChildren<Image>(true).sprite = optionSprite;

			itemToggle.GetComponentInChildren<Text>(true).color = optionTextColor;
			itemToggle.GetComponentInChildren<Text>(true).fontSize = optionTextSize;

			itemToggle.graphic.GetComponent<Image>().sprite = optionSelectedIcon;
		}
	}
}
