using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// An ability a character can know and put into an ability slot; using it applies its status
    /// effect to the character and starts a cooldown of CoolDownTime seconds on that slot.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Character/Ability")]
    public class CharacterAbility : ScriptableObject
    {
        [SerializeField] private string abilityName;
        [SerializeField, TextArea] private string abilityDescription;
        [SerializeField] private Sprite abilityIcon;
        [SerializeField] private Color abilityColor = Color.white;
        [SerializeField] private float coolDownTime = 10f;
        [SerializeField] private LeveledStatusEffect statusEffect;

        public string AbilityName => abilityName;
        public string AbilityDescription => abilityDescription;
        public Sprite AbilityIcon => abilityIcon;
        public Color AbilityColor => abilityColor;
        public float CoolDownTime => coolDownTime;
        public LeveledStatusEffect StatusEffect => statusEffect;
    }
}
