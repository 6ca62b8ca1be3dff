/*
 * Sets color and font size on a Text on the object itself. Child Text components are not touched,
 * and a missing Text is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	[CreateAssetMenu(menuName = "Garrato/UIStyle/Text")]
	public class TextUIStyle : UIStyle
	{
		public Color textColor;
		public int textSize;

		public override void StyleObject(GameObject objectToStyle)
		{
			Text label = objectToStyle.GetComponent<Text>();
			if (label != null)
			{
				label.color = textColor;
				label.fontSize = textSize;
			}
		}
	}
}
