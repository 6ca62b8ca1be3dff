/*
 * Asset describing one selectable demo character. It holds the data used to match a scene
 * character to it, the texts and icon for its info panel, behaviour toggles applied on selection,
 * and five attributes copied into the player's starting attributes.
 */
using UnityEngine;
using Garrato.Avatar;

namespace Garrato.Demo
{
    [CreateAssetMenu(menuName = "Garrato/Demo/Demo Player Preset")]
    public class DemoPlayerPreset : ScriptableObject
    {
        /// <summary>
        /// Compared against the grandparent of a scene character's data when that character is
        /// clicked.
        /// </summary>
        public CharacterData characterData;
        public GameObject particlesOnSwitch;
        [Header("UI")]
        public Sprite icon;
        public string characterName;
        public string title;
        public string infoText;
        [Space()]
        public bool sneak;
        public bool autoAttack;
        public bool lookAtCamera;
        public ExpressionAnimator.Expression expression;
        /// <summary>
        /// Seconds to wait before auto-attacking.
        /// </summary>
        public float attackDelay;
        [Header("Attributes")]
        public int agilityAttr = 10;
        public int strengthAttr = 10;
        public int intelligenceAttr = 10;
        public int charismaAttr = 10;
        public int enduranceAttr = 10;
    }
}
