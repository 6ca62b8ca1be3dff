/*
 * A background AI state asset that reacts to what its character hears, sees and suffers, turning
 * those events into blackboard detection entries and relationship or bounty changes. OnEnter
 * subscribes five handlers to the character's events, and OnLeave removes them unless the state is
 * being destroyed. Detection is written to the shared blackboard keys "detected",
 * "detectedPosition" and "detectedSecretCharacter". A float "giveup" entry compared with Time.time
 * mutes some reactions until it expires. ApplyBountyRelationship is the common path that damage
 * and witnessed offences use to lower the relationship and possibly add a bounty.
 */
using System;
using Garrato.Avatar;
using Garrato.Item;
using Animancer;
using UnityEngine;
using UnityEngine.AI;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/States/Humanoid Background")]
    public class CharacterBackgroundAIState : AIState
    {
        /// <summary>
        /// Each of these four flags enables one branch of CharacterOwner_OnVisualMessage; when a
        /// flag is false, that kind of witnessed offence gets no bounty or relationship penalty
        /// from this state.
        /// </summary>
        public bool attackOnIlligalCast;

        public bool attackOnLockpick;

        public bool attackOnDestroyOwnable;

        public bool attackOnSteal;

        /// <summary>
        /// The five subscriptions here must match the five removals in OnLeave, or a handler would
        /// stay attached after the state is left.
        /// </summary>
        public override void OnEnter()
        {
            base.Character.OnDamageEvent += CharacterOwner_OnDamage;
            base.Character.sensorsController.OnDetectSound += CharacterOwner_OnDetectSound;
            base.Character.pickpocketController.OnPickpocketFail += CharacterOwner_OnPickpocketFail;
            base.Character.sensorsController.OnVisualMessage += CharacterOwner_OnVisualMessage;
            base.Character.OnDamageCharacterEvent += CharacterOwner_OnDamageCharacter;
        }

        public override void OnLeave(bool destroyed)
        {
            // Handlers are detached only when the state is left without being destroyed; on
            // destruction this state does no unsubscription.
            if (!destroyed)
            {
                base.Character.OnDamageEvent -= CharacterOwner_OnDamage;
                base.Character.sensorsController.OnDetectSound -= CharacterOwner_OnDetectSound;
                base.Character.pickpocketController.OnPickpocketFail -= CharacterOwner_OnPickpocketFail;
                base.Character.sensorsController.OnVisualMessage -= CharacterOwner_OnVisualMessage;
                base.Character.OnDamageCharacterEvent -= CharacterOwner_OnDamageCharacter;
            }
        }

        /// <summary>
        /// Marks the sound's owner as detected if this character's relationship with the owner is
        /// -3 or lower. Otherwise an enemy yell makes it hostile when this character is a direct
        /// ally of the yeller and the yeller's relationship with the attacker is below -5. Example:
        /// relationships of -3 and -2.9 give hostile and not hostile respectively.
        /// </summary>
        private void CharacterOwner_OnDetectSound(float strength, Vector3 position, CharacterBase owner, AIMessage data)
        {
            if (!base.Character.aiController.CanTargetOthers.RunStack(true))
            {
                return;
            }
            // While the stored "giveup" time is still in the future, sounds are ignored entirely.
            if (base.Blackboard.ContainsVariable("giveup") && base.Blackboard.GetValue<float>("giveup") > Time.time)
            {
                return;
            }
            bool isHostile = false;
            if (base.Character.Relationships.CalculateRelationship(owner) <= -3f)
            {
                isHostile = true;
            }
            else if (data is EnemyYellAIMessage enemyYellAIMessage && base.Character.Relationships.AreDirectAllies(enemyYellAIMessage.yeller) && enemyYellAIMessage.yeller.Relationships.CalculateRelationship(enemyYellAIMessage.attacker) < -5f)
            {
                // Adds a "yell" mod of -4 against the attacker's record; the detection below still
                // records the sound owner, not the attacker.
                base.Character.Relationships.AddRelationshipMod(enemyYellAIMessage.attacker.Record, "yell", -4f);
                isHostile = true;
            }
            if (isHostile)
            {
                base.Blackboard.SetValue("detected", value: true);
                base.Blackboard.SetValue("detectedPosition", owner.transform.position);
                base.Blackboard.SetValue("detectedSecretCharacter", owner);
                if (owner != null)
                {
                    DebugExtension.DebugWireSphere(owner.transform.position, Color.red, 0.1f, 1f, true);
                }
            }
        }

        private void CharacterOwner_OnDamage(float damage, DamageContext context)
        {
            if (!base.Character.aiController.CanTargetOthers.RunStack(true))
            {
                return;
            }
            // Damage with no attacker or self-inflicted damage is ignored; any other hit clears
            // "giveup" so the character can react again at once.
            if (context.attacker != null && context.attacker != base.Character)
            {
                if (base.Blackboard.ContainsVariable("giveup"))
                {
                    base.Blackboard.RemoveVariable("giveup");
                }
                CharacterBase attacker = context.attacker;
                // A hit from a direct ally that is a non-player character is forgiven unless that
                // ally is currently targeting this character.
                if (attacker != null && base.Character.Relationships.AreDirectAllies(attacker) && attacker is NonPlayerCharacter nonPlayerCharacter && nonPlayerCharacter.aiController.Targetter.CurrentTarget != base.Character)
                {
                    return;
                }
                if (!base.Character.EnemyTracker.AlliedEnemySpawned(context.attacker))
                {
                    if (!context.disableBounty)
                    {
                        // A light hit on a nearly healthy character uses the weaker penalty:
                        // health above 90% of maximum and damage at most 5% of maximum. Example:
                        // maximum 100, health 95, damage 5 gives 0.95 and 0.05, so the weak value
                        // applies; damage 6 uses the full one. Both values are negated, and the
                        // bounty is 0, so only the relationship drops.
                        if (base.Character.Stats.health.Value / base.Character.Stats.health.MaximumValue.Value > 0.9f && damage / base.Character.Stats.health.MaximumValue.Value <= 0.05f)
                        {
                            ApplyBountyRelationship(context.attacker, 0, 0f - RPGBalance.Instance.damageReduceRelationshipByWeak, 0);
                        }
                        else
                        {
                            ApplyBountyRelationship(context.attacker, 0, 0f - RPGBalance.Instance.damageReduceRelationshipBy, 0);
                        }
                    }
                    // After that penalty, a relationship of -3 or lower makes the character
                    // broadcast a DamageAIMessage from the attacker at its own eye position, voice
                    // the attack and mark the attacker as detected.
                    if (base.Character.Relationships.CalculateRelationship(context.attacker) <= -3f)
                    {
                        DamageAIMessage data = new DamageAIMessage
                        {
                            context = context
                        };
                        CharacterManager.Instance.SendVisualAIMessage(context.attacker, base.Character.EyePosition, data);
                        base.Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.seeAttack);
                        base.Blackboard.SetValue("detected", value: true);
                        base.Blackboard.SetValue("detectedPosition", context.attacker.transform.position);
                        base.Blackboard.SetValue("detectedSecretCharacter", context.attacker);
                        DebugExtension.DebugWireSphere(context.attacker.transform.position, Color.green, 0.4f, 1f, true);
                    }
                }
            }
        }

        /// <summary>
        /// A failed pickpocket changes no relationship here; it only clears "giveup", voices the
        /// theft and records the thief as detected.
        /// </summary>
        private void CharacterOwner_OnPickpocketFail(BaseItem item, CharacterBase thief)
        {
            if (!base.Character.aiController.CanTargetOthers.RunStack(true))
            {
                return;
            }
            if (thief != null)
            {
                if (base.Blackboard.ContainsVariable("giveup"))
                {
                    base.Blackboard.RemoveVariable("giveup");
                }
                base.Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.seeSteal);
                base.Blackboard.SetValue("detected", value: true);
                base.Blackboard.SetValue("detectedPosition", thief.transform.position);
                base.Blackboard.SetValue("detectedSecretCharacter", thief);
                DebugExtension.DebugWireSphere(thief.transform.position, Color.green, 0.1f, 1f, true);
            }
        }

        /// <summary>
        /// Picks the first of this character's factions that has bounty enabled and does not
        /// include the sender. If one exists, a stacking "generic-bounty" mod that is not saved on
        /// unload is added, plus a bounty only when the bounty is positive. The callers pass the
        /// message hash code along with that bounty. With no such faction, the relationship is
        /// changed directly and any bounty is dropped.
        /// </summary>
        private void ApplyBountyRelationship(CharacterBase sender, int bounty, float relationshipValue, int hashCode)
        {
            Faction faction = null;
            foreach (Faction ownFaction in base.Character.Relationships.Factions)
            {
                if (ownFaction.enableBounty && !sender.Relationships.Factions.Contains(ownFaction))
                {
                    faction = ownFaction;
                    break;
                }
            }
            if (faction != null)
            {
                CharacterRelationshipState.RelationshipMod relationship = new CharacterRelationshipState.RelationshipMod
                {
                    relationship = relationshipValue,
                    saveStateOnUnload = false
                };
                base.Character.Relationships.AddRelationshipMod(sender.Record, "generic-bounty", relationship, CharacterRelationshipController.ModOverrideType.Stack);
                if (bounty > 0)
                {
                    base.Character.Relationships.AddBounty(sender, bounty, hashCode);
                }
            }
            else
            {
                base.Character.Relationships.ModifyRelationshipWith(sender, relationshipValue);
            }
        }

        /// <summary>
        /// Dealing damage to anyone clears "giveup", so an active fight is not cut short by an
        /// earlier give-up time.
        /// </summary>
        private void CharacterOwner_OnDamageCharacter(float damage, DamageContext target)
        {
            if (base.Blackboard.ContainsVariable("giveup"))
            {
                base.Blackboard.RemoveVariable("giveup");
            }
        }

        /// <summary>
        /// Checks the message against each offence type in turn. The steal, destroy, lockpick and
        /// cast checks each require their flag, and the object checks also require that the act is
        /// illegal for the sender and the object is owned by this character.
        /// </summary>
        private void CharacterOwner_OnVisualMessage(CharacterBase sender, Vector3 position, AIMessage messageData)
        {
            if (!base.Character.aiController.CanTargetOthers.RunStack(true))
            {
                return;
            }
            if (attackOnSteal && messageData is StealAIMessage stealAIMessage && (stealAIMessage.itemPickup != null || stealAIMessage.container != null))
            {
                // The owner is taken from the item pickup when present, otherwise from the
                // container.
                OwnedObject ownedObject = ((stealAIMessage.itemPickup != null) ? stealAIMessage.itemPickup.owner : stealAIMessage.container.owner);
                if (ownedObject != null && ownedObject.IsIlligal(sender) && ownedObject.IsOwnedBy(base.Character))
                {
                    base.Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.seeSteal);
                    // The penalty scales with the stolen item's value and is clamped to between -6
                    // and -0.5. Example: with a value of 100 and a mod of 0.02 it is -2; a value
                    // of 1000 gives -20, clamped to -6. The bounty is the value times
                    // stealBountyMult, rounded.
                    float relationshipValue = Mathf.Clamp(-1f * stealAIMessage.stolenItem.GetFullItemMoneyValue() * RPGBalance.Instance.stealItemValueRelationshipMod, -6f, -0.5f);
                    int bounty = Mathf.RoundToInt((float)stealAIMessage.stolenItem.GetFullItemMoneyValue() * RPGBalance.Instance.stealBountyMult);
                    ApplyBountyRelationship(sender, bounty, relationshipValue, messageData.GetHashCode());
                }
            }
            if (messageData is EnemyYellAIMessage)
            {
                // This return also skips every later check for this message while "giveup" lies in
                // the future.
                if (base.Blackboard.ContainsVariable("giveup") && base.Blackboard.GetValue<float>("giveup") > Time.time)
                {
                    return;
                }
                EnemyYellAIMessage enemyYellAIMessage = messageData as EnemyYellAIMessage;
                // Unlike the sound handler, a seen yell only adds the -4 "yell" mod when the
                // attacker is still above -3, and sets no detection.
                if (base.Character.Relationships.AreDirectAllies(enemyYellAIMessage.yeller) && base.Character.Relationships.CalculateRelationship(enemyYellAIMessage.attacker) > -3f)
                {
                    base.Character.Relationships.AddRelationshipMod(enemyYellAIMessage.attacker.Record, "yell", -4f);
                }
            }
            if (attackOnDestroyOwnable && messageData is DestroyAIMessage destroyAIMessage && destroyAIMessage.ownable.OwnedObject.IsIlligal(sender) && destroyAIMessage.ownable.OwnedObject.IsOwnedBy(base.Character))
            {
                base.Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.seeSteal);
                ApplyBountyRelationship(sender, RPGBalance.Instance.breakObjectBounty, -3f, messageData.GetHashCode());
            }
            if (attackOnLockpick && messageData is LockpickAIMessage lockpickAIMessage && lockpickAIMessage.ownable.OwnedObject.IsIlligal(sender) && lockpickAIMessage.ownable.OwnedObject.IsOwnedBy(base.Character))
            {
                base.Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.seeSteal);
                ApplyBountyRelationship(sender, RPGBalance.Instance.lockpickBounty, -3f, messageData.GetHashCode());
            }
            // The illegal cast check has no ownership test and plays no voice; direct allies of
            // this character are exempt.
            if (attackOnIlligalCast && messageData is CastSpellAIMessage castSpellAIMessage && castSpellAIMessage.spell.SpellData.isIlligal && !base.Character.Relationships.AreDirectAllies(sender))
            {
                ApplyBountyRelationship(sender, RPGBalance.Instance.illigalSpellcastBounty, -3f, messageData.GetHashCode());
            }
            if (!(messageData is VictimAIMessage victimAIMessage))
            {
                return;
            }
            if (base.Blackboard.ContainsVariable("giveup") && base.Blackboard.GetValue<float>("giveup") > Time.time)
            {
                return;
            }
            // A victim message brings its own bounty and relationship modifier. They apply only
            // when the victim is a direct ally other than this character itself.
            if (base.Character.Relationships.AreDirectAllies(victimAIMessage.GetVictim() as CharacterBase) && (victimAIMessage.GetVictim() as CharacterBase) != base.Character)
            {
                ApplyBountyRelationship(sender, victimAIMessage.GetBounty(), victimAIMessage.GetRelationshipModifier(), messageData.GetHashCode());
            }
        }
    }
}
