/*
 * Renders one stat line: the rounded value with its suffix, the signed change in brackets, the
 * stat name, an indent, and colours chosen by the sign of relativeValue.
 */
using Garrato.Item;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class ItemInfoStatUI : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text numberText;
        [SerializeField]
        private TMP_Text relativeText;
        [SerializeField]
        private TMP_Text statText;
        [SerializeField]
        private HorizontalLayoutGroup layoutGroup;
        [SerializeField]
        private Color negativeColor;
        [SerializeField]
        private Color positiveColor;
        [SerializeField]
        private Color neutralColor;
        [SerializeField]
        private Color largeTextNeutralColor;
        [SerializeField]
        private float largeTextFontSizeDelta;
        [SerializeField]
        private int indentSize;

        public void SetInfo(ItemStatInfo info)
        {
            numberText.text = $"{Mathf.Round(info.value)}{info.suffix}";
            // Non-negative changes get a leading plus: relativeValue 3.4 with suffix % shows
            // (+3%).
            relativeText.text = $"({(info.relativeValue >= 0f ? "+" : "")}{Mathf.Round(info.relativeValue)}{info.suffix})";
            statText.text = info.statName;
            // A lowered stat with a known original value shows the original struck through before
            // the new one, for example an original of 12 and a value of 10 give <s>12</s> 10.
            if (info.originalValue >= 0f && info.relativeValue < 0f)
            {
                numberText.text = $"<s>{Mathf.Round(info.originalValue)}{info.suffix}</s> {numberText.text}";
            }

            // Each indent level adds indentSize pixels of left padding.
            layoutGroup.padding.left = indentSize * info.indent;

            if (info.isLargeText)
            {
                // The delta is added to the text's current font size rather than to a fixed base
                // size.
                numberText.fontSize += largeTextFontSizeDelta;
                relativeText.fontSize += largeTextFontSizeDelta;
                statText.fontSize += largeTextFontSizeDelta;
            }
            
            // Zero change hides the bracket and uses the neutral colour or its large-text variant;
            // positive and negative changes show the bracket in positiveColor or negativeColor.
            if (info.relativeValue == 0f)
            {
                relativeText.gameObject.SetActive(false);
                numberText.color = info.isLargeText ? largeTextNeutralColor : neutralColor;
                relativeText.color = info.isLargeText ? largeTextNeutralColor : neutralColor;
                statText.color = info.isLargeText ? largeTextNeutralColor : neutralColor;
            }
            else if (info.relativeValue > 0f)
            {
                relativeText.gameObject.SetActive(true);
                numberText.color = positiveColor;
                relativeText.color = positiveColor;
                statText.color = positiveColor;
            } else
            {
                relativeText.gameObject.SetActive(true);
                numberText.color = negativeColor;
                relativeText.color = negativeColor;
                statText.color = negativeColor;
            }
        }
    }
}
