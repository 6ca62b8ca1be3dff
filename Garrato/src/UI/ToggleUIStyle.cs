/*
 * Applies a ColorBlock, color and sprite to the toggle's target graphic, an icon and color to its
 * checkmark graphic, and color and size to the first child Text. The Toggle, both graphics with
 * their Images, and the Text must all be present.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	[CreateAssetMenu(menuName = "Garrato/UIStyle/Toggle")]
	public class ToggleUIStyle : UIStyle
	{
		public Sprite checkmarkIcon;
		public Color checkmarkColor;

		public Color toggleColor;
		public Sprite toggleSprite;
		public ColorBlock toggleColorBlock;

		public Color labelColor;
		public int labelSize;

		public override void StyleObject(GameObject objectToStyle)
		{
			Toggle toggle = objectToStyle.GetComponent<Toggle>();
			toggle.colors = toggleColorBlock;
			toggle.targetGraphic.color = toggleColor;
			toggle.targetGraphic.GetComponent<Image>().sprite = toggleSprite;

			toggle.graphic.GetComponent<Image>().sprite = checkmarkIcon;
			toggle.graphic.color = checkmarkColor;

			Text label = objectToStyle.GetComponentInChildren<Text>();
			label.color = labelColor;
			label.fontSize = labelSize;
		}
	}
}
