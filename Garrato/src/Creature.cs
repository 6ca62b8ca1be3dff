/*
 * Runs a creature built by SpawnCreature, which makes a root GameObject, attaches this component
 * and an optional cloned navigator, adds the body prefab with the data's animator controller, and
 * links every body part back to it. Start then sets health from the data and, if a behaviour tree
 * asset is set, runs a copy of it through an added BehaviourTreeOwner. Each frame Update passes
 * forward speed to the animator and steps the navigator unless the game is loading or time is
 * stopped. Damage lowers health, flinches and plays a hit sound. Once health reaches zero, OnDeath
 * marks the creature dead, stops the tree and disables the navigator, and later damage calls
 * return 0.
 */
using UnityEngine;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using GPUInstancer;

namespace Garrato
{
    namespace Creature
    {
        using Garrato.AI;

        public class Creature : MonoBehaviour, IDamagable, INavigatorOwner
        {
            public CreatureData creatureData;
            public Animator animator;
            public Vector3 spawnPoint;
            public Navigator navigator;

            /// <summary>
            /// Starts at maxHealth in Start and is not clamped, so it can fall below zero.
            /// </summary>
            protected float health;
            private BehaviourTree behaviourTreeInstance;
            private BehaviourTreeOwner graphOwner;

            /// <summary>
            /// Set by OnDeath and checked by Update, both damage methods and the healthbar data.
            /// </summary>
            public bool isDead = false;

            /// <summary>
            /// The INavigatorOwner members forward the creature data's parameters, so the navigator
            /// takes its physics and collider setup from the data.
            /// </summary>
            Navigator.NavigatorPhysicsType INavigatorOwner.PhysicsType => Navigator.NavigatorPhysicsType.CharacterController;
            bool INavigatorOwner.EnableGravity { get { return creatureData.enableGravity.Get(); } }
            float INavigatorOwner.RigidBodyMass { get { return creatureData.rigidBodyMass.Get(); } }
            bool INavigatorOwner.EnableCollider { get { return creatureData.enableCollider.Get(); } }
            float INavigatorOwner.ColliderHeight { get { return creatureData.colliderHeight.Get(); } }
            float INavigatorOwner.ColliderRadius { get { return creatureData.colliderRadius.Get(); } }
            Vector3 INavigatorOwner.ColliderCenter { get { return creatureData.colliderOffset.Get(); } }
            Navigator INavigatorOwner.Navigator { get { return navigator; } }

            private void Start()
            {
                // SpawnCreature assigns creatureData in the same call that adds this component,
                // before Unity runs Start, so the data is set by this point.
                health = creatureData.maxHealth.Get();

                //Behaviour
                if (creatureData.behaviourTree.Get() != null)
                {
                    // The asset is instantiated so that each creature runs its own copy of the
                    // graph.
                    behaviourTreeInstance = Instantiate(creatureData.behaviourTree.Get());

                    behaviourTreeInstance.StartGraph(this, new Blackboard(), Graph.UpdateMode.NormalUpdate, null);

                    graphOwner = gameObject.AddComponent<BehaviourTreeOwner>();

                    graphOwner.StartBehaviour(behaviourTreeInstance);
                }
            }

            protected virtual void Init()
            {

            }

            /// <summary>
            /// Returns null once the creature is dead. Otherwise health is given as a fraction of
            /// max, so 25 of 100 gives 0.25.
            /// </summary>
            HealthbarUIData IDamagable.GetHealthbarData()
            {
                if(isDead)
                {
                    return null;
                }

                return new HealthbarUIData()
                {
                    health = health / creatureData.maxHealth.Get(),
                    name = creatureData.charName.Get()
                };
            }

            protected virtual void Update()
            {
                if(isDead)
                {
                    return;
                }

                if(navigator != null && animator != null)
                {
                    // Dot projects velocity onto the facing direction. Velocity (2,0,0) facing (1,0,0) gives
                    // 2, and facing (0,0,1) gives 0.
                    animator.SetFloat("forwardvelocity", Vector3.Dot(navigator.Velocity, transform.forward));
                }

                // The navigator is advanced from this Update and does not move while the game is
                // loading or time is stopped.
                if(navigator != null && GarratoGame.instance.IsLoadingOrTimeStopped == false)
                {
                    navigator.Update();
                }
            }

