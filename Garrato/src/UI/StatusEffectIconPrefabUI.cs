/*
 * Icon for one active status effect that shows its sprite, tint, Roman-numeral level and a
 * countdown, and acts as a tooltip owner. Init caches the effect and sets the static parts, and
 * Update rewrites the remaining time each frame. Pointer enter and exit send a
 * ShowStatusEffectTooltipMessage, and the tooltip name and lines are built from the effect when
 * requested.
 */
using Garrato.Item;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class StatusEffectIconPrefabUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOwner
    {
        public Image image;
        public TMP_Text levelText;
        public TMP_Text timeText;
        private StatusEffectInstance effect;

        public void Init(StatusEffectInstance effect)
        {
            this.effect = effect;
            image.sprite = effect.statusEffect.statusEffectIcon;
            // Falls back to white when the effect's Color entry is null.
            image.color = effect.statusEffect.Color?.color ?? Color.white;
            if (levelText != null)
            {
                levelText.text = GetLevel(effect.level);
            }
        }

        private void Update()
        {
            if (timeText != null)
            {
                // A remaining lifetime of -1 leaves the time blank, and GetTooltipData likewise
                // leaves out the time line for it.
                if (effect.GetRemainingLifetime() == -1f)
                {
                    timeText.text = "";
                }
                else
                {
                    var t = TimeSpan.FromSeconds(effect.GetRemainingLifetime());
                    // An hour or more shows hours:minutes:seconds from TotalHours, so 3725 s gives
                    // "01:02:05"; shorter spans show minutes:seconds, so 125 s gives "02:05".
                    if (t.TotalSeconds >= 3600)
                    {
                        timeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)t.TotalHours, t.Minutes, t.Seconds);
                    }
                    else
                    {
                        timeText.text = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
                    }
                }
            }
        }

        /// <summary>
        /// Rounds to a whole number and returns Roman numerals for 1 to 10; anything else,
        /// including 0 and 11, gives an empty string. Mathf.Round sends halves to the even
        /// neighbour, so 2.5 gives "II".
        /// </summary>
        public static string GetLevel(float level)
        {
            level = Mathf.Round(level);
            switch (level)
            {
                case 1:
                    return "I";
                case 2:
                    return "II";
                case 3:
                    return "III";
                case 4:
                    return "IV";
                case 5:
                    return "V";
                case 6:
                    return "VI";
                case 7:
                    return "VII";
                case 8:
                    return "VIII";
                case 9:
                    return "IX";
                case 10:
                    return "X";
            }

            return "";
        }

        string ITooltipOwner.GetTooltipName()
        {
            // The level is appended only when the effect's showLevel is set, giving a name
            // followed by a numeral such as "III".
            return effect.statusEffect.statusEffectName +
                   (effect.statusEffect.showLevel ? " " + GetLevel(effect.level) : "");
        }

        List<string> ITooltipOwner.GetTooltipData()
        {
            List<string> data = new List<string>();
            if (effect.GetRemainingLifetime() != -1)
            {
                // Remaining time is floored to whole seconds; for example, 12.9 gives "Time
                // Remaining: 12 Seconds".
                data.Add("Time Remaining: " + Mathf.FloorToInt(effect.GetRemainingLifetime()).ToString() + " Seconds");
            }

            data.Add(effect.statusEffect.GetTooltip(effect.level, effect.lifetime, true));
            return data;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Enter and exit send the same message type, told apart only by whether tooltipOwner
            // is this icon or null.
            MessagingSystem.SendLegacyMessage(new StatusEffectTooltipContainerUI.ShowStatusEffectTooltipMessage()
            {
                tooltipOwner = this
            });
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            MessagingSystem.SendLegacyMessage(new StatusEffectTooltipContainerUI.ShowStatusEffectTooltipMessage()
            {
                tooltipOwner = null
            });
        }
    }
}
