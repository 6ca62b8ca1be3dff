/*
 * Holds a creature's settings as a ScriptableObject asset of Parameter fields, which Creature and
 * the spawners read through Get(). CreateDataInstance can clone an asset for each spawned
 * creature, linking the clone to its source through parent and clearing its own parameters.
 * GetCreatureType names the class whose static SpawnCreature the spawners call by reflection.
 */
using System.Collections.Generic;
using UnityEngine;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using Garrato.AI;
using System;

namespace Garrato
{
    namespace Creature
    {
        [System.Serializable]
        [CreateAssetMenu(menuName = "Garrato/Creature/CreatureData")]
        public class CreatureData : ParameterizedObject
        {
            /// <summary>
            /// With newDataInstance true, each call returns a separate instantiated copy whose
            /// parent is the source asset; with false it returns the asset itself.
            /// </summary>
            public static CreatureData CreateDataInstance(CreatureData data, bool newDataInstance = true)
            {
                CreatureData returnData;

                if (newDataInstance)
                {
                    returnData = GameObject.Instantiate(data);
                    returnData.parent = data;
                    returnData.ClearParameters();
                }
                else
                {
                    returnData = data;
                }

                return returnData;
            }

            /// <summary>
            /// Subclasses can override this so the spawners build a different class, which must
            /// provide a public static SpawnCreature taking data, position and parent.
            /// </summary>
            public virtual Type GetCreatureType()
            {
                return typeof(Creature);
            }

            public Parameter<string> charName = new Parameter<string>();
            public Parameter<bool> enableDamage = new Parameter<bool>();
            public Parameter<float> maxHealth = new Parameter<float>();
            public Parameter<GameObject> bodyPrefab = new Parameter<GameObject>();
            public Parameter<RuntimeAnimatorController> animator = new Parameter<RuntimeAnimatorController>();
            public Parameter<GameObject> bloodParticles = new Parameter<GameObject>();
            public Parameter<List<RaltadexAudioClip>> hitSounds = new Parameter<List<RaltadexAudioClip>>();
            public Parameter<List<RaltadexAudioClip>> deathSounds = new Parameter<List<RaltadexAudioClip>>();
            public Parameter<BehaviourTree> behaviourTree = new Parameter<BehaviourTree>();

            /// <summary>
            /// Cloned for each creature. When it is null the creature has no navigator, and Update
            /// skips movement and the animator speed.
            /// </summary>
            public Parameter<Navigator> navigator = new Parameter<Navigator>();
            public Parameter<float> movementSpeed = new Parameter<float>();
            public Parameter<bool> enableRigidBody = new Parameter<bool>();
            public Parameter<bool> enableGravity = new Parameter<bool>();
            public Parameter<float> rigidBodyMass = new Parameter<float>();
            public Parameter<bool> enableCollider = new Parameter<bool>();
            public Parameter<float> colliderHeight = new Parameter<float>();
            public Parameter<float> colliderRadius = new Parameter<float>();
            public Parameter<Vector3> colliderOffset = new Parameter<Vector3>();
        }
    }
}
