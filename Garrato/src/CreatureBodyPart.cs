/*
 * Lets a collider on part of a creature's body take hits by forwarding every IDamagable call to
 * the owning Creature, which SpawnCreature assigns.
 */
using UnityEngine;

namespace Garrato
{
    namespace Creature
    {
        public class CreatureBodyPart : MonoBehaviour, IDamagable
        {
            /// <summary>
            /// Hidden in the Inspector because it is set at spawn; every method dereferences it.
            /// </summary>
            [HideInInspector]
            public Creature creature;

            public bool CanDamage(CharacterBase attacker)
            {
                return creature.CanDamage(attacker);
            }

            HealthbarUIData IDamagable.GetHealthbarData()
            {
                return (creature as IDamagable).GetHealthbarData();
            }

            public float Damage(float damage, DamageContext context)
            {
                return creature.Damage(damage, context);
            }

            public float DamagePoint(float damage, Vector3 position, DamageContext context)
            {
                return creature.DamagePoint(damage, position, context);
            }
        }
    }
}
