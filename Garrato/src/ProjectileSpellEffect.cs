/*
 * Fires one or more projectile objects from the caster and turns each hit into damage, status
 * effects, a sub-spell cast, sounds and visuals. OnHandAttack picks a cast point and takes the aim
 * direction. ForceCast splits the shot into projectiles, each with a share of the damage, and
 * ShootMissile spawns each projectile and hooks its OnHit event. OnSpellHit then applies the
 * effect at the impact point. The isHardAttack field is shared by these steps: it is set on
 * attack, and each hit callback briefly restores the value its projectile was fired with. A speed
 * modifier registered while the spell is drawn slows the owner while aiming.
 */
using Garrato.AI;
using Garrato.Item;
using System.Collections.Generic;
using UnityEngine;
using Garrato.Utility;

namespace Garrato
{
    [System.Serializable]
    public class ProjectileSpellEffect : SpellEffect, IRangedSpellEffect
    {
        public enum ProjectileSpellEvent
        {
            None,
            OnAttack,
            OnSheath,
            OnUnsheath,
            OnAim,
            OnStopAim,
        }

        public enum AOEDamageSelfType
        {
            NoSelf,
            NoSelfIfNPC,
            YesSelf,
        }

        [SerializeField] protected GameObject projectilePrefab;

        [SerializeField]
        [Tooltip(
            "If null will use projectilePrefab")]
        protected GameObject hardAttackProjectilePrefab;

        [SerializeField] protected Vector3 projectileRotation;
        [SerializeField] protected ProjectileSettings projectileSettings;
        [SerializeField] protected bool castFromHandBone;

        [SerializeField] protected bool enableMultiProjectile;
        [SerializeField] protected LeveledInt multiProjectileCount = new LeveledInt(1, 1);
        [SerializeField] protected LeveledFloat multiProjectileSpread = new LeveledFloat(10f, 0f);
        [SerializeField] protected LeveledFloat minMultiProjectileSpread = new LeveledFloat(5f, 0f);
        [SerializeField] protected bool multiProjectileRandomSpread;
        [SerializeField] protected float hardAttackDamageMultiplier;
        [SerializeField] protected LeveledFloat damage = new LeveledFloat();
        [SerializeField] protected DamageType damageType;

        [SerializeField] protected List<LeveledLeveledStatusEffect> effectsOnHit
            = new List<LeveledLeveledStatusEffect>();

        [SerializeField] protected LeveledFloat areaOfEffect = new LeveledFloat(0f, 0f);
        [SerializeField] protected GameObject aoeVisual;
        [SerializeField] protected bool setAoeVisualScale = true;
        [SerializeField] protected bool applyColorToAoe = true;

        [SerializeField] protected AOEDamageSelfType aoeDamageSelf = AOEDamageSelfType.NoSelfIfNPC;
        [SerializeField] protected bool friendlyFireAOE;

        [SerializeField] protected LeveledFloat aimMovementSpeedMultiplier = new LeveledFloat();

        [SerializeField] protected bool attachShootSoundToProjectile;
        [SerializeField] protected List<RaltadexAudioClip> onShootSounds;
        [SerializeField] protected List<RaltadexAudioClip> onHitSounds;

        [SerializeField] protected VisualEffect visualEffectsOnCast;
        [SerializeField] protected VisualEffect visualEffectsOnCastHard;
        [SerializeField] protected VisualEffect visualEffectsOnCrit;
        [SerializeField] protected VisualEffect visualEffectsOnHitAny;
        [SerializeField] protected VisualEffect visualEffectsOnHitCharacter;
        [SerializeField] protected VisualEffect visualEffectsOnHitSurface;

        [SerializeField] protected SubSpellReference onProjectileHit;

        private bool isHardAttack;
        private bool isAiming;

        /// <summary>
        /// Passes on the result of projectileSettings.CalculateTrajectory. The direction is
        /// normalized only when that call succeeds; otherwise it holds whatever the call wrote.
        /// </summary>
        bool IRangedSpellEffect.GetAimDirection(
            Vector3 startPosition, Vector3 targetPosition, CharacterBase caster, float spellLevel, out Vector3 direction)
        {
            bool success =
                projectileSettings.CalculateTrajectory(startPosition, targetPosition, out direction);

            if (success)
            {
                direction = Vector3.Normalize(direction);
            }

            return success;
        }

