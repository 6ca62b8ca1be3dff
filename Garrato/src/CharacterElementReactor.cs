/*
 * Applies an element's status effects to a character when an element component first touches it,
 * and again on every periodic tick while it stays in contact. Both handlers use the same gate: the
 * other component must allow status effects and carry an element type with an element, and it must
 * either allow dangerous effects or hold an element that is not dangerous.
 */
using UnityEngine;

namespace Garrato
{
    namespace ChemistryEngine
    {
        public class CharacterElementReactor : ElementReactor
        {
            /// <summary>
            /// Must be assigned before any contact, since both handlers call into it without a null
            /// check.
            /// </summary>
            public CharacterBase character;

            protected override void OnElementEnter(ElementComponent elementComponent, Collision collision = null)
            {
                if(elementComponent.AllowStatusEffects() && elementComponent.elementType != null && elementComponent.elementType.element != null)
                {
                    // A dangerous element still applies when its source allows dangerous effects,
                    // so a SimpleElementReactor with applyDangerousEffects off blocks only its
                    // dangerous elements.
                    if(elementComponent.AllowDangerousEffects() || elementComponent.elementType.element.isDangerous == false)
                    {
                        character.ApplyEffects(elementComponent.elementType.element.StatusEffects, null, StatusEffectVisibility.ShowEverywhere, true);
                    }                   
                }
            }

            protected override void OnElementTick(ElementComponent elementComponent)
            {
                if (elementComponent.AllowStatusEffects() && elementComponent.elementType != null && elementComponent.elementType.element != null)
                {
                    if (elementComponent.AllowDangerousEffects() || elementComponent.elementType.element.isDangerous == false)
                    {
                        character.ApplyEffects(elementComponent.elementType.element.StatusEffects, null, StatusEffectVisibility.ShowEverywhere, true);
                    }
                }
            }
        }
    }
}
