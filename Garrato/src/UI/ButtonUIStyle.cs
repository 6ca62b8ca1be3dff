/*
 * Copies a ColorBlock and sprite onto the object's Button, which must exist, then recolors and
 * resizes the first child Text if one is found.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	[CreateAssetMenu(menuName = "Garrato/UIStyle/Button")]
	public class ButtonUIStyle : UIStyle
	{
		public ColorBlock color;
		public Sprite sourceSprite;

		public Color textColor;
		public int textSize;

		public override void StyleObject(GameObject objectToStyle)
		{
			Button button = objectToStyle.GetComponent<Button>();

			button.colors = color;
			button.image.sprite = sourceSprite;

			Text label = objectToStyle.GetComponentInChildren<Text>();
			if (label != null)
			{
				label.color = textColor;
				label.fontSize = textSize;
			}
		}
	}
}
