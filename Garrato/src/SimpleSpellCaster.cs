/*
 * Interactable object that casts one randomly chosen spell from its list at its own position and
 * facing. The interaction is offered as enabled only while the list is non-empty. The cast level
 * is sampled from a LevelValue at the object's position, and the interactor can optionally be made
 * the spell's owner.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class SimpleSpellCaster : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private List<SpellData> spells;
        [SerializeField]
        private LevelValue level;
        [SerializeField]
        private bool makeInteractorOwner;

        GameObject IInteractable.GameObject => gameObject;

        InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
        {
            return new InteractionBaseData() { enabled = true, name = "Spell Caster" };
        }

        InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
        {
            // Reports the interaction as enabled only when at least one spell is configured, and
            // wires CastRandomSpell as the handler.
            return new InteractionData() { enabled = spells.Count > 0, value = "Cast Random Spell", onInteract = CastRandomSpell };
        }

        InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
        {
            return new InteractionData();
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound. For example, with 3 spells the
        /// index is 0, 1 or 2, each equally likely.
        /// </summary>
        private void CastRandomSpell(CharacterBase interactor)
        {
            if (spells.Count == 0)
            {
                return;
            }

            float lvl = level.GetValue(transform.position);

            // The same sampled level is used both for the spell's effect and for its visual level.
            SpellInstance instance = spells[Random.Range(0, spells.Count)].CreateSpellInstance(lvl, lvl, owner: makeInteractorOwner ? interactor : null);
            instance.ForceCast(transform.position, transform.forward);
        }
    }
}
