/*
 * One application of a StatusEffectData to a target. The constructor deep-copies each Effect from
 * the asset with Odin and calls Init on it, so state is never shared between instances.
 * CreateState, for a new application, or LoadState, for a restore from a StatusEffectState, then
 * binds the target, starts the timer, subscribes to the target's status-apply event and may start
 * visuals. Update is polled and returns false once the lifetime has run out, and Remove tears down
 * particles and effects and unsubscribes. SaveState records each effect's state in list order, and
 * LoadState matches them back by index.
 */
using Garrato.RecordSystem;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class StatusEffectInstance
    {
        public enum ApplyType { None, Self, Target }

        public StatusEffectData statusEffect { get; private set; }
        public IEffectable target { get; private set; }
        public IEffectable applier { get; private set; }
        public CharacterBase ApplierCharacter => applier as CharacterBase;
        public CharacterBase TargetCharacter => target as CharacterBase;
        public CharacterRecord ownerRecord {get; private set; }

        /// <summary>
        /// Replacements this instance created while weakening; they are exempt from being weakened
        /// again and from blacklist removal in OnStatusEffectApply.
        /// </summary>
        private List<StatusEffectInstance> instancesWeakened = new List<StatusEffectInstance>();


        /// <summary>
        /// Time.time at which lifetime counting starts; SetRemainingLifetime shifts it instead of
        /// changing lifetime.
        /// </summary>
        private float startTime;

        public float level { get; private set; }
        /// <summary>
        /// A lifetime of -1 means the effect never expires.
        /// </summary>
        public float lifetime { get; private set; }
        public bool saveState { get; private set; }
        public bool isRemoved { get; set; }
        public StatusEffectVisibility visibility { get; set; }

        private GameObject spawnedParticles;

        private List<Effect> effects;

        public StatusEffectInstance(StatusEffectData statusEffect, float level, float lifetime, StatusEffectVisibility visibility, bool saveState)
        {
            this.statusEffect = statusEffect;
            this.lifetime = lifetime;
            this.level = level;
            this.visibility = visibility;
            this.saveState = saveState;
            effects = new List<Effect>();

            for (int i = 0; i < statusEffect.effects.Count; i++)
            {
                // Deep copy so per-instance state stays separate; effects is in the same order as
                // statusEffect.effects.
                var effect = SerializationUtility.CreateCopy(statusEffect.effects[i]) as Effect;
                effect.Init(this);
                effects.Add(effect);
            }
        }

        public void SetLevel(float level)
        {
            this.level = level;
        }

        /// <summary>
        /// Example: lifetime 10, started at t=0, now t=4 (6 left); SetRemainingLifetime(8) adds 2,
        /// giving startTime 2 and 8 left. With lifetime -1 only startTime moves, and expiry is
        /// unaffected.
        /// </summary>
        public void SetRemainingLifetime(float remainingLifetime)
        {
            startTime += remainingLifetime - GetRemainingLifetime();
        }

        public float GetRemainingLifetime()
        {
            if (lifetime == -1)
            {
                return -1;
            }
            else
            {
                // Goes negative once the lifetime has passed.
                return lifetime + startTime - Time.time;
            }
        }

        /// <summary>
        /// Returns false without touching the target or any effect when the life-mode check fails.
        /// </summary>
        public bool CreateState(IEffectable target, IEffectable applier)
        {
            if (target is CharacterBase targetCharacter)
            {
                // Only CharacterBase targets are filtered; other IEffectable targets always pass.
                if (!StatusEffectData.MatchesLifeMode(statusEffect.onlyApplyToLifeMode, targetCharacter.characterData.Race.lifeMode.Get()))
                {
                    return false;
                }
            }

            this.target = target;
            this.applier = applier;
            startTime = Time.time;
            if (ApplierCharacter != null)
            {
                ownerRecord = ApplierCharacter.Record;
            }

            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].CreateState();
            }


            // Blacklisted statuses are removed before weakening runs, so a status in both lists is
            // removed and not weakened.
            for (int i = 0; i < statusEffect.blacklistStatusEffects.Count; i++)
            {
                target.RemoveEffect(statusEffect.blacklistStatusEffects[i]);
            }

            for (int i = 0; i < statusEffect.weakenStatusEffects.Count; i++)
            {
                var weakend = target.GetCurrentStatusEffect(statusEffect.weakenStatusEffects[i]);
                if (weakend != null)
                {
                    // An instance at level 1 or below is only removed, with no replacement, when
                    // allowRemovalIfFullWeaken is set.
                    if (weakend.level > 1 || statusEffect.allowRemovalIfFullWeaken)
                    {
                        WeakenEffect(weakend);
                    }
                }
            }

            // From here on, every later application on this target reaches OnStatusEffectApply;
            // Remove unsubscribes by passing false.
            target.RegisterOnStatusEffectApply(OnStatusEffectApply);
            if (visibility.HasFlag(StatusEffectVisibility.ShowParticles))
            {
                PlayVisuals();
            }
            return true;
        }

        public void LoadState(IEffectable target, StatusEffectState state)
        {
            this.target = target;
            // The applier comes back from its record reference, and the cast gives null if there
            // is no reference or the record is not an IEffectable.
            applier = state.applierCharacter?.GetRecord<CharacterRecord>() as IEffectable;
            startTime = Time.time;

            target.RegisterOnStatusEffectApply(OnStatusEffectApply);

            // Saved states are matched to effects by index, so the asset's effect list must keep
            // the count and order it had when saved.
            for (int i = 0; i < state.effectStates.Count; i++)
            {
                effects[i].LoadState(state.effectStates[i]);
            }

            if (visibility.HasFlag(StatusEffectVisibility.ShowParticles))
            {
                PlayVisuals();
            }
        }

        public StatusEffectState SaveState()
        {
            var state = new StatusEffectState();
            state.statusEffect = statusEffect;
            state.level = level;
            state.remainingLifetime = GetRemainingLifetime();
            // Null when the applier is not a CharacterBase.
            state.applierCharacter = ApplierCharacter?.Record.GetReference();
            state.effectStates = new List<EffectState>();
            state.visibility = visibility;

            foreach (var effect in effects)
            {
                state.effectStates.Add(effect.SaveState());
            }
            return state;
        }


        //weaken and replace here with status effect given amount of weaken
        private void WeakenEffect(StatusEffectInstance statusEffectInstance)
        {
            // The original is always removed; a replacement is only made above level 1. Example:
            // level 3 with a weakenAmount of 1 at this instance's level gives level 2 with the
            // same remaining lifetime; a weakenAmount of 5 is clamped to 0.
            target.RemoveEffect(statusEffectInstance);
            if (statusEffectInstance.level > 1)
            {
                float newLevel = Mathf.Max(statusEffectInstance.level - statusEffect.weakenAmount.GetValue(level), 0f);
                // The replacement takes this instance's visibility and saveState, not those of the
                // instance being weakened.
                StatusEffectInstance weakenedStatusEffectInstance = statusEffectInstance.statusEffect.CreateStatusEffectInstance(newLevel, statusEffectInstance.GetRemainingLifetime(), visibility, saveState);
                // Added before ApplyEffect so that, if the apply reaches OnStatusEffectApply, the
                // replacement is skipped.
                instancesWeakened.Add(weakenedStatusEffectInstance);
                target.ApplyEffect(weakenedStatusEffectInstance, statusEffectInstance.applier);
            }
        }

        /// <summary>
        /// Runs for each status later applied to the target while this instance is subscribed, and
        /// applies the weaken and blacklist rules to it.
        /// </summary>
        private void OnStatusEffectApply(StatusEffectInstance instance)
        {
            if (statusEffect.weakenWhileActive)
            {
                if (!instancesWeakened.Contains(instance))
                {
                    if (statusEffect.weakenStatusEffects.Contains(instance.statusEffect))
                    {
                        if (instance.level > 1 || statusEffect.allowRemovalIfFullWeaken)
                        {
                            WeakenEffect(instance);
                        }
                    }
                }
            }


            // Removes later-applied instances in the blacklist list while active, except
            // replacements created by this instance.
            if (statusEffect.blacklistWhileActive && statusEffect.blacklistStatusEffects.Contains(instance.statusEffect) && !instancesWeakened.Contains(instance))
            {
                target.RemoveEffect(instance);
            }
        }

        /// <summary>
        /// The sound plays at the applier's transform, so with no applier there is no sound;
        /// particles are still created.
        /// </summary>
        public void PlayVisuals()
        {
            if (statusEffect.onApplySound != null)
            {
                if (applier != null)
                {
                    SoundManager.PlayAudioAtTransform(statusEffect.onApplySound, applier.GetTransform(), Vector3.zero, MixerGroup.sfx);
                }
            }

            CreateParticles();
        }

        private void CreateParticles()
        {
            // If particles from an earlier call still exist and have no ParticleSystem, or a
            // looping one, nothing new spawns; a non-looping one lets a second copy spawn.
            if (spawnedParticles != null)
            {
                //status effect called twice before particle removed
                var particles = spawnedParticles.GetComponentInChildren<ParticleSystem>();
                if (particles == null)
                {
                    return;
                }
                if (particles.main.loop)
                {
                    return;
                }
            }

            if (statusEffect.particlePrefab == null)
            {
                return;
            }
            // The prefab is turned off before Instantiate so the clone starts inactive and can be
            // placed and set up before its Awake runs; the prefab is turned back on at once.
            statusEffect.particlePrefab.SetActive(false);
            spawnedParticles = GameObject.Instantiate(statusEffect.particlePrefab);
            statusEffect.particlePrefab.SetActive(true);



            //move particles to correct location
            if (statusEffect.attachParticles)
            {
                spawnedParticles.transform.parent = target.GetTransform();
                spawnedParticles.transform.localPosition = Vector3.zero;
            }
            else
            {
                // When not attached, the particles are placed once at the target's position and do
                // not follow it.
                spawnedParticles.transform.position = target.GetTransform().position;
            }


            //add color component
            var colorApplier = spawnedParticles.GetComponentInChildren<ColorApplier>();
            // An existing ColorApplier in the prefab is reused; otherwise one is added and given
            // every child ParticleSystem.
            if (colorApplier == null)
            {
                colorApplier = spawnedParticles.AddComponent<ColorApplier>();
                colorApplier.particleSystems = new List<ParticleSystem>(spawnedParticles.GetComponentsInChildren<ParticleSystem>());
            }
            colorApplier.Apply(statusEffect);

            if (statusEffect.disableParticleRotation)
            {
                if (statusEffect.attachParticles)
                {
                    // Only attached particles get the rotation lock, since they are the ones that
                    // turn with the character.
                    var spawnedParticlesScript = spawnedParticles.AddComponent<StatusEffectParticles>();
                    spawnedParticlesScript.DisableCharacterRotation = true;
                }
            }



            // Activating here runs Awake on StatusEffectParticles, which records this rotation as
            // the one to hold.
            spawnedParticles.SetActive(true);
        }

        /// <summary>
        /// Polled each tick; every effect updates before the expiry check, so effects still get one
        /// update in the frame the lifetime ends. A false result means expired.
        /// </summary>
        public bool Update()
        {
            foreach (var effect in effects)
            {
                effect.Update();
            }

            if (lifetime != -1)
            {
                if ((startTime + lifetime) < Time.time)
                {
                    return false;
                }

                // Also catches the case where the remaining time is exactly zero.
                if (GetRemainingLifetime() == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void Remove()
        {
            // When destroyParticlesOnRemove is false, spawned particles are left in the scene.
            if (statusEffect.destroyParticlesOnRemove && spawnedParticles != null)
            {
                // A StatusEffectParticles component handles its own fading or destroying; without
                // one, the particles are destroyed at once.
                var spawnedParticlesScript = spawnedParticles.GetComponent<StatusEffectParticles>();
                if (spawnedParticlesScript != null)
                {
                    spawnedParticlesScript.OnStatusEffectEnd();
                }
                else
                {
                    GameObject.Destroy(spawnedParticles);
                }
            }

            foreach (var effect in effects)
            {
                effect.Remove();
            }

            isRemoved = true;
            // Passing false unsubscribes the handler added in CreateState or LoadState.
            target.RegisterOnStatusEffectApply(OnStatusEffectApply, false);
        }
    }
}