        public override void OnSheath()
        {
            base.OnSheath();

            // Removes the speed modifier added in OnUnsheath, so the sheathed spell no longer
            // changes movement speed.
            Owner.Stats.ModifyBaseSpeed.UnregisterMod(ModifyBaseSpeed);
        }

        public override void OnUnsheath()
        {
            base.OnUnsheath();

            // Clears the aim flag before registering, so drawing the spell does not slow the owner
            // until OnHandAimStart sets the flag again.
            isAiming = false;
            Owner.Stats.ModifyBaseSpeed.RegisterMod(ModifyBaseSpeed);
        }

        public override void OnHandAimStart()
        {
            base.OnHandAimStart();
            isAiming = true;
        }

        public override void OnHandAimStop(bool attackSuccess)
        {
            base.OnHandAimStop(attackSuccess);
            isAiming = false;
        }

        /// <summary>
        /// Speed modifier on the owner's base speed, registered while the spell is drawn. While
        /// aiming it scales the value by the level's multiplier: base speed 5 with multiplier 0.5
        /// gives 2.5. Otherwise it returns the value unchanged.
        /// </summary>
        private float ModifyBaseSpeed(float value)
        {
            if (isAiming)
            {
                return aimMovementSpeedMultiplier.GetValue(Level) * value;
            }
            else
            {
                return value;
            }
        }

        public override Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips(float level)
        {
            var result = new Dictionary<LeveledStatusEffect, string>();

            // Effects whose tooltip is null or empty are left out, so the dictionary can hold
            // fewer entries than effectsOnHit.
            foreach (var effect in effectsOnHit)
            {
                string tooltip =
                    effect.StatusEffect.GetTooltip(effect.Level.GetValue(level),
                        effect.Lifetime.GetValue(level));

                if (!string.IsNullOrEmpty(tooltip))
                {
                    result.Add(effect.GetLeveledStatusEffect(level), tooltip);
                }
            }

            return result;
        }

        public override void OnHandAttack(bool isHardAttack)
        {
            // Stored for ShootMissile and OnSpellHit, where it picks the projectile prefab and the
            // extra damage multiplier.
            this.isHardAttack = isHardAttack;

            Vector3 castPosition;
            Vector3 castDirection;

            // The hand bone position is used as it is; the first-person forward offset below
            // applies only to the shoot-position branch.
            if (castFromHandBone)
            {
                castPosition = Owner.avatar.FindBoneFromList("righthand").position;
            }
            else
            {
                castPosition = Owner.GetShootPosition(); //shoot origin
                PlayerCharacter asPlayer = Owner as PlayerCharacter;
                // For a first-person player, the origin is pushed 0.2 units along the aim
                // direction.
                if (asPlayer != null && asPlayer.cameraController.firstPerson)
                {
                    castPosition += Owner.GetAimDirection() * 0.2f;
                }
            }

            castDirection = Owner.GetAimDirection();
            ForceCast(castPosition, castDirection);

            // The hard-attack cast visual plays in addition to the normal cast visual below, not
            // instead of it.
            if (isHardAttack)
            {
                visualEffectsOnCastHard?.PlayEffect(castPosition);
            }

            visualEffectsOnCast?.PlayEffect(castPosition);
        }

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            // With multi-projectile off, a single projectile carries the full damage (multiplier
            // 1).
            if (!enableMultiProjectile)
            {
                ShootMissile(position, direction, 1f);
            }
            else
            {
                // Each projectile gets 1/count of the damage, so count 4 gives 0.25 each. If count
                // is 0, the loop runs zero times and no projectile is fired.
                int count = multiProjectileCount.GetValue(Level);
                float spread = multiProjectileSpread.GetValue(Level); //in degrees

                float minSpread = minMultiProjectileSpread.GetValue(Level);

                for (int i = 0; i < count; i++)
                {
                    Vector3 newDirection;

                    if (multiProjectileRandomSpread)
                    {
                        // The factor (i + 0.5 - count/2) centres the indices on zero: for count 3
                        // it is -1, 0 and 1, so the middle projectile's angles are all 0 whatever
                        // the random draw. Each axis draws its own random angle in [-spread,
                        // spread], scaled by that factor.
                        float angleX = (i + 0.5f - count / 2f) * Random.Range(-spread, spread);

                        float angleY = (i + 0.5f - count / 2f) * Random.Range(-spread, spread);
                        float angleZ = (i + 0.5f - count / 2f) * Random.Range(-spread, spread);

                        // Non-zero angles smaller in size than minSpread are pushed out to
                        // ±minSpread. With minSpread 5, an angle of 2 becomes 5 and -3 becomes -5;
                        // an angle of exactly 0 is left as it is.
                        if (angleX > 0f && angleX < minSpread)
                        {
                            angleX = minSpread;
                        }

                        if (angleX < 0f && angleX > -minSpread)
                        {
                            angleX = -minSpread;
                        }

                        if (angleY > 0f && angleY < minSpread)
                        {
                            angleY = minSpread;
                        }

                        if (angleY < 0f && angleY > -minSpread)
                        {
                            angleY = -minSpread;
                        }

                        if (angleZ > 0f && angleZ < minSpread)
                        {
                            angleZ = minSpread;
                        }

                        if (angleZ < 0f && angleZ > -minSpread)
                        {
                            angleZ = -minSpread;
                        }

                        // The rotated vector is added to the original direction rather than used
                        // alone, so the result is not unit length. With every angle at 0 it is
                        // twice the direction.
                        newDirection = Quaternion.Euler(new Vector3(angleX, angleY, angleZ)) * direction + direction;
                    }
                    else
                    {
                        // Fixed spread fans the projectiles around the Y axis in even steps. Count
                        // 3 with spread 10 gives -10, 0 and 10 degrees; count 2 gives -5 and 5.
                        float angle = (i + 0.5f - count / 2f) * spread;
                        newDirection = Quaternion.Euler(new Vector3(0f, angle, 0f)) * direction;
                    }

                    ShootMissile(position, newDirection, 1f / count);
                }
            }

