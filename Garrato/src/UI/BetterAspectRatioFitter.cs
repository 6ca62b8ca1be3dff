/*
 * Keeps a RectTransform at a fixed ratio every frame, and in edit mode as well because of
 * ExecuteAlways.
 */
using UnityEngine;

namespace Garrato.UI
{
	[ExecuteAlways]
    public class BetterAspectRatioFitter : MonoBehaviour
    {
        public float aspectRatio;
        public AspectMode mode;

        void Update()
        {
            RectTransform rectTransform = GetComponent<RectTransform>();

            // HeightControlsWidth sets width = height × aspectRatio (height 100 at ratio 2 gives
            // width 200). The other mode sets height = width × aspectRatio, so the same ratio
            // reads the opposite way.
            if (mode == AspectMode.HeightControlsWidth)
            {
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.y * aspectRatio, rectTransform.sizeDelta.y);
            }
            else
            {
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.x * aspectRatio);
            }
        }

        public enum AspectMode
        {
            HeightControlsWidth,
            WidthControlsHeight
        }
    }
}
