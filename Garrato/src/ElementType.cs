/*
 * Pairs an element with an amount. GetRatioWith divides the other amount by this one, so this at 2
 * and the other at 4 gives 2; an own amount of zero gives infinity or NaN under float division.
 */
using UnityEngine;

namespace Garrato
{
    namespace ChemistryEngine
    {
        [System.Serializable]
        public class ElementType
        {
            [SerializeField]
            public Element element;

            [SerializeField]
            public float amount;

            public ElementType(Element element, float amount)
            {
                this.element = element;
                this.amount  = amount;
            }

            public float GetRatioWith(ElementType other)
            {
                return other.amount / amount;
            }
        }
    }
}
