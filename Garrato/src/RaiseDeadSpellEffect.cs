/*
 * Revives a targeted dead body as an NPC that can serve the caster. The base targetter, built by
 * CreateTargetter with the hold visuals, supplies the body, and CanCastSpell requires one.
 * OnCastTarget plays a start visual at the body, then after spawnDelay calls SummonAtLocation.
 * That method strips the body's saved character data, revives it, and sets allegiance, following,
 * lifetime, companion status and a core status effect according to the flags.
 */
using System;
using Garrato.AI;
using Garrato.Item;
using UnityEngine;
using Garrato.Utility;

namespace Garrato
{
    [Serializable]
    public class RaiseDeadSpellEffect : TargetGenericSpellEffect<DeadBodyContainer>
    {
        [Header("Targetting")] public LeveledFloat targetDistance = new LeveledFloat(3f, 0f);
        [SerializeField] protected bool allyWithCaster = true;
        [SerializeField] protected bool makeCompanion = true;
        [SerializeField] protected bool followOwner = true;

        public VisualEffect onHoldStartEffect = new VisualEffect();
        public VisualEffect onHoldStopEffect = new VisualEffect();
        public VisualEffect onHoldLoopEffect = new VisualEffect();
        public VisualEffect onSpawnStartEffect = new VisualEffect();
        public VisualEffect onSpawnEffect = new VisualEffect();

        [Header("Settings")]
        [SerializeField] protected LeveledFloat lifetime;
        [SerializeField] protected bool destroyOnDeath;
        [SerializeField] protected FollowPackage followPackage;
        [SerializeField] protected StatusEffectData coreStatusEffect;
        [SerializeField] protected float spawnDelay;
        
        public GameObject attachToDeadBodyHover;
        public GameObject attachToDeadBodyOnUse;
        protected float attachToDeadBodyOnUseTimer;
        
        /// <summary>
        /// Reach for picking a dead body, read from the level-scaled value each time it is asked
        /// for.
        /// </summary>
        protected override float TargetDistance => targetDistance.GetValue(Level);

        protected override SpellEffectUtilities.GenericTargetter<DeadBodyContainer> CreateTargetter()
        {
            SpellEffectUtilities.GenericTargetter<DeadBodyContainer> targetter =
                new SpellEffectUtilities.GenericTargetter<DeadBodyContainer>();

            targetter.SetVisualEffects(onHoldStartEffect, onHoldStopEffect, onHoldLoopEffect, attachToDeadBodyHover);
            return targetter;
        }

        protected override void OnHoldTargetStart(DeadBodyContainer target)
        {
        }

        protected override void OnHoldTargetStop(DeadBodyContainer target)
        {
        }

        /// <summary>
        /// Every dead body is an acceptable target; the only extra checks are in CanCastSpell.
        /// </summary>
        protected override bool AllowTarget(DeadBodyContainer target)
        {
            return true;
        }

        public override bool CanCastSpell()
        {
            if (!base.CanCastSpell())
            {
                return false;
            }

            // With makeCompanion on, casting is refused once the owner has reached the cap for
            // necromanced companions.
            if (makeCompanion && Owner.Relationships.IsCompanionTypeCapped(CompanionType.Necromanced))
            {
                return false;
            }

            return targetter.TargetedObject != null;
        }

        private void SummonAtLocation(DeadBodyContainer target, Vector3 position)
        {
            onSpawnEffect.PlayEffect(position);
            //Swap character data

            CharacterData data = target.GetSavedCharacterData();

            // The revived character starts without the dead character's graphs, modules and
            // starting factions.
            data.characterGraphs.ClearValue();
            data.modules.ClearValue();
            data.startingFactions.ClearValue();
            // The name comes from the race when it has one, so race name "Skeleton" gives "Raised
            // Skeleton". An empty race name falls back to the character name, giving "Raised "
            // plus that name.
            data.CharName = String.IsNullOrEmpty(data.Race.raceName.Get()) ? "Raised " + data.CharName : "Raised " + data.Race.raceName.Get();

            //Character created from this data will be a copy, so mutating it will not change anything in the dead body

            NonPlayerCharacter summoned = target.Revive(true, true, false, null, data);
            // Moves the body to the spawn position captured in OnCastTarget.
            target.transform.position = position;

            summoned.Relationships.CreateState();

            if (allyWithCaster)
            {
                summoned.Relationships.SetOverrider(Owner.Record);
                summoned.Relationships.SetFlipMode(true);
            }

            if (followOwner)
            {
                // The follow package gets a fresh instance from the asset and instance data
                // pointing at the owner's record, then joins the summon's idle AI stack.
                AIPackageAsset newPackage = followPackage.CreatePackageInstance();

                FollowPackage.FollowPackageInstanceData newData = new FollowPackage.FollowPackageInstanceData();
                newData.followCharacter = Owner.Record.GetReference();
                newData.enable = true;

                summoned.aiController.IdleStack.AddChild(newPackage, newData);
            }

            // A lifetime of 0 or less sets no kill timer.
            if (lifetime.GetValue(Level) > 0f)
            {
                summoned.KillTimerController.SetKillTimer(lifetime.GetValue(Level));
            }

            if (makeCompanion)
            {
                Owner.Relationships.AddCompanion(summoned.Record, CompanionType.Necromanced);
            }

            // The core status effect is applied at the spell's level with the owner as source,
            // whatever the flags above.
            var effect = new LeveledStatusEffect(coreStatusEffect, Level);

            summoned.ApplyEffect(effect, Owner);
        }

        protected override void OnCastTarget(DeadBodyContainer target)
        {
            SkinnedMeshRenderer renderer =
                (SkinnedMeshRenderer)target.GetComponentInChildren(typeof(SkinnedMeshRenderer), true);

            // Uses the root bone of the first skinned mesh found in the children, inactive ones
            // included, and falls back to the container's transform. The same position serves the
            // start visual and the later spawn.
            Vector3 position = renderer != null ? renderer.rootBone.position : target.transform.position;

            onSpawnStartEffect.PlayEffect(position);

            if (attachToDeadBodyOnUse != null)
            {
                CoroutineManager.RunDelayingCoroutine(attachToDeadBodyOnUseTimer, () =>
                {
                    // The body can be destroyed during the delay; Unity's overloaded null check
                    // skips the work then.
                    if (target != null)
                    {
                        UnityEngine.Object.Instantiate(attachToDeadBodyOnUse, target.transform);
                    }
                });
            }

            // The spawn position is captured before the delay, so the summon appears where the
            // start visual played; a destroyed body cancels the summon.
            CoroutineManager.RunDelayingCoroutine(spawnDelay, () =>
            {
                if (target != null)
                {
                    SummonAtLocation(target, position);
                }
            }); //wait a bit so the player can see
        }
    }
}
