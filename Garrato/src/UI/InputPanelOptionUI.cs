/*
 * Fills one input panel row with an option's label and passes the option's key id to the key
 * display.
 */
using UnityEngine;
using Garrato.Utility;
using TMPro;

namespace Garrato.UI
{
    public class InputPanelOptionUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text labelText;
        [SerializeField] private InputKeyDisplayUI keyDisplay;
        [SerializeField] private InputKeySpritesAsset inputKeySprites;

        public void Init(InputPanelContext.InputPanelOption option) {
            labelText.text = option.text;
            keyDisplay.SetInput(option.keyId, 0);
        }
    }
}
