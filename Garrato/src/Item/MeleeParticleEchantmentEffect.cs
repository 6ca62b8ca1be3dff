/*
 * Shows an enchantment's particle prefab on a weapon only during chosen hand states. OnEquip
 * caches the owner and the hand state handlers, subscribes to the melee handler's sheath, aim and
 * attack events, and creates particles at once if the current state already matches emitType. Each
 * event handler then creates or destroys the single particleInstance. CreateParticles parents that
 * instance to the item's visual and scales it to the weapon's trail length or generic size.
 * PassesFilter gates equip, unequip and visual application by item type.
 */
using System;
using UnityEngine;
using Garrato.Animation;

namespace Garrato.Item
{
    public class MeleeParticleEchantmentEffect : EnchantmentEffect
    {
        /// <summary>
        /// Unsheathed keeps particles while drawn, and UnsheathedOnly also hides them from aim
        /// start until a cancelled aim or a finished attack. Aiming shows them only while holding,
        /// AimingAndAttacking carries them from aim through the attack, Attacking shows them from a
        /// successful aim until the attack completes, and Always ignores sheathing.
        /// </summary>
        public enum EmitType
        {
            Always = 0,
            Unsheathed = 1,
            AimingAndAttacking = 2,
            Attacking = 3,
            Aiming = 4,
            UnsheathedOnly = 5, 
        }

        /// <summary>
        /// The bits start at 1 &lt;&lt; 1, so a zero value selects no item type and PassesFilter
        /// rejects every item.
        /// </summary>
        [Flags]
        public enum EmitFilter
        {
            Melee = 1 << 1,
            Ranged = 1 << 2,
            Throwing = 1 << 3,
            Ammo = 1 << 4,
            Other = 1 << 5,
        }

        [SerializeField]
        private EmitType emitType;
        [SerializeField]
        private EmitFilter emitFilter;
        /// <summary>
        /// When set, OnEquip creates particles even if no state branch matched, as it does for
        /// Always.
        /// </summary>
        [SerializeField]
        private bool alwaysForNonAimingOrMelee;
        [SerializeField]
        private GameObject emitParticlePrefab;
        /// <summary>
        /// When set, particles on a weapon trail are centred halfway between the trail's base and
        /// tip instead of at the base.
        /// </summary>
        [SerializeField]
        private bool applyTrailScaleCenterPosition;

        //Instance
        ItemHandStateHandler basicHandler;
        /// <summary>
        /// Null when the hand handler is not a melee one; then no state events are heard, and only
        /// the Unsheathed check or the Always fallback in OnEquip can create particles.
        /// </summary>
        MeleeHandStateHandler meleeHandler;
        CharacterBase character;
        /// <summary>
        /// The one particle clone; CreateParticles does nothing while it is set, so at most one
        /// exists per effect.
        /// </summary>
        GameObject particleInstance;

        /// <summary>
        /// Without attachTo, this falls back to the equipped PrimaryHandItem's attached object and
        /// gives up if there is none.
        /// </summary>
        private void CreateParticles(GameObject attachTo = null)
        {
            if(attachTo == null)
            {
                PrimaryHandItem handItem = EnchantmentInstance.EquipItem as PrimaryHandItem;
                if(handItem == null)
                {
                    return;
                }

                if(handItem.attachedObject != null)
                {
                    attachTo = handItem.attachedObject.GameObject;
                }
                else
                {
                    return;
                }
            }


            if(particleInstance != null)
            {
                return;
            }

            // The prefab is deactivated so the clone is created inactive and its components do not
            // start before colour, position and scale are set; the final SetActive(true) starts
            // it.
            emitParticlePrefab.SetActive(false);
            particleInstance = GameObject.Instantiate(emitParticlePrefab, attachTo.transform);
            emitParticlePrefab.SetActive(true);
            ColorApplier.Apply(new AppliedColor(EnchantmentInstance.EnchantmentData.customEnchantmentColor, true), particleInstance);

            particleInstance.transform.localPosition = Vector3.zero;
            var effectComponent = particleInstance.GetComponentInChildren<ParticleEchantmentEffectComponent>();

            MeleeWeaponTrail trail = attachTo.GetComponentInChildren<MeleeWeaponTrail>();
            GenericEnchantmentEffectItemComponent generic = attachTo.GetComponentInChildren<GenericEnchantmentEffectItemComponent>();
            if(effectComponent != null)
            {
                if(trail != null || generic != null)
                {
                    // The trail length wins over the generic size. For example, a tip 1.2 units
                    // from the base multiplies every listed shape scale and start Y size by 1.2.
                    float size = trail != null ? Vector3.Distance(trail._tip.transform.position, trail._base.transform.position) : generic.genericSize;
                    // Centre is the trail midpoint or trail base, chosen by
                    // applyTrailScaleCenterPosition; otherwise it is the generic transform or,
                    // without one, the effect component's own position.
                    var center = trail != null ? 
                        applyTrailScaleCenterPosition ?
                        Vector3.Lerp(trail._base.transform.position, trail._tip.transform.position, 0.5f) :
                        trail._base.transform.position : 
                        generic.genericTransform != null ? generic.genericTransform.position :
                        effectComponent.transform.position;

                    // The instance is moved to the centre only inside these loops, so with both
                    // lists empty it stays at attachTo's origin.
                    foreach(var particle in effectComponent.applyEmissionScale)
                    {
                        particleInstance.transform.position = center;
                        var shape = particle.shape;
                        shape.scale *= size;
                    }

                    foreach (var particle in effectComponent.applySize)
                    {
                        particleInstance.transform.position = center;

                        try
                        {
                            var main = particle.main;
                            // Only the Y start size multiplier is scaled; a failure is logged and
                            // the loop moves on to the next system.
                            main.startSizeYMultiplier *= size;
                        }
                        catch
                        {
                            Debug.LogError("Bruh");
                        }
                    }
                }
            }
            particleInstance.SetActive(true);
        }

