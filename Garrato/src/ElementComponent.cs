/*
 * Marks an object as carrying an element that ElementReactor components detect on contact. Virtual
 * hooks let subclasses refuse reactions, status effects or dangerous effects. TriggerElementChange
 * notifies each reactor that is currently subscribed to OnElementChangeEvent.
 */
using UnityEngine;

namespace Garrato
{
    namespace ChemistryEngine
    {
        public class ElementComponent : MonoBehaviour
        {
            [SerializeField]
            public ElementType elementType;

            public System.Action<ElementComponent> OnElementChangeEvent;


            //Used if you want to toggle dangerous effects, like harming someone who is in fire instead of burning down
            public virtual bool AllowDangerousEffects()
            {
                return true;
            }

            /// <summary>
            /// Lets reactors that are touching this object re-evaluate after its element changes;
            /// with no subscribers nothing happens.
            /// </summary>
            public void TriggerElementChange()
            {
                if(OnElementChangeEvent != null)
                {
                    OnElementChangeEvent(this);
                }
            }

            [SerializeField]
            public bool allowCharacterEffects = true;

            public virtual bool AllowStatusEffects()
            {
                return allowCharacterEffects;
            }

            /// <summary>
            /// ElementReactor checks this on trigger entry only, not on collision entry.
            /// </summary>
            public virtual bool AllowReaction(ElementReactor reactor)
            {
                return true;
            }
        }
    }
}
