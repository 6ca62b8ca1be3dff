using Garrato.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    /// <summary>
    /// Shows the key bound to an input id: its sprite when the sprite asset has one, otherwise the
    /// key's name as text.
    /// </summary>
    public class InputKeyDisplayUI : MonoBehaviour
    {
        public InputKeySpritesAsset keySprites;
        public Image keyImage;
        public TMP_Text keyText;

        /// <summary>
        /// Shows the key at keyIndex among the input's bound keys; nothing when there is none.
        /// </summary>
        public void SetInput(string inputID, int keyIndex)
        {
            var keys = InputManager.GetKeyCodes(inputID);
            bool hasKey = keyIndex >= 0 && keyIndex < keys.Count;
            Sprite sprite = hasKey && keySprites != null ? keySprites.GetSprite(keys[keyIndex]) : null;

            if (keyImage != null)
            {
                keyImage.sprite = sprite;
                keyImage.enabled = sprite != null;
            }
            if (keyText != null)
            {
                keyText.text = hasKey && sprite == null ? InputKeySpritesAsset.GetKeyName(keys[keyIndex]) : string.Empty;
            }
        }

        public void SetColor(Color color)
        {
            if (keyImage != null) keyImage.color = color;
            if (keyText != null) keyText.color = color;
        }
    }
}