        /// <summary>
        /// Clears the field at once, since Destroy only takes effect at the end of the frame, so
        /// CreateParticles can run again.
        /// </summary>
        private void DestroyParticles()
        {
            if (particleInstance != null)
            {
                GameObject.Destroy(particleInstance);
                particleInstance = null;
            }
        }

        public override void Init(EnchantmentInstance instance)
        {
            base.Init(instance);
        }

        /// <summary>
        /// Returns true at the first flag whose item type matches; an item of no flagged type gets
        /// false.
        /// </summary>
        private bool PassesFilter()
        {
            var item = EnchantmentInstance.EquipItem;

            if (emitFilter.HasFlag(EmitFilter.Melee)
                && item is MeleeItem)
            {
                return true;
            }

            if (emitFilter.HasFlag(EmitFilter.Ranged)
                && item is BowItem)
            {
                return true;
            }

            if (emitFilter.HasFlag(EmitFilter.Throwing)
                && item is ThrowingItem)
            {
                return true;
            }

            if (emitFilter.HasFlag(EmitFilter.Ammo)
                && item is ArrowItem)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates particles on the given visual only for the unsheathed and always types; other
        /// types wait for hand state events.
        /// </summary>
        public override void OnApplyToVisual(GameObject visual)
        {
            if(!PassesFilter())
            {
                return;
            }

            if (emitType == EmitType.Always || 
                emitType == EmitType.Unsheathed || 
                emitType == EmitType.UnsheathedOnly)
            {
                CreateParticles(visual);
            }
        }

        /// <summary>
        /// Destroys without the filter check; with no instance this does nothing.
        /// </summary>
        public override void OnUnApplyToVisual(GameObject visual)
        {
            DestroyParticles();
        }

        public override void OnEquip()
        {
            // Items outside the filter get no events and no particles; OnUnequip skips them by the
            // same check.
            if(!PassesFilter())
            {
                return;
            }

            character = EnchantmentInstance.CharacterOwner;
            basicHandler = (EnchantmentInstance.EquipItem as PrimaryHandItem)?.stateHandler;
            meleeHandler = basicHandler as MeleeHandStateHandler;

            if (meleeHandler != null)
            {
                meleeHandler.OnSheathCompletedEvent += OnSheathComplete;
                meleeHandler.OnUnsheathEvent += OnUnSheathComplete;
                meleeHandler.OnAttackCompleteEvent += OnAttackComplete;
                meleeHandler.OnAttackTriggerEvent += OnAttackTrigger;
                meleeHandler.OnHoldStartEvent += OnAimStart;
                meleeHandler.OnHoldStopEvent += OnAimEnd;
            }

            // Subscribed on the owner at equip time; UnRegisterEvents removes it through the
            // cached character.
            EnchantmentInstance.CharacterOwner.OnDeathEvent += OnDeath;

            // State checks run in order, and the first match creates particles and returns. For
            // example, an Attacking type equipped while idle matches none, so particles wait for a
            // successful aim unless alwaysForNonAimingOrMelee is set.
            if (basicHandler != null && basicHandler.state == ItemHandStateHandler.State.Unsheathed)
            {
                if (emitType == EmitType.Unsheathed ||
                emitType == EmitType.UnsheathedOnly)
                {
                    CreateParticles(null);
                    return;
                }
            }

            if (meleeHandler != null && meleeHandler.state == ItemHandStateHandler.State.Aiming)
            {
                if (emitType == EmitType.Aiming ||
                    emitType == EmitType.AimingAndAttacking)
                {
                    CreateParticles(null);
                    return;
                }
            }

            if (meleeHandler != null)
            {
                if (meleeHandler.state == ItemHandStateHandler.State.HardAttacking ||
                    meleeHandler.state == ItemHandStateHandler.State.QuickAttacking)
                {
                    if (emitType == EmitType.AimingAndAttacking ||
                        emitType == EmitType.Attacking)
                    {
                        CreateParticles(null);
                        return;
                    }
                }
            }

            // Fallback for Always, or for any type when alwaysForNonAimingOrMelee is set and no
            // state branch matched.
            if (emitType == EmitType.Always ||
                alwaysForNonAimingOrMelee)
            {
                CreateParticles();
                return;
            }
        }

        public override void OnUnequip()
        {
            if (!PassesFilter())
            {
                return;
            }

            // Particles go first because UnRegisterEvents leaves Unsheathed and Always particles
            // in place.
            DestroyParticles();
            UnRegisterEvents();
        }

        protected virtual void UnRegisterEvents()
        {
            if(character != null)
            {
                character.OnDeathEvent -= OnDeath;
            }

            if (meleeHandler != null)
            {
                meleeHandler.OnSheathCompletedEvent -= OnSheathComplete;
                meleeHandler.OnUnsheathEvent -= OnUnSheathComplete;
                meleeHandler.OnAttackCompleteEvent -= OnAttackComplete;
                meleeHandler.OnAttackTriggerEvent -= OnAttackTrigger;
                meleeHandler.OnHoldStartEvent -= OnAimStart;
                meleeHandler.OnHoldStopEvent -= OnAimEnd;
            }

            // On the owner's death, Unsheathed and Always particles stay visible; every other type
            // is removed.
            if (emitType != EmitType.Unsheathed &&
                emitType != EmitType.Always)
            {
                DestroyParticles();
            }
        }

        #region Events
        /// <summary>
        /// Sheathing removes particles for every type except Always.
        /// </summary>
        protected virtual void OnSheathComplete()
        {
            if (emitType != EmitType.Always)
            {
                DestroyParticles();
            }
        }

        protected virtual void OnUnSheathComplete()
        {
            if (emitType == EmitType.Unsheathed ||
                emitType == EmitType.UnsheathedOnly ||
                particleInstance == null && emitType == EmitType.Always)
            {
                CreateParticles();
            }
        }

        protected virtual void OnAimStart()
        {
            if(emitType == EmitType.UnsheathedOnly)
            {
                DestroyParticles();
            }

            if (emitType == EmitType.AimingAndAttacking ||
                emitType == EmitType.Aiming)
            {
                CreateParticles();
            }
        }

        protected virtual void OnAimEnd(bool attackSuccess)
        {
            // When attackSuccess is true, Attacking starts showing; UnsheathedOnly reappears here
            // only when it is false, and otherwise after OnAttackComplete.
            if ((emitType == EmitType.UnsheathedOnly && 
                !attackSuccess) ||
                (emitType == EmitType.Attacking && 
                attackSuccess))
            {
                CreateParticles();
            }

            // This reads as Aiming || (AimingAndAttacking && !attackSuccess): Aiming always hides
            // on release, while AimingAndAttacking keeps its particles through the attack that
            // follows.
            if (emitType == EmitType.Aiming ||
                emitType == EmitType.AimingAndAttacking && !attackSuccess)
            {
                DestroyParticles();
            }
        }

        protected virtual void OnAttackComplete()
        {
            // Attack-bound types hide when the attack finishes; UnsheathedOnly returns after being
            // hidden since aim start.
            if (emitType == EmitType.Attacking ||
                emitType == EmitType.AimingAndAttacking)
            {
                DestroyParticles();
            }

            if (emitType == EmitType.UnsheathedOnly)
            {
                CreateParticles();
            }
        }

        protected virtual void OnAttackTrigger(bool hardAttack)
        {
        }

        /// <summary>
        /// Drops the event subscriptions; particles follow the rule in UnRegisterEvents.
        /// </summary>
        protected virtual void OnDeath(DamageContext context)
        {
            UnRegisterEvents();
        }
        #endregion

        public override float GetAIValue(float level, CharacterBase owner = null)
        {
            return 0f;
        }
    }
}
