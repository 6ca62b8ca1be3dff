/*
 * Sets up a button with a label, an icon, an optional tint, a click handler and a hover tooltip.
 * It also swaps the button's image between two sprites to show an on or off state. The state lives
 * only in isToggled and changes only through SetToggleState or Toggle; a click alone does not
 * change it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Garrato.UI {
    public class IconButtonUI : MonoBehaviour
    {
        public TMP_Text text;
        public Image icon;
        public Button button;

        [Header("Toggle Feature")]
        public Sprite defaultSprite;
        public Sprite toggledSprite;

        private bool isToggled;

        /// <summary>
        /// Note that only image is required, the rest is optional.
        /// </summary>
        public void Init(string text, Sprite icon, Color? iconColor = null, Action buttonOnClick = null, string tooltip = null) {
            this.text.text = text;
            this.icon.sprite = icon;
            if(iconColor != null) {
                this.icon.color = iconColor.Value;
            }
            if(buttonOnClick != null) {
                // Each Init call adds another listener, so calling Init twice on the same button
                // runs both handlers on every click.
                button.onClick.AddListener(() => {
                    buttonOnClick();
                });
            }
            if(!string.IsNullOrEmpty(tooltip)) {
                // A new tooltip component is added on each Init call that passes a tooltip.
                button.gameObject.AddComponent<SimpleHoverTooltip>().tooltip = tooltip;
            }
        }

        public void SetToggleState(bool isToggled)
        {
            this.isToggled = isToggled;
            button.image.sprite = isToggled ? toggledSprite : defaultSprite;
        }

        public bool GetToggleState(){
            return isToggled;
        }

        public void Toggle()
        {
            SetToggleState(!isToggled);
        }
	}
}
