/*
 * Adds a leveled status effect to every trigger listed on each applier found on a GameObject or
 * its active children. Repeated calls add the same effect again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class StatusEffectApplier : MonoBehaviour
    {
        public List<StatusEffectTrigger> triggers;
        public void Apply(LeveledStatusEffect effect)
        {
            foreach (StatusEffectTrigger trigger in triggers)
            {
                trigger.effects.Add(effect);
            }
        }

        public static void Apply(LeveledStatusEffect effect, GameObject applyTo)
        {
            StatusEffectApplier[] appliers = applyTo.GetComponentsInChildren<StatusEffectApplier>();
            foreach (StatusEffectApplier applier in appliers)
            {
                applier.Apply(effect);
            }
        }
    }
}
