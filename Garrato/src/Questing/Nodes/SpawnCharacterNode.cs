/*
 * This flow node spawns non-player characters through NPCSpawningUtility and outputs what it
 * spawned. spawnInRadius, read when ports are registered, picks the layout. Radius mode adds
 * radius and count inputs and outputs an array, placing each character with SpawnNPCInRadius
 * around the position. The other mode adds a rotation input and outputs one character, spawned
 * with positionType and a new CharacterInstanceData. Both outputs keep the last spawn's result
 * until the node runs again.
 */
using Garrato.Nodes;
using FlowCanvas;
using FlowCanvas.Nodes;
using FlowCanvas.Types;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Spawn Character")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    public class SpawnCharacterNode : RaltadexFlowNode
    {
        /// <summary>
        /// level is a blackboard parameter rather than a port, and a null value stops spawning.
        /// </summary>
        public BBParameter<LevelValue> level;

        public NPCSpawningUtility.SpawnPositionType positionType;

        /// <summary>
        /// spawnInRadius is read in RegisterPorts, so the ports for the unused mode are never
        /// created and stay null.
        /// </summary>
        public bool spawnInRadius;

        FlowOutput output;
        ValueInput<CharacterData> characterData;
        ValueInput<Vector3> spawnPosition;
        ValueInput<Quaternion> spawnRotation;
        ValueInput<float> spawnRadius;
        ValueInput<int> spawnCount;

        CharacterBase spawnedCharacter;
        CharacterBase[] spawnedCharacters;

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");

            characterData = AddValueInput<CharacterData>("Character Data", "");
            spawnPosition = AddValueInput<Vector3>("Position", "");

            
            if (spawnInRadius)
            {
                spawnRadius = AddValueInput<float>("Spawn Radius", "");
                spawnCount = AddValueInput<int>("Spawn Count", "");
                AddValueOutput<CharacterBase[]>("Spawned Characters", "spawnchars", () => { return spawnedCharacters; });
            }
            else
            {
                spawnRotation = AddValueInput<Quaternion>("Rotation", "");
                AddValueOutput<CharacterBase>("Spawned Character", "spawnchar", () => { return spawnedCharacter; });
            }
        }

        void Begin(Flow flow)
        {
            SpawnCharacter();

            output.Call(flow);
        }

        void SpawnCharacter()
        {
            // Missing character data or level skips spawning and leaves the outputs unchanged,
            // while the flow still continues.
            if (characterData.value == null || level.value == null)
                return;

            if (spawnInRadius)
            {
                List<CharacterBase> characters = new List<CharacterBase>();
                // A count of 3 calls SpawnNPCInRadius three times with the same centre and radius;
                // a count of zero or less yields an empty array.
                for (int i = 0; i < spawnCount.value; i++)
                {
                    characters.Add
                    (
                        NPCSpawningUtility.SpawnNPCInRadius(characterData.value, level.value, spawnPosition.value, spawnRadius.value)
                     );

                    
                }

                spawnedCharacters = characters.ToArray();
            }
            else
            {
                spawnedCharacter = NPCSpawningUtility.SpawnNPC
                    (
                characterData.value,
                new CharacterInstanceData(),
                spawnPosition.value,
                spawnRotation.value,
                level.value,
                positionType,
                false
                    );
            }
        }
    }
}
