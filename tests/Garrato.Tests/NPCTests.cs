using System;
using System.Collections.Generic;
using System.IO;
using Garrato.AI;
using Garrato.Item;
using Garrato.Nodes;
using Garrato.Player;
using Garrato.Questing;
using Garrato.RecordSystem;
using Garrato.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class NPCTests : GameTest
    {

        /// <summary>Boots with an NPC record 3 m in front of the player's spawn (or at a given place), clicks Play and returns the spawned NPC.</summary>
        internal static NonPlayerCharacter StartWithNPC(string dataPath, Action<CharacterData> setup, Vector3? at = null)
        {
            GameContent.Start(dataPath);
            // The fewest the editor sets for an NPC's AI: a state graph of one stack state.
            Action<CharacterData> withAI = data =>
            {
                AIStateGraph graph = GameContent.Ship(ScriptableObject.CreateInstance<AIStateGraph>());
                graph.AddNode<AIStateNode>();
                GameContent.Param(data.stateGraph, graph);
                setup?.Invoke(data);
            };
            var record = new NPCRecord(GameContent.NewCharacterData(withAI), at ?? new Vector3(50, 0, 53), GameContent.MapId);
            // It faces the player's spawn.
            record.transform.rotation = Quaternion.Euler(0, 180, 0);
            GameContent.AddCharacterRecord("npc", record);
            PlayerLoop.Run(1f);
            PlayNewGame();
            // A new game plays on a copy of the record table; the live record is the world's.
            return WorldManager.instance.GetInstanceTable().GetRecord<NPCRecord>("npc", "characters").Character;
        }

        [Fact]
        public void AHostileNPCSpawnsNearThePlayerTargetsItAndDiesToItsHit()
        {
            NonPlayerCharacter npc = StartWithNPC(dataPath, null);
            AIStateGraph graph = npc.Record.StoredCharacterData.stateGraph.Get();
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            Assert.NotNull(npc);
            Assert.Same(npc, CharacterManager.Instance.GetCharactersInArea(npc.transform.position, 1f, true).Find(c => c == npc));
            Assert.NotNull(npc.aiController.GraphInstance);
            Assert.NotSame(graph, npc.aiController.GraphInstance);
            PlayerCharacter player = PlayerCharacter.instance;
            Assert.Null(npc.aiController.Targetter.CurrentTarget);

            // Made hostile to the player, the NPC's targetter picks the player at its next scan.
            Func<float, CharacterBase, float> hate = (value, other) => other == player ? -10f : value;
            npc.Relationships.ModifyCharacterRelationship.RegisterMod(hate);
            PlayerLoop.Run(2f);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            Assert.Same(player, npc.aiController.Targetter.CurrentTarget);
            Assert.True(npc.IsInBattleMode);

            CharacterBase killer = null, killed = null;
            Action<CharacterBase, DamageContext> onKill = (character, context) => { killer = character; killed = context.victim; };
            MessagingSystem.AddListener<CharacterKillMessage>(onKill);
            npc.Stats.Damage(npc.Stats.health.MaximumValue.Value * 4, new DamageContext(npc) { attacker = player, attackerPosition = player.transform.position, criticalHitChanceMultiplier = -1 });
            MessagingSystem.RemoveListener<CharacterKillMessage>(onKill);
            Assert.True(npc.Dead);
            Assert.Same(player, killer);
            Assert.Same(npc, killed);
            // The body is removed after its death wait.
            PlayerLoop.Run(3f);
            Assert.True(npc == null);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        [Fact]
        public void ACrouchingPlayerPicksTheBackOfAnNPCAndTakesAnItem()
        {
            // The NPC may be pickpocketed; it turns its back on the player and carries a 40 kg sack.
            NonPlayerCharacter npc = StartWithNPC(dataPath, data => GameContent.Param(data.canBePickpocketed, true));
            npc.transform.rotation = Quaternion.identity;
            ItemData sack = ItemTests.Stackable("sack");
            GameContent.Param(sack.weight, 40f);
            npc.Inventory.AddItemData(sack);
            PlayerCharacter player = PlayerCharacter.instance;
            player.Stats.attributes.GetStat(CoreStats.agility).BaseValue = 100;
            // Crouched behind it, E would take the look-at's listed item; F opens its pockets.
            Program.Run("press C");
            PlayerLoop.Run(0.5f);
            Program.Run("press F");
            DuelInventoryUI duel = GarratoGame.instance.gameUI.duelInventoryUI;
            Assert.Same(duel, GarratoGame.instance.gameUI.CurrentLayer);

            // It fails with (0.1 + 0.02 x the NPC's level 1) x (1 + 0.1 x 40) / (the thievery factor 1.4 x the agility factor 3) = 0.14,
            // so the draw of 0.58 takes it.
            UnityEngine.Random.InitState(0);
            LayerTests.Click(duel.externalInventoryUI.visibleUISlots[0].gameObject, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
            Assert.NotNull(player.Inventory.GetStack(sack));
            Assert.Null(npc.Inventory.GetStack(sack));

            // Slipping one of 20 stones of 20 kg into its pockets is weighed on that one stone:
            // 0.12 x (1 + 0.1 x 20) / 4.2 = 0.09, so the draw of 0.58 gives it (the whole stack would always fail).
            ItemData stone = ItemTests.Stackable("stone");
            GameContent.Param(stone.weight, 20f);
            player.Inventory.AddItemData(stone, 20);
            duel.UpdateInventories();
            UnityEngine.Random.InitState(0);
            LayerTests.Click(duel.playerInventoryUI.visibleUISlots.Find(slot => slot.item?.itemData == stone).gameObject, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
            Assert.Equal(19, player.Inventory.GetStack(stone).Count);
            Assert.Equal(1, npc.Inventory.GetStack(stone).Count);
            Assert.Same(duel, GarratoGame.instance.gameUI.CurrentLayer);
            NoErrors();
        }

        [Fact]
        public void ACorpseSpawnsInItsSavedPoseWhereItsRaceHasADeathAnimation()
        {
            Play();
            CharacterData data = GameContent.NewCharacterData(null);
            GameContent.Param(data.Race.deathAnimation, new AnimationClip());
            DeadBodyPoser poser = new GameObject("Corpse").AddComponent<DeadBodyPoser>();
            poser.transform.position = new Vector3(50, 0, 55);
            typeof(DeadBodyPoser).GetField("level", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(poser, new LevelValue(1));
            poser.SetCharacterData(data, Garrato.Avatar.CharacterLooks.Gender.Male, Garrato.Avatar.CharacterLooks.CharacterAge.Adult);
            // The designer raised its hand in the preview and saved the pose.
            Quaternion raised = Quaternion.Euler(0, 0, 90);
            Garrato.Avatar.AvatarComponent.FindDeepChild(poser.editorPoser.transform, "RightHand", true).localRotation = raised;
            poser.savedPose = new Garrato.Avatar.AvatarPose();
            poser.savedPose.SaveRig(poser.editorPoser);

            // The cell's first load spawns it.
            poser.CreateState();
            DeadBodyContainer body = poser.GetComponentInChildren<DeadBodyContainer>();
            Assert.Equal(0f, Quaternion.Angle(raised, body.avatar.FindBone("RightHand").localRotation), 1);
        }

        [Fact]
        public void AQuestGroupsSpawnedNPCIsAmongItsSpawnedRecordsAndNotItsUnspawnedOnes()
        {
            NonPlayerCharacter npc = StartWithNPC(dataPath, null);
            QuestData quest = ScriptableObject.CreateInstance<QuestData>();
            var group = new CharacterGroupQuestObject(1);
            group.characterRecords.Add(new QuestObject.CharacterRecordContainer { record = npc.Record.GetReference() });
            quest.objects.Add(group);
            var node = ScriptableObject.CreateInstance<ObjectFlowGraph>().AddNode<GetCharacterGroupCharacters>();
            foreach (var (field, value) in new (string, object)[] { ("questAsset", quest), ("questObjectID", 1) })
                typeof(QuestObjectGraphRef).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(node.characterGroupObject, value);
            CharacterRecord[] Records(string output) => node.GetOutputPort<CharacterRecord[]>(output).GetValue();

            Assert.Equal(new CharacterRecord[] { npc.Record }, Records("Spawned Character Records"));
            Assert.Equal(new CharacterRecord[] { npc.Record }, Records("All Character Records"));
            Assert.Empty(Records("Unspawned Character Records"));
        }
    }
}
