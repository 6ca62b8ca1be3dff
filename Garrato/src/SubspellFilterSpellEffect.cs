/*
 * Gates casting: the spell can be cast only when the named sub-spell exists and every one of its
 * effects allows casting. A missing sub-spell logs an error and blocks the cast.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Garrato
{
    [System.Serializable]
    public class SubspellFilterSpellEffect : SpellEffect
    {
        public string subspell;

        public override bool CanCastSpell()
        {
            // The local variable shadows the field; this.subspell is the name being looked up.
            var subspell = spellInstance.GetSubSpell(this.subspell);
            if (subspell == null)
            {
                Debug.LogError($"Could not find sub spell {this.subspell}");
                return false;
            }
            // Stops at the first effect that refuses, so later effects are not queried.
            foreach (var effect in subspell.effects)
            {
                if (!effect.CanCastSpell())
                    return false;
            }

            return true;
        }
    }
}
