/*
 * Sets the color and sprite of the Image on the styled object, which must have an Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	[CreateAssetMenu(menuName = "Garrato/UIStyle/Image")]
	public class ImageUIStyle : UIStyle
	{
		public Color color;
		public Sprite sourceSprite;

		public override void StyleObject(GameObject objectToStyle)
		{
			Image image = objectToStyle.GetComponent<Image>();

			image.color = color;
			image.sprite = sourceSprite;
		}
	}
}