            // With sounds not attached, onShootSounds also plays once at the cast position after
            // the volley, besides the sound ShootMissile plays for each projectile.
            if (!attachShootSoundToProjectile)
            {
                SoundManager.PlayAudioAtPoint(onShootSounds, position);
            }
        }

        private void ShootMissile(Vector3 position, Vector3 direction, float damageMultiplier)
        {
            // A local copy shadows the field, so the hard-attack swap leaves the configured prefab
            // unchanged.
            GameObject projectilePrefab = this.projectilePrefab;

            if (isHardAttack && hardAttackProjectilePrefab != null)
            {
                projectilePrefab = hardAttackProjectilePrefab;
            }

            GameObject obj = Object.Instantiate(projectilePrefab);
            // The rotation is set before CreateSimpleProjectile places the object at the given
            // position and direction.
            obj.transform.rotation = Quaternion.Euler(projectileRotation);
            Projectile missile = Projectile.CreateSimpleProjectile(obj, projectileSettings, position, direction);

            missile.onHitSounds = onHitSounds;

            missile.owner = Owner;
            bool firedAsHardAttack = isHardAttack;
            // The closure captures this projectile's damage share and attack kind so each hit uses
            // the values it was fired with.
            missile.OnHit +=
                (pos, dam, hit) =>
                {
                    // The current flag is saved and restored in finally. OnSpellHit thus sees this
                    // projectile's attack kind, while the effect's own value, possibly set by a
                    // later attack, survives the hit even if OnSpellHit throws.
                    bool currentHardAttack = isHardAttack;
                    isHardAttack = firedAsHardAttack;
                    try
                    {
                        OnSpellHit(missile.owner, pos, dam, hit, damageMultiplier);
                    }
                    finally
                    {
                        isHardAttack = currentHardAttack;
                    }
                };

            // Attached sounds follow the projectile's transform; otherwise they play once at its
            // spawn point.
            if (attachShootSoundToProjectile)
            {
                SoundManager.PlayAudioAtTransform(onShootSounds, missile.transform);
            }
            else
            {
                SoundManager.PlayAudioAtPoint(onShootSounds, missile.transform.position);
            }
        }

