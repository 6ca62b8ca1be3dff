using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Trigger volume that applies its status effects to whatever effectable (a character, a
    /// destructible...) enters it. StatusEffectApplier adds effects at runtime, for example the
    /// effects of the spell that spawned this object. The owner, set through OwnedObject, is passed
    /// as the applier and is spared unless affectOwners is set.
    /// </summary>
    public class StatusEffectTrigger : MonoBehaviour, IOwnable
    {
        public List<LeveledStatusEffect> effects = new List<LeveledStatusEffect>();

        public bool affectOwners = false;

        /// <summary>
        /// Seconds before the same target can be affected again; a target with several colliders
        /// entering at once is affected once.
        /// </summary>
        public float reapplyDelay = 1f;

        OwnedObject IOwnable.OwnedObject => ownedObject;
        private OwnedObject ownedObject = new OwnedObject();

        private readonly Dictionary<IEffectable, float> lastApplied = new Dictionary<IEffectable, float>();

        private void OnTriggerEnter(Collider other)
        {
            if (effects == null || effects.Count == 0)
            {
                return;
            }

            IEffectable target = other.GetComponentInParent<IEffectable>();
            if (target == null)
            {
                return;
            }

            CharacterBase character = target as CharacterBase;
            if (!affectOwners && character != null && ownedObject.IsOwnedBy(character))
            {
                return;
            }

            if (lastApplied.TryGetValue(target, out float time) && time + reapplyDelay > Time.time)
            {
                return;
            }
            lastApplied[target] = Time.time;

            IEffectable applier = ownedObject.GetSingleOwner();
            foreach (LeveledStatusEffect effect in effects)
            {
                if (effect != null)
                {
                    target.ApplyEffect(effect, applier);
                }
            }
        }
    }
}
