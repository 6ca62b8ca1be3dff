/*
 * Pairs one character ability with a quick-use cooldown value, and reports that value as a
 * fraction of the ability's cooldown time; for example, 2 of 8 gives 0.25.
 */
using UnityEngine;

namespace Garrato.Item
{
    public class CharacterAbilitySlot
    {
        public CharacterAbility AbilityInstance { get; private set; }
        public float QuickUseCooldown { get; set; }
        public float QuickUseCooldownPercentage
        {
            get
            {
                return QuickUseCooldown / AbilityInstance.CoolDownTime;
            }
        }

        public CharacterAbilitySlot(CharacterAbility abilityInstance)
        {
            AbilityInstance = abilityInstance;
        }
    }
}