        /// <summary>
        /// Applies one projectile's impact. It casts the sub-spell, spawns the AOE visual, collects
        /// the characters to affect, deals damage and status effects to them, damages a
        /// non-character target and plays the hit visuals. damagable is the object struck and
        /// hitCharacter the character struck, if any.
        /// </summary>
        private void OnSpellHit(CharacterBase caster, Vector3 position, IDamagable damagable,
            CharacterBase hitCharacter, float damageMultiplier)
        {
            // The sub-spell fires on every hit, with or without AOE, using a fixed forward
            // direction.
            onProjectileHit?.Cast(spellInstance, position, Vector3.forward);

            float aoe = areaOfEffect.GetValue(Level);

            if (aoe > 0f && aoeVisual != null)
            {
                // The AOE visual takes its tint from the first on-hit status effect; with none, or
                // one without a color, no color is passed.
                AppliedColor appliedColor = effectsOnHit.Count > 0 && effectsOnHit[0]?.StatusEffect.Color != null
                    ? new AppliedColor(effectsOnHit[0]?.StatusEffect.Color, applyColorToAoe)
                    : null;

                VisualEffectUtilities.SpawnAOEEffect(aoeVisual, position, setAoeVisualScale, aoe, caster,
                    appliedColor);
            }

            List<CharacterAIUtility.CharacterHit> hits = new List<CharacterAIUtility.CharacterHit>();

            // With an AOE radius, the sphere query takes the place of the direct hit, so
            // hitCharacter is used only when aoe is 0 or less.
            if (aoe > 0f)
            {
                bool hitSelf = false;

                // Self-hit rules: YesSelf includes the caster, and NoSelfIfNPC includes it only
                // when the caster is not a NonPlayerCharacter, which also covers a null caster.
                // NoSelf leaves hitSelf false.
                if (aoeDamageSelf == AOEDamageSelfType.YesSelf)
                {
                    hitSelf = true;
                }
                else if (aoeDamageSelf == AOEDamageSelfType.NoSelfIfNPC)
                {
                    hitSelf = (caster as NonPlayerCharacter) == null;
                }

                // NPC casters always pass true for friendly fire; other casters, including null,
                // use friendlyFireAOE.
                bool friendlyFire = (caster as NonPlayerCharacter) == null ? friendlyFireAOE : true;

                Drawing.Draw.WireSphere(position, aoe, Color.red);

                foreach (var hit in CharacterAIUtility.SphereHitAllCharacters(position, aoe, caster, friendlyFire,
                             hitSelf))
                {
                    if (hit.character != null)
                    {
                        hits.Add(hit);
                    }
                }
            }
            else if (hitCharacter != null)
            {
                // A direct hit with no caster is allowed; otherwise the caster's AllowedToDamage
                // decides.
                if (caster == null || caster.AllowedToDamage(hitCharacter))
                {
                    hits.Add(new CharacterAIUtility.CharacterHit
                    {
                        character = hitCharacter,
                        hitPosition = position,
                    });
                }
            }

            // Example: damage 30 split over 3 projectiles gives 10 per hit; on a hard attack with
            // hardAttackDamageMultiplier 2 it becomes 20.
            float baseDamage = damage.GetValue(Level) * damageMultiplier;

            if (isHardAttack)
            {
                baseDamage *= hardAttackDamageMultiplier;
            }

            foreach (var hit in hits)
            {
                // The status effects below are applied to every collected character even when
                // baseDamage is 0 or less, so a zero-damage spell still delivers its effects.
                if (baseDamage > 0f)
                {
                    DamageContext dmgContext = new DamageContext(hit.character, caster, DamageForm.magic)
                    {
                        damageType = this.damageType,
                    };

                    if (caster != null)
                    {
                        // The crit chance multiplier grows linearly with intelligence: with add 1,
                        // mult 0.02 and intelligence 50, it is 1 + 0.02 × 50 = 2.
                        int iStat = caster.Stats.attributes.GetStat(CoreStats.intelligence).Value;

                        dmgContext.criticalHitChanceMultiplier =
                            RPGBalanceSheet.Instance.spellCritAttributeAdd +
                            RPGBalanceSheet.Instance.spellCritAttributeMult * iStat;
                    }

                    hit.character.Stats.DamagePoint(baseDamage, hit.hitPosition, dmgContext);
                }

                foreach (var effect in effectsOnHit)
                {
                    hit.character.ApplyEffect(effect.GetLeveledStatusEffect(Level), caster);
                }
            }

            // Non-character objects take damage only on non-AOE hits, and they receive baseDamage
            // without the greater-than-zero check used for characters.
            if (aoe <= 0f && damagable != null && damagable as CharacterBase == null)
            {
                //Crude solution to check whether object is 
                //character or not
                DamageContext dmgContext = new DamageContext(null, caster, DamageForm.magic);
                damagable.DamagePoint(baseDamage, position, dmgContext);
            }

            visualEffectsOnHitAny?.PlayEffect(position, Owner);


            // The character and surface visuals are exclusive, chosen by whether a character was
            // struck; the any-hit visual above plays in both cases.
            if (hitCharacter != null)
            {
                visualEffectsOnHitCharacter?.PlayEffect(position, Owner);
            }
            else
            {
                visualEffectsOnHitSurface?.PlayEffect(position, Owner);
            }
        }
    }
}
