/*
 * Message types that describe AI-relevant events: damage, kills, status effects, spell casts,
 * lockpicking, destroying owned objects and enemy yells. Victim messages add three values: who was
 * hurt, how much a relationship changes and what bounty the event carries. Damage and kill
 * messages read the victim from their DamageContext, so that context must be set before those
 * getters are called.
 */
using UnityEngine;

namespace Garrato
{
    public abstract class AIMessage
    {

    }

    public class EmptyAIMessage : AIMessage
    {

    }

    /// <summary>
    /// Subclasses supply the affected party, a relationship change and a bounty amount for the
    /// event.
    /// </summary>
    public abstract class VictimAIMessage : AIMessage
    {
        public abstract IDamagable GetVictim();
        public abstract float GetRelationshipModifier();
        public abstract int GetBounty();
    }

    public class ApplyEffectAIMessage : VictimAIMessage
    {
        public StatusEffectInstance statusEffect;
        public CharacterBase targetCharacter;

        public override IDamagable GetVictim() { return targetCharacter; }

        /// <summary>
        /// Applying a status effect changes neither relationship nor bounty; both values are zero.
        /// </summary>
        public override float GetRelationshipModifier()
        {
            return 0;
        }

        public override int GetBounty()
        {
            return 0;
        }
    }

    public class CastSpellAIMessage : AIMessage
    {
        public SpellInstance spell;
    }

    public class DamageAIMessage : VictimAIMessage
    {
        public DamageContext context;
        public override IDamagable GetVictim() { return context.victim; }

        public override float GetRelationshipModifier()
        {
            return RPGBalance.Instance.damageReduceRelationshipBy;
        }

        public override int GetBounty()
        {
            // Damage doesn't contribute as much if the player is attacking an enemy.
            if (context.victim != null && context.attacker != null && context.victim.Relationships.CalculateRelationship(context.attacker, false) <= -2.5f)
            {
                // Only halved when both parties exist and the victim already rates the attacker at
                // -2.5 or lower; integer division rounds down, so a bounty of 15 gives 7.
                return RPGBalance.Instance.attackBounty / 2;
            }
            else
            {
                return RPGBalance.Instance.attackBounty;
            }
        }
    }

    public class DestroyAIMessage : AIMessage
    {
        public IOwnable ownable;
    }

    public class EnemyYellAIMessage : AIMessage
    {
        public CharacterBase yeller;
        public CharacterBase attacker;
    }

    public class KillAIMessage : VictimAIMessage
    {
        public DamageContext context;
        public override IDamagable GetVictim() { return context.victim; }

        public override float GetRelationshipModifier()
        {
            // A fixed -6 is used here, while damage reads its value from RPGBalance.
            return -6.0f;
        }

        public override int GetBounty() { return RPGBalance.Instance.killBounty; }
    }

    public class LockpickAIMessage : AIMessage
    {
        public IOwnable ownable;
    }
}
