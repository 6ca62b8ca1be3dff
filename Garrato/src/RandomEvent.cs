/*
 * A base ScriptableObject for random events. By default it may always trigger and triggering does
 * nothing, and subclasses override both methods.
 */
using UnityEngine;

namespace Garrato
{
    public class RandomEvent : ScriptableObject
    {
        public virtual bool CanTrigger()
        {
            return true;
        }

        public virtual void Trigger()
        {

        }
    }
}
