using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    // Simple wrapper script for using an art mockup masked over the screen during development
    public class MockupOverlayUI : MonoBehaviour
    {
        public List<Sprite> sprites;
        public Image image;

        public void SetSprite(Sprite sprite)
        {
            // Only the list being null is checked; an empty list still shows the given sprite.
            if (sprites == null)
            {
                image.enabled = false;
                return;
            }

            image.enabled = true;
            image.sprite = sprite;
        }

    }
}
