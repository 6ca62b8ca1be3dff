/*
 * A single clickable dialog choice. Init sets its text, an optional icon, its index and the owning
 * DialogUI, and a click reports that index back through DialogUI.OnOptionClick.
 */
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class DialogOptionUI : MonoBehaviour, IPointerClickHandler
    {
        public TextMeshProUGUI textObject;
        public Button button;
        public Image iconImage;

        private DialogUI dialogUI;

        private int index;

        /// <summary>
        /// Applied by Init only when the option is marked read; otherwise the prefab's colors
        /// remain.
        /// </summary>
        [Header("Read Colors")]
        public Color readTextVertexColor;
        public ColorBlock readColors;

        public void Init(string text, Sprite icon, int index, DialogUI dialogUI, bool isRead)
        {
            textObject.text = text;
            this.index = index;
            this.dialogUI = dialogUI;

            if(icon != null)
            {
                iconImage.gameObject.SetActive(true);
                iconImage.sprite = icon;
            }
            else
            {
                iconImage.gameObject.SetActive(false);
            }

            if(isRead)
            {
                textObject.color = readTextVertexColor;
                button.colors = readColors;
            }

            // Rebuilds the layout now so the option's size matches the new text and icon in this
            // frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        /// <summary>
        /// Init must have run first, as dialogUI is set only there.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            dialogUI.OnOptionClick(index);
        }
    }
}
