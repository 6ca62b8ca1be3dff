/*
 * Runs a ranged NPC attack as a per-frame state machine: while the target is beyond maxDistance,
 * in the move-closer phase or out of sight, Update walks the NPC toward it; otherwise it turns
 * toward an aim point, starts an animation and, after configured delays, spawns a muzzle prefab,
 * plays shoot sounds and fires one or more volleys. Init must run before Update because it resets
 * the per-attack flags and rolls the move-closer decision. Each projectile gets a hit handler that
 * filters repeat and friendly hits before dealing damage, and GetCost rates the attack from
 * distance and line of sight.
 */
using Garrato.AI;
using Garrato.Avatar;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A ranged attack that shoots projectiles at the target.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Simple Projectile Attack")]
    public class SimpleProjectileAttack : CharacterAttack
    {
        #region Attack Settings
        [Tooltip("The delay(in seconds) to wait before attacking after the attack animation begins.")]
        public float attackDelay = 0f;
        /// <summary>
        /// Counted from the start of the shooting window (attack start plus attackDelay), and
        /// completion also waits until every volley has been fired.
        /// </summary>
        [Tooltip("The delay(in seconds) to wait after projectile is shoot. The animation does not cancel before this delay is passed.")]
        public float attackTime;
        [Tooltip("The max speed with which the enemy can rotate towards the target.")]
        public float rotateSpeed;
        [Tooltip("The movement rotate speed, when moving.")]
        public float moveRotateSpeed;
        /// <summary>
        /// Used both when turning the body in Update and when picking the aim point in
        /// ShootMissile, unless a duplicate volley reuses the first volley's aim.
        /// </summary>
        [Tooltip("If the missile should aim ahead to hit moving targets. Does not work with leading missiles.")]
        public bool aimAhead = false;
        [Tooltip("Multiplier for the aim ahead.")]
        public float aimAheadMultiplier = 1f;
        [Tooltip("The settings for the projectile this enemy shoots.")]
        public ProjectileSettings projectileSettings = null;
        [Tooltip("if the missiles should follow the enemys position like as a leading missile.")]
        public bool followEnemy = false;
        [Tooltip("If follow enemy is true, this is the speed the missiles will follow the enemy with.")]
        public float followSpeed;
        [Tooltip("The prefabs of the projectiles to launch.")]
        public List<GameObject> projectileMeshes;
        [Tooltip("If this should be limited by the direction its looking. For example if it the backward check doesn't allow 10m behind target, this shouldn't consider the target position there when aiming.")]
        public bool restrainByLookDirection = true;

        [Tooltip("The game object that will be spawned when the missile hits.")]
        public List<GameObject> spawnsOnHit;
        [Tooltip("The maximum distance the target can be away from the enemy to perform this attack.")]
        public float maxDistance = 100f;
        [Tooltip("The bone from which the missiles will be spawned from.")]
        public string spawnBone;
        [Tooltip("Minimum distance between the attacker and enemy.")]
        public float minDistance = 0f;
        [Tooltip("Chance to move closer instead of pursuing (for a few seconds), so the NPC doesn't just start circle strafing from far away.")]
        [Range(0f, 1f)]
        public float moveCloserChance;
        [Tooltip("Minmum time to move closer if movecloser is chosen.")]
        public float moveCloserMinimumTime = 2f;
        [Tooltip("Maximum time to move closer if movecloser is chosen.")]
        public float moveCloserMaximumTime = 4f;
        [Tooltip("Minimum distance from target to stop moving closer.")]
        public float moveCloserMinimumDistanceFromTarget = 1.5f;
        [Tooltip("If a custom animation should be used instead of the AnimationID.")]
        public AnimationClipSelection customAnimation;
        [Tooltip("The animation-id of the shoot animation. Will probably corespond to ID-10000. If -1, nothing will start.")]
        public float animationID;
        [Tooltip("The time to fade to the animation if using a custom animation.")]
        public float customAnimationFade = 0.1f;
        [Tooltip("The status effects that will be applied to the target character if the missile hits.")]
        public List<LeveledLeveledStatusEffect> applyEffectsOnTarget;
        [Tooltip("Multiplier for the damage if it's using the lockon-function of the shield.")]
        public float damageMultiplier = 1f;
        [Tooltip("If the missile can hit enemies that are not the targeted one.")]
        public bool friendlyFire = false;
        [Tooltip("The head look at behaviour.")]
        public CharacterAvatar.LookAtMode headLookAtMode = CharacterAvatar.LookAtMode.head;
        [Tooltip("Voice delay between voices.")]
        public float pursueVoiceDelay = 5f;
        [Tooltip("The cost multiplier for performing the attack.")]
        public float costMultiplier = 1.0f;
        [Tooltip("The distant multiplier cost per meter out of max distance.")]
        public float costDistance = 8f;
        [Tooltip("How many projectiles the enemy shoots.")]
        public int projectileCount = 1;
        [Tooltip("The distance between each projectile (in angles)")]
        public float spread;
        /// <summary>
        /// Total number of volleys including the first; values of 0 or 1 both give a single volley.
        /// </summary>
        [Tooltip("The times the projectiles are duplicated.")]
        public int duplicateCount = 1;
        [Tooltip("The delay between each duplicated projectile.")]
        public float duplicateDelay;
        [Tooltip("If duplicated projectiles should have the same shooting direction as the initial batch.")]
        public bool duplicateSameDirectionAsInitial = false;
        [Tooltip("If projectiles that have already been shot should be able to damage the same target multiple times.")]
        public bool damageMultipleTimes = false;
        [Tooltip("Prefab that should be spawned when the attack starts. This could be a muzzle fire or whathaveyou. Used for extra visibility for when AI is attacking.")]
        public GameObject spawnOnAttackPrefab;
        [Tooltip("Bone on which the prefab spawns on.")]
        public string spawnOnAttackBone;
        [Tooltip("Rotation offset from the parent bone.")]
        public Vector3 spawnOnAttackRotationOffset;
        [Tooltip("delay until the prefab spawns.")]
        public float spawnOnAttackDelay;
        [Tooltip("Whether or not the prefab should be attached to the bone it's spawned on.")]
        public bool attachOnAttackPrefab;
        [Tooltip("Whether or not the object should rotate towards the target.")]
        public bool rotateTowardsTargetOnAttackPrefab;
        [Tooltip("If the projectiles can be blocked.")]
        public bool allowBlock = true;
        [Tooltip("Delay for when the shoot sound is played after start.")]
        public float onShootSoundDelay;
        [Tooltip("The sounds that play when the AI shoots this projectile.")]
        public List<RaltadexAudioClip> onShootSounds;
        #endregion
        #region Modules
        [Header("Modules")]
        [Tooltip("The moveback state")]
        public CharacterAIUtility.MoveBackState movebackState = new CharacterAIUtility.MoveBackState();
        [Tooltip("The strafe state.")]
        public CharacterAIUtility.StrafeState strafeState = new CharacterAIUtility.StrafeState();
        #endregion
        #region Variables
        /// <summary>
        /// Per-attack state lives on this asset instance; Init resets most of it before each
        /// attack.
        /// </summary>
        private bool hasStartedAttack;
        private float attackStartTime = 0f;
        private float startTime = 0f;
        private List<IDamagable> damagedEntities = new List<IDamagable>();
        private bool hasAttacked;
        private bool playedSound = false;
        /// <summary>
        /// Not reset in Init, so the pursue-voice cooldown carries over between attacks on this
        /// instance; starting at 0, the first bark waits until Time.time exceeds pursueVoiceDelay.
        /// </summary>
        private float pursueVoiceTime;
        #endregion
        #region Private-Variables
        private int duplicateIndex = 0;
        private bool spawnedPrefab;
        /// <summary>
        /// Volleys fired so far in this attack; it gates the duplicate delay, the attack voice and
        /// whether a shot counts as a duplicate.
        /// </summary>
        private int duplicateSpawnedCount = 0;
        private float lastShotTime = 0f;
        private bool moveCloser = false;
        private float moveCloserTime;
        private Vector3 initialImpulse;
        /// <summary>
        /// Aim point of the most recent non-duplicate volley; duplicates reuse it when
        /// duplicateSameDirectionAsInitial is set.
        /// </summary>
        private Vector3 initialEnemyPosition;
        /// <summary>
        /// Target position last sent to the navigator; MoveToTarget skips re-pathing while the
        /// target stays within 0.2 m of it.
        /// </summary>
        private Vector3 targetCharacterPosition;
        #endregion
        /// <summary>
        /// Starts the attack.
        /// </summary>
        /// <param name="owner">The NPC performing the attack.</param>
        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);

            hasStartedAttack = false;
            hasAttacked = false;
            playedSound = false;
            spawnedPrefab = false;
            duplicateSpawnedCount = 0;
            // Clearing here lets each target be damaged again in a new attack when
            // damageMultipleTimes is off.
            damagedEntities.Clear();
            startTime = Time.time;
            // Random.Range for floats can return either end, so with moveCloserChance 0.3 roughly
            // 30% of attacks begin with a move-closer phase; 0 never does.
            moveCloser = moveCloserChance > UnityEngine.Random.Range(0f, 1f);
            // Phase length in seconds, counted from startTime; with the defaults it is between 2
            // and 4 s.
            moveCloserTime = UnityEngine.Random.Range(moveCloserMinimumTime, moveCloserMaximumTime);
        }

        /// <summary>
        /// Any time a composite attack stops performing an attack this is called so the attack can handle cancellation if nesessary.
        /// This returns true by default.
        /// </summary>
        /// <returns>True if the attack is allowed to be auto cancelled.</returns>
        public override bool CanAutoCancelAttack()
        {
            // Auto-cancel is permitted only after the shooting animation has begun; while the NPC
            // is still approaching, false is returned.
            return hasStartedAttack;
        }

        /// <summary>
        /// Any time a stun is applied, this is called so the attack can handle cancellation if nesessary.
        /// This returns true by default.
        /// </summary>
        /// <returns>True if the attack can be cancelled by a stun-application.</returns>
        public override bool CanStunCancelAttack()
        {
            return true;
        }

        /// <summary>
        /// Called when the attack has been completed.
        /// </summary>
        protected override void OnAttackComplete()
        {
            //if the attack was cancelled externally we should clean up after ourselves anyway
            if (owner.Navigator != null)
            {
                // Leaves the navigator halted with facing slowdown on, the same stance Update uses
                // when neither strafe nor moveback is moving the NPC.
                owner.Navigator.IsStopped = true;
                owner.Navigator.SlowWhenNotFacingTarget = true;
            }

            owner.DisableHeadLookat();
            base.OnAttackComplete();
        }

        /// <summary>
        /// Check if theres a clear line of sight to the enemy.
        /// </summary>
        private bool InLineOfSight(NonPlayerCharacter npc, CharacterBase target)
        {
            // The ray starts at the NPC's eyes but takes its direction and length from the two
            // root positions, and only layers from GarratoGame.GetStaticLayers are tested, so any
            // hit on those layers within that length counts as blocked.
            Vector3 direction = target.Transform.position - npc.Transform.position;
            //check direction to targetfor interruptions
            float distance = Vector3.Distance(target.Transform.position, npc.Transform.position);
            if (Physics.Raycast(npc.EyePosition, direction, out RaycastHit hit, distance, GarratoGame.GetStaticLayers()))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Updates the behaviour. Should be called during Update.
        /// </summary>
        public override void Update()
        {
            if (targetCharacter != null)
            {
                owner.SetHeadLookat(headLookAtMode, targetCharacter.EyePosition);
            }
            else
            {
                owner.DisableHeadLookat();
                //attack was cancelled
                OnAttackComplete();
                return;
            }

            // targetCharacter is dereferenced here; a null target has already ended the attack
            // above.
            var dist = Vector3.Distance(owner.transform.position, targetCharacter.transform.position);

            // The move-closer phase ends once its rolled duration has passed since Init or the
            // target is nearer than moveCloserMinimumDistanceFromTarget, and it never restarts
            // within this attack.
            if (moveCloser)
            {
                if (startTime + moveCloserTime < Time.time || dist < moveCloserMinimumDistanceFromTarget)
                    moveCloser = false;
            }

            // && binds tighter than ||, so this reads ((too far or moving closer) and a navigator
            // exists) or no line of sight; without a navigator a far but visible target is shot
            // at, while a hidden one ends the attack before it starts. Once the animation has
            // started, neither range nor sight stops the attack.
            if ((dist > maxDistance || moveCloser) && owner.Navigator != null || !InLineOfSight(owner, targetCharacter))
            {
                if (!hasStartedAttack)
                {
                    //attack was cancelled
                    if (owner.Navigator == null)
                    {
                        OnAttackComplete();
                        return;
                    }

                    strafeState.isMovingSide = false;
                    MoveToTarget();
                    return;
                }
            }

            if (owner.Navigator != null)
            {
                strafeState.Update(hasAttacked, owner, targetCharacter);
                movebackState.Update(hasAttacked, owner, targetCharacter);
            }

            // When neither module is moving the NPC, the navigator is halted so it stands still
            // while firing.
            if (!strafeState.isMovingSide && !movebackState.isMovingBack && owner.Navigator != null)
            {
                owner.Navigator.IsStopped = true;
                owner.Navigator.SlowWhenNotFacingTarget = true;
            }

            // This frame's speed is picked before hasStartedAttack is set below, so the first
            // shooting frame still turns at moveRotateSpeed.
            float rotSpeed = hasStartedAttack ? rotateSpeed : moveRotateSpeed;
            Vector3 enemyPosition = targetCharacter.transform.position;
            if (aimAhead && targetCharacter.Navigator != null)
            {
                float dis = Vector3.Distance(owner.transform.position, enemyPosition);
                // Lead is velocity times estimated flight time (distance divided by projectile
                // speed): at 30 m with speed 15 the flight is 2 s, so a target moving 3 m/s is led
                // by 6 m, times aimAheadMultiplier. This point only steers the body turn;
                // ShootMissile computes its own aim.
                enemyPosition += targetCharacter.Navigator.Velocity * (dis / projectileSettings.speed) * aimAheadMultiplier;
            }
            CharacterAIUtility.TurnTowardsTarget(owner, enemyPosition, rotSpeed);
            if (!hasStartedAttack)
            {
                // A custom clip takes priority when it resolves for this avatar; otherwise the
                // basic attack animation is chosen by animationID.
                if (customAnimation.GetClip(owner.avatar) != null)
                {
                    this.owner.animator.PlayOverridingAnimation(customAnimation, customAnimationFade);
                }
                else
                {
                    owner.avatar.characterAnimator.PlayBasicAttackAnim(animationID);
                }
                hasStartedAttack = true;
                attackStartTime = Time.time;
            }
            else
            {
                // The muzzle prefab is spawned at most once per attack, spawnOnAttackDelay after
                // the animation starts and independent of attackDelay.
                if (attackStartTime + spawnOnAttackDelay < Time.time && !spawnedPrefab)
                {
                    spawnedPrefab = true;
                    SpawnPrefab();
                }

                if (attackStartTime + attackDelay < Time.time)
                {
                    // Between volleys, after the first and before the last, frames return here
                    // until more than duplicateDelay has passed since the previous shot; e.g.
                    // duplicateCount 3 with duplicateDelay 0.2 fires at about 0, 0.2 and 0.4 s
                    // after the window opens, rounded up to frame times.
                    if (duplicateCount > 1 && duplicateSpawnedCount  > 0 && duplicateSpawnedCount < duplicateCount && lastShotTime + duplicateDelay >= Time.time)
                    {
                        return;
                    }

                    // Play the audio when the attack has began
                    if (attackStartTime + attackDelay + onShootSoundDelay < Time.time && !playedSound)
                    {
                        SoundManager.PlayAudioAtPoint(onShootSounds, owner.transform.position, MixerGroup.sfx);
                        playedSound = true;
                    }
                    if (!hasAttacked)
                    {
                        if (duplicateSpawnedCount == 0) owner.Voice.PlayVoice(CharacterVoices.CharacterVoice.attack);
                        //shoot
                        Shoot(duplicateSpawnedCount != 0);
                        lastShotTime = Time.time;
                        // Once the count reaches duplicateCount, hasAttacked is set; e.g. with
                        // duplicateCount 3 that happens on the third shot.
                        duplicateSpawnedCount++;
                        //now we should wait for the attack to complete
                        if (duplicateCount > 1 && duplicateSpawnedCount < duplicateCount)
                        {
                            //skip to the next duplicate
                        }
                        else
                        {
                            hasAttacked = true;
                        }
                    }
                    else if (attackStartTime + attackDelay + attackTime < Time.time)
                    {
                        if (!strafeState.isMovingSide && !movebackState.isMovingBack)
                        {
                            hasStartedAttack = false;
                            hasAttacked = false;
                            //attack is complete
                            OnAttackComplete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the trajectory based on enemy position and the angle away from target.
        /// </summary>
        private bool CalculateTrajectory(Vector3 enemyPosition, float angle, out Vector3 position, out Vector3 impulse)
        {
            // A missing bone logs an error and returns false with zero outputs, so ShootMissile
            // skips that missile.
            var bone = owner.avatar.FindBone(spawnBone);
            position = Vector3.zero;
            impulse = Vector3.zero;
            if (bone == null)
            {
                Debug.LogError("Cannot shoot missile from transform '" + spawnBone + "', as it does not exist in " + owner.characterData.CharName);
                return false;
            }
            position = bone.position;
            var targetDir = (enemyPosition - position).normalized;
            //Rotate by the given angle.
            targetDir = Quaternion.Euler(new Vector3(0f, angle, 0f)) * targetDir;
            // The direction to the aim point is rotated about the world up axis by angle degrees,
            // keeping its slope, and the point one unit along it is the trajectory target; angle 0
            // aims straight at the point.
            var middle = targetDir + position;
            DebugExtension.DebugWireSphere(middle, .1f);
            // ProjectileSettings turns start and target into the impulse; its false result also
            // cancels the missile.
            return projectileSettings.CalculateTrajectory(position, middle, out impulse);
        }

        /// <summary>
        /// Shoots a missile towards the enemy.
        /// </summary>
        /// <param name="prefab">the prefab of the projectile to shoot.</param>
        /// <param name="angleAwayFromTarget">How many degrees off the wanted position it should shoot.</param>
        /// <param name="isDuplicate">If the shot missile is a duplicate of another.</param>
        private void ShootMissile(float angleAwayFromTarget, GameObject prefab, bool isDuplicate)
        {
            Vector3 position;
            Vector3 impulse;
            // Duplicate volleys with duplicateSameDirectionAsInitial reuse the aim point stored by
            // the first volley instead of tracking the target again.
            if (isDuplicate && duplicateSameDirectionAsInitial)
            {
                if (!CalculateTrajectory(initialEnemyPosition, angleAwayFromTarget, out position, out impulse))
                {
                    //unable to shoot missile
                    return;
                }
            }
            else
            {
                var transform = owner.avatar.FindBone(spawnBone);

                // The aim point is placed straight along the NPC's forward from the bone, at the
                // horizontal bone-to-target distance and at the target's eye height; e.g. a target
                // 10 m away but 30° to the side gets a point 10 m dead ahead, so the shot follows
                // the NPC's facing.
                if (restrainByLookDirection)
                {
                    Vector3 targetPosition = targetCharacter.EyePosition;
                    if (aimAhead && targetCharacter.Navigator != null)
                    {
                        float dist = Vector3.Distance(transform.position, targetPosition);
                        targetPosition += targetCharacter.Navigator.Velocity * (dist / projectileSettings.speed) * aimAheadMultiplier;
                    }
                    targetPosition.y = 0f;
                    Vector3 bonePosition = transform.position;
                    bonePosition.y = 0;
                    initialEnemyPosition = transform.position + owner.transform.forward * Vector3.Distance(targetPosition, bonePosition);
                    initialEnemyPosition.y = targetCharacter.EyePosition.y;
                }
                else
                {
                    // Otherwise the aim is the target's eyes, led by its velocity when aimAhead is
                    // on.
                    initialEnemyPosition = targetCharacter.EyePosition;
                    if (aimAhead && targetCharacter.Navigator != null)
                    {
                        float dist = Vector3.Distance(transform.position, initialEnemyPosition);
                        initialEnemyPosition += targetCharacter.Navigator.Velocity * (dist / projectileSettings.speed) * aimAheadMultiplier;
                    }
                }

                Debug.DrawLine(transform.transform.position, initialEnemyPosition, Color.white, 1f);

                if (!CalculateTrajectory(initialEnemyPosition, angleAwayFromTarget, out position, out impulse))
                {
                    //unable to shoot missile
                    return;
                }
            }
            // Each missile is a fresh prefab instance with a Projectile component added at run
            // time, carrying this attack's settings and owner.
            var missileObject = Instantiate(prefab);
            missileObject.transform.position = position;
            var missile = missileObject.AddComponent<Projectile>();
            missile.settings = projectileSettings;
            missile.owner = owner;
            // The handler reads this attack's fields when the hit happens, not when fired, so
            // damagedEntities and the target filters reflect the attack state at that moment.
            missile.OnHit += (Vector3 position, IDamagable damagable, CharacterBase character) =>
            {
                // Without damageMultipleTimes, each damageable is hit at most once per attack
                // across every missile, because damagedEntities is shared and cleared only in
                // Init.
                if (!damageMultipleTimes)
                {
                    if (damagedEntities.Contains(damagable))
                    {
                        return;
                    }
                    damagedEntities.Add(damagable);
                }
                // The splash is a random prefab placed at the missile's position; it spawns for
                // non-character hits too, and before the friendly check, so a filtered hit still
                // shows it.
                if (spawnsOnHit.Count > 0)
                {
                    var splash = Instantiate(spawnsOnHit[UnityEngine.Random.Range(0, spawnsOnHit.Count)]);
                    splash.transform.position = missileObject.transform.position;
                }
                if (character != null)
                {
                    // Without friendlyFire, a character is damaged only when the owner's
                    // relationship value toward it is -2 or lower; anything higher returns without
                    // damage.
                    if (!friendlyFire && missile.owner == owner && owner.Relationships.CalculateRelationship(character, false) > -2)
                    {
                        return;
                    }
                    CharacterAIUtility.AIDamage aidamage = new CharacterAIUtility.AIDamage()
                    {
                        damageMultiplier = this.damageMultiplier,
                        applyEffects = applyEffectsOnTarget.Select(a => a.GetLeveledStatusEffect(owner.Stats.Level)).ToList()
                    };
                    DamageContext context = new DamageContext(character, owner)
                    {
                        damageForm = DamageForm.physical,
                        allowBlock = allowBlock,
                        isProjectile = true
                    };
                    CharacterAIUtility.DamageTarget(owner, character, aidamage, context, position);
                }
            };
            // The homing point is re-read on each delegate call; once the target is gone it
            // becomes Vector3.zero.
            if (followEnemy)
                missile.EnableFollowTarget(() => targetCharacter != null ? targetCharacter.EyePosition : Vector3.zero, followSpeed);

            missile.ShootWithImpulse(impulse);
        }

        /// <summary>
        /// Shoots the missile towards the enemy
        /// </summary>
        private void Shoot(bool isDuplicate)
        {
            // An empty prefab list fires nothing, yet Update still counts the volley as fired.
            if (projectileMeshes.Count == 0)
                return;
            if (projectileCount <= 1)
            {
                ShootMissile(0, projectileMeshes[UnityEngine.Random.Range(0, projectileMeshes.Count)], isDuplicate);
            }
            else
            {
                for (int i = 0; i < projectileCount; i++)
                {
                    // Angles are centred on zero: projectileCount 3 and spread 10 give (0.5 −
                    // 1.5)·10 = −10, then 0 and +10 degrees; a count of 2 gives −5 and +5.
                    var angle = (i + .5f - projectileCount / 2f) * spread;
                    ShootMissile(angle, projectileMeshes[UnityEngine.Random.Range(0, projectileMeshes.Count)], isDuplicate);
                }
            }
        }


        /// <summary>
        /// Gets the cost of performing the encounter.
        /// </summary>
        /// <param name="target">The target of the character.</param>
        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            // Too close returns -1; otherwise, with costDistance 8 and costMultiplier 1, the cost
            // is 1 when visible and in range, 8 when hidden and in range, 24 when hidden and out
            // of range, and 32 when visible but beyond maxDistance.
            if (Vector3.Distance(npc.transform.position, target.transform.position) < minDistance)
                return -1;
            if (!InLineOfSight(npc, target))
            {
                if (Vector3.Distance(npc.transform.position, target.transform.position) > maxDistance)
                    return costDistance * 3 * costMultiplier;
                return costDistance * 1 * costMultiplier;
            }
            if (Vector3.Distance(npc.transform.position, target.transform.position) > maxDistance)
                return costDistance * 4 * costMultiplier;
            return costMultiplier;
        }

        /// <summary>
        /// Makes the AI character move towards its target.
        /// </summary>
        private void MoveToTarget()
        {
            //state cancelled
            if (owner.Navigator == null)
                return;
            if (pursueVoiceTime + pursueVoiceDelay < Time.time)
            {
                pursueVoiceTime = Time.time;
                owner.Voice.PlayVoice(CharacterVoices.CharacterVoice.pursue);
            }
            Vector3 dest = targetCharacter.transform.position;
            // While the target stays within 0.2 m of the last destination, the navigator only
            // resumes, so the path isn't recomputed each frame.
            if (Vector3.Distance(targetCharacterPosition, dest) < 0.2f)
            {
                owner.Navigator.IsStopped = false;
                return;
            }
            // The target is snapped to the nearest navigable point at any distance; if sampling
            // fails, nothing changes and the same target is tried again next frame.
            if (owner.Navigator.SamplePosition(dest, Mathf.Infinity, out var hit))
            {
                owner.Navigator.IsStopped = false;
                owner.Navigator.UpdateRotation = true;
                owner.Navigator.SetDestination(hit.position);
                targetCharacterPosition = dest;
            }
        }

        private void SpawnPrefab()
        {
            // Without a prefab nothing spawns, and since Update has already set spawnedPrefab it
            // is not retried.
            if (spawnOnAttackPrefab != null)
            {
                Transform spawnOnBone = owner.avatar.FindBone(spawnOnAttackBone);


                if (spawnOnBone == null)
                {
                    Debug.LogError($"Cannot find bone '{spawnOnAttackBone}' for attack '{name}'");
                    return;
                }
                var spawn = Instantiate(spawnOnAttackPrefab);
                spawn.transform.position = spawnOnBone.transform.position;
                // Rotation starts as the bone's plus the offset; with
                // rotateTowardsTargetOnAttackPrefab it is replaced by a look toward the target's
                // eyes with the same offset.
                spawn.transform.rotation = spawnOnBone.transform.rotation * Quaternion.Euler(spawnOnAttackRotationOffset);

                if (rotateTowardsTargetOnAttackPrefab)
                {
                    Vector3 targetPosition = targetCharacter.EyePosition;
                    spawn.transform.rotation = Quaternion.LookRotation(targetPosition - spawnOnBone.transform.position) * Quaternion.Euler(spawnOnAttackRotationOffset);
                }

                if (attachOnAttackPrefab)
                {
                    spawn.transform.SetParent(spawnOnBone.transform, true);
                }
            }
        }
    }
}
