/*
 * Serializable UI references and settings for an attribute bar: fill, ghost mask and ghost value
 * images, and a text field. Flash color, count, speed and sound sit under a Flash inspector
 * header.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    [System.Serializable]
    public struct AttributeBarData
    {
        public GameObject containerUI;
        public Image fill;
        public Image ghostMask;
        public Image ghostValue;
        public TMP_Text fillAmountText;

        [Header("Flash")]
        public Image flashFill;
        public Color flashColor;
        public int flashCount;
        public float flashSpeed;
        public RaltadexAudioClip flashSound;
    }
}