            /// <summary>
            /// The attacker is ignored; whether damage is allowed comes from the data's
            /// enableDamage flag alone.
            /// </summary>
            public bool CanDamage(CharacterBase attacker)
            {
                return creatureData.enableDamage.Get();
            }

            /// <summary>
            /// Returns the full amount passed in, even past zero: 30 damage at 10 health returns 30
            /// and leaves health at -20.
            /// </summary>
            public float Damage(float damage, DamageContext context)
            {
                if(isDead)
                {
                    return 0;
                }

                health -= damage;

                if (animator != null)
                {
                    animator.SetTrigger("flinch");
                }

                SoundManager.PlayAudioAtPoint(creatureData.hitSounds.Get(), transform.position, MixerGroup.sfx, 1, false, null);

                // Health of exactly zero also counts as death.
                if (health <= 0)
                {
                    OnDeath();
                }

                return damage;
            }

            /// <summary>
            /// Runs once per creature, because isDead makes every later Damage call return before
            /// health is checked.
            /// </summary>
            private void OnDeath()
            {
                isDead = true;
                if (animator != null)
                {
                    animator.SetBool("dead", true);
                }
                SoundManager.PlayAudioAtPoint(creatureData.deathSounds.Get(), transform.position, MixerGroup.sfx, 1, false, null);

                if(behaviourTreeInstance != null)
                {
                    behaviourTreeInstance.Stop(true);
                }

                if(navigator != null)
                {
                    navigator.Disable();
                }
            }

            /// <summary>
            /// Stops the tree copy when the object is destroyed while the creature is still alive;
            /// after a death, OnDeath has already called Stop once.
            /// </summary>
            private void OnDestroy()
            {
                if(behaviourTreeInstance != null)
                {
                    behaviourTreeInstance.Stop(true);
                }
            }

            /// <summary>
            /// Spawns the blood particles at the hit point before applying the damage, and skips
            /// both once the creature is dead.
            /// </summary>
            public float DamagePoint(float damage, Vector3 position, DamageContext context)
            {
                if(isDead)
                {
                    return 0;
                }

                GameObject objectInstance = GameObject.Instantiate(creatureData.bloodParticles.Get());
                objectInstance.transform.position = position;

                return Damage(damage, context);
            }

            /// <summary>
            /// The spawners reach this by reflection, looking it up by name and calling it as a
            /// static method with data, position and parent, so its name and parameters must stay
            /// as they are.
            /// </summary>
            public static Creature SpawnCreature(CreatureData creatureData, Vector3 position, Transform parent = null)
            {
                // Root object that the body and the navigator's setup hang from; it keeps the
                // default GameObject name.
                var spawnObject = new GameObject();

                if (parent != null)
                {
                    spawnObject.transform.parent = parent;
                }

                spawnObject.transform.position = position;
                Creature creature = spawnObject.AddComponent<Creature>();
                creature.creatureData = creatureData;
                creature.spawnPoint = position;

                if(creatureData.navigator.Get() != null)
                {
                    creature.navigator = Instantiate(creatureData.navigator.Get());
                    // Init receives this creature as owner, so the navigator reads the
                    // INavigatorOwner values above; Speed is set after Init.
                    creature.navigator.Init(creature, spawnObject);

                    creature.navigator.Speed = creatureData.movementSpeed.Get();
                }

                GameObject body = GameObject.Instantiate(creatureData.bodyPrefab.Get());
                body.transform.parent = spawnObject.transform;
                body.transform.localPosition = Vector3.zero;

                // The animator is searched for in the body instance, and the data's controller
                // replaces whatever controller it had.
                if(body.GetComponentInChildren<Animator>() != null)
                {
                    creature.animator = body.GetComponentInChildren<Animator>();
                    creature.animator.runtimeAnimatorController = creatureData.animator.Get();
                }

                // Links each body part so that hits on its colliders are routed to this creature.
                foreach(CreatureBodyPart bodyPart in body.GetComponentsInChildren<CreatureBodyPart>())
                {
                    bodyPart.creature = creature;
                }

                return creature;
            }
        }
    }
}
