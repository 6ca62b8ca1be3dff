/*
 * A single color swatch: Init tints the color image and shows the selection marker only when
 * selected is true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class ColorSlotUI : MonoBehaviour
    {
        [SerializeField]
        Image selectedImage = null;
        [SerializeField]
        Image colorImage = null;

        public void Init(Color color, bool selected)
        {
            selectedImage.enabled = selected;
            colorImage.color = color;
        }
    }
}
