/*
 * Defines an element asset for the chemistry system. Its reaction table maps other elements to
 * ReactorEvent assets, and it carries status effects and a dangerous flag that
 * CharacterElementReactor reads. TryTriggerEvent returns the event of the first entry that lists a
 * given element, while IsEventTriggered checks every entry for a match on both element and event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    namespace ChemistryEngine
    {
        [CreateAssetMenu(menuName = "Garrato/ChemistryEngine/Element")]
        public class Element : ScriptableObject
        {
            [SerializeField]
            private List<ReactorEventContainer> reactions;

            [SerializeField]
            private bool enableTemperature;
            [SerializeField]
            private int temperature;

            [SerializeField]
            private bool enableCharacterEffects;
            [SerializeField]
            private LeveledStatusEffect[] statusEffects;

            [SerializeField]
            public bool isDangerous = false;

            public LeveledStatusEffect[] StatusEffects { get { return statusEffects; } }

            /// <summary>
            /// Returns null when no entry lists the element; when several do, only the first
            /// entry's event is returned.
            /// </summary>
            public ReactorEvent TryTriggerEvent(Element reactWith)
            {
                foreach(ReactorEventContainer container in reactions)
                {
                    if(container.reactWith.Contains(reactWith))
                    {
                        return container.triggerEvent;
                    }
                }

                return null;
            }

            /// <summary>
            /// Unlike TryTriggerEvent, this looks past the first matching entry, so an element
            /// listed in several entries counts as triggering each of their events.
            /// </summary>
            public bool IsEventTriggered(Element reactWith, ReactorEvent eventToTrigger)
            {
                foreach (ReactorEventContainer container in reactions)
                {
                    if (container.reactWith.Contains(reactWith))
                    {
                        if(container.triggerEvent == eventToTrigger)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        [System.Serializable]
        public class ReactorEventContainer
        {
            public List<Element> reactWith;
            public ReactorEvent triggerEvent;
        }
    }
}
