using System;
using System.Collections.Generic;
using Garrato.AI;
using Garrato.Player;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    /// <summary>The world scene's managers at work from the start: NPC navigation, factions, quests and autosaves.</summary>
    public class WorldSceneTests : GameTest
    {
        /// <summary>An NPC whose AI graph runs the state made by state (and the background state, if any).</summary>
        private NonPlayerCharacter StartWithState(Func<AIState> state, Action<CharacterData> setup = null, Func<AIState> background = null, Vector3? at = null)
        {
            return NPCTests.StartWithNPC(dataPath, data =>
            {
                AIStateGraph graph = GameContent.Ship(ScriptableObject.CreateInstance<AIStateGraph>());
                graph.AddNode<AIStateNode>().stateAsset = GameContent.Ship(state());
                if (background != null) graph.AddNode<BackgroundStackStateNode>().stateAsset = GameContent.Ship(background());
                GameContent.Param(data.stateGraph, graph);
                setup?.Invoke(data);
            }, at);
        }

        [Fact]
        public void AWanderingNPCWalksToItsAreaEvenFarFromTheCamera()
        {
            // 45 m from the player, its area 20 m aside: far enough from the camera for later wanders to teleport unseen.
            NonPlayerCharacter npc = StartWithState(ScriptableObject.CreateInstance<IdleStackAIState>, data =>
            {
                var wander = new PackageAssetContainer { PackageAsset = GameContent.Ship(ScriptableObject.CreateInstance<WanderPackage>()) };
                wander.InstanceData = new WanderPackage.WanderInstanceData { area = new PackageArea { position = new Vector3(20, 0, 0), radius = 3 } };
                GameContent.ListParam(data.idlePackages, new List<PackageAssetContainer> { wander });
            }, null, new Vector3(50, 0, 95));
            Vector3 spawn = npc.transform.position;
            PlayerLoop.Run(3f);
            NoErrors();
            // The first wander walks there, it never teleports.
            Assert.False(npc.RanAutoTeleport);
            Assert.InRange(npc.transform.position.x - spawn.x, 1f, 10f);
        }

        [Fact]
        public void AHostileNPCWalksToThePlayer()
        {
            NonPlayerCharacter npc = StartWithState(ScriptableObject.CreateInstance<AttackAIState>, data =>
            {
                SimpleDamageAttack hit = GameContent.Ship(ScriptableObject.CreateInstance<SimpleDamageAttack>());
                hit.targetDistance = 1.5f;
                // Braver than the always-flee mark.
                GameContent.Param(data.hero, 0.5f);
                GameContent.ListParam(data.attacks, new List<CharacterAttackContainer> { new CharacterAttackContainer { attack = hit } });
            });
            PlayerCharacter player = PlayerCharacter.instance;
            npc.Relationships.ModifyCharacterRelationship.RegisterMod((value, other) => other == player ? -10f : value);
            PlayerLoop.Run(6f);
            NoErrors();
            Assert.True(Vector3.Distance(player.transform.position, npc.transform.position) < 2f, npc.transform.position.ToString());
        }
    }
}
