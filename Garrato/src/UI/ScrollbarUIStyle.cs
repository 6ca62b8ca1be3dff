/*
 * Gives the Scrollbar's target graphic the bar color, ColorBlock and sprite, and gives the Image
 * on the scrollbar object itself the background sprite and color. Objects without a Scrollbar are
 * left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	[CreateAssetMenu(menuName = "Garrato/UIStyle/Scrollbar")]
	public class ScrollbarUIStyle : UIStyle
	{
		public Color backgroundColor;
		public Sprite backgroundSprite;

		public Color barColor;
		public ColorBlock barColorBlock;
		public Sprite barSprite;

		public int scrollSensitivity;

		public override void StyleObject(GameObject objectToStyle)
		{
			Scrollbar scrollbar = objectToStyle.GetComponent<Scrollbar>();
			if (scrollbar != null)
			{
				scrollbar.targetGraphic.color = barColor;
				scrollbar.colors = barColorBlock;
				scrollbar.targetGraphic.GetComponent<Image>().sprite = barSprite;

				Image img = scrollbar.GetComponent<Image>();
				img.sprite = backgroundSprite;
				img.color = backgroundColor;
			}
		}
	}
}
