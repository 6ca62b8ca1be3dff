/*
 * Tests that drive the world scene end to end. Each one boots content from dataPath, either
 * through NPCTests.StartWithNPC or through GameContent.Start, then advances simulated time with
 * PlayerLoop.Run and feeds keys and clicks through Program.Run. It then asserts on managers and
 * components and ends with NoErrors. StartWithState builds the NPC's AI graph before the NPC
 * starts, and each test's later assertions depend on how much time the earlier runs let pass.
 */
using System;
using System.Collections.Generic;
using Garrato.AI;
using Garrato.Animation;
using Garrato.Dialog;
using Garrato.Dialog.Nodes;
using Garrato.Item;
using Garrato.Nodes;
using Garrato.Questing;
using Garrato.Questing.Nodes;
using Garrato.Sky;
using Garrato.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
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
            // Returns whatever StartWithNPC returns, and at is passed straight through as the
            // spawn position. Callers that pass nothing leave it null.
            return NPCTests.StartWithNPC(dataPath, data =>
            {
                // Every ScriptableObject created in this file goes through GameContent.Ship before
                // the game uses it. The graph here is no exception.
                AIStateGraph graph = GameContent.Ship(ScriptableObject.CreateInstance<AIStateGraph>());
                graph.AddNode<AIStateNode>().stateAsset = GameContent.Ship(state());
                // The background node is added only when a factory is given, so the graph holds
                // one node or two.
                if (background != null) graph.AddNode<BackgroundStackStateNode>().stateAsset = GameContent.Ship(background());
                GameContent.Param(data.stateGraph, graph);
                // The caller's setup runs after the graph is assigned, so it sees data with the
                // state graph already set.
                setup?.Invoke(data);
            }, at);
        }

        [Fact]
        public void AWanderingNPCWalksToItsAreaEvenFarFromTheCamera()
        {
            // 45 m from the player, its area 20 m aside: far enough from the camera for later wanders to teleport unseen.
            NonPlayerCharacter npc = StartWithState(ScriptableObject.CreateInstance<IdleStackAIState>, data =>
            {
                // The wander package is wrapped in a container, and its per-instance data carries
                // the area to walk to.
                var wander = new PackageAssetContainer { PackageAsset = GameContent.Ship(ScriptableObject.CreateInstance<WanderPackage>()) };
                wander.InstanceData = new WanderPackage.WanderInstanceData { area = new PackageArea { position = new Vector3(20, 0, 0), radius = 3 } };
                GameContent.ListParam(data.idlePackages, new List<PackageAssetContainer> { wander });
            }, null, new Vector3(50, 0, 95));
            Vector3 spawn = npc.transform.position;
            PlayerLoop.Run(3f);
            NoErrors();
            // The first wander walks there, it never teleports.
            Assert.False(npc.RanAutoTeleport);
            // A gain of at least 1 m in x shows the NPC moved toward its area. A gain of at most
            // 10 m in 3 s fits a walk, not a jump onto the area.
            Assert.InRange(npc.transform.position.x - spawn.x, 1f, 10f);
        }

        [Fact]
        public void AHostileNPCWalksToThePlayer()
        {
            NonPlayerCharacter npc = StartWithState(ScriptableObject.CreateInstance<AttackAIState>, data =>
            {
                SimpleDamageAttack hit = GameContent.Ship(ScriptableObject.CreateInstance<SimpleDamageAttack>());
                // The attack counts as in range from 1.5 m, which is why the final check allows
                // less than 2 m.
                hit.targetDistance = 1.5f;
                // Braver than the always-flee mark.
                GameContent.Param(data.hero, 0.5f);
                GameContent.ListParam(data.attacks, new List<CharacterAttackContainer> { new CharacterAttackContainer { attack = hit } });
            });
            PlayerCharacter player = PlayerCharacter.instance;
            // This modifier turns the relationship with the player to -10 and passes every other
            // character's value through unchanged. That makes the player an enemy the attack state
            // can target.
            npc.Relationships.ModifyCharacterRelationship.RegisterMod((value, other) => other == player ? -10f : value);
            PlayerLoop.Run(6f);
            var rich = npc.GetComponent<Pathfinding.RichAI>();
            var st = (npc.aiController.GraphInstance.currentState as AIStateNode).InstancedState;
            Console.WriteLine($"DBG target={npc.aiController.Targetter.CurrentTarget} dest={rich?.destination} has={rich?.hasPath} stopped={rich?.isStopped} pos={npc.transform.position} ppos={player.transform.position} cost={(npc.characterData.attacks.Get()[0].attack).GetCost(npc, player)} flee={npc.aiController.BlackboardWrapper.GetValue<bool>("alwaysFlee")}");
            NoErrors();
            // The message shows the NPC's position if it stopped short.
            Assert.True(Vector3.Distance(player.transform.position, npc.transform.position) < 2f, npc.transform.position.ToString());
        }

        [Fact]
        public void AnArmedHostileNPCWalksIntoReachAndSwingsItsSword()
        {
            NonPlayerCharacter npc = StartWithState(ScriptableObject.CreateInstance<AttackAIState>, data =>
            {
                GameContent.Param(data.hero, 0.5f);
                GameContent.ListParam(data.attacks, new List<CharacterAttackContainer> { new CharacterAttackContainer { attack = GameContent.Ship(ScriptableObject.CreateInstance<MeleeAttack>()) } });
            }, null, new Vector3(50, 0, 55));
            PlayerCharacter player = PlayerCharacter.instance;
            // The sword's AI: it swings from within 1.5 m, 0.2 s after it stops there, turning 360 degrees a second.
            MeleeItemData data = CombatTests.Sword();
            MeleeItemAIBehavior ai = ScriptableObject.CreateInstance<MeleeItemAIBehavior>();
            ai.maxAttackDistance = 1.5f;
            ai.attackDelayMin = ai.attackDelayMax = 0.2f;
            ai.rotateSpeed = 360;
            ai.attackTime = 1;
            GameContent.Param(data.itemAIBehavior, ai);
            // AddItemData returns the created items. The sword is the first of them and is cast to
            // MeleeItem so its hand state can be read.
            MeleeItem sword = (MeleeItem)npc.Inventory.AddItemData(data)[0];
            npc.Relationships.ModifyCharacterRelationship.RegisterMod((value, other) => other == player ? -10f : value);
            // It targets the player, draws the sword (the clip's event ends the draw) and walks up to it.
            PlayerLoop.Run(3f);
            // Three seconds are not enough to finish drawing, because only the clip event ends the
            // draw. The test fires that event by hand on the next line.
            Assert.Equal(ItemHandStateHandler.State.IsUnsheathing, sword.stateHandler.state);
            CombatTests.ClipEvent(npc, "unsheathvisual");
            PlayerLoop.Run(2f);
            // The NPC stops at 1 to 1.5 m, inside the AI's maxAttackDistance of 1.5.
            Assert.InRange(Vector3.Distance(player.transform.position, npc.transform.position), 1f, 1.5f);
            // The 2 s run leaves room for the 0.2 s delay, so the swing has begun by now.
            Assert.Equal(ItemHandStateHandler.State.QuickAttacking, sword.stateHandler.state);
            NoErrors();
        }

        [Fact]
        public void AnNPCOfAFactionWithBountiesRunsItsAIAndSeeingThePlayerStealRaisesTheBounty()
        {
            // The faction is created inside the setup callback and kept here so later asserts can
            // compare against the same instance.
            Faction guard = null;
            NonPlayerCharacter npc = StartWithState(ScriptableObject.CreateInstance<IdleStackAIState>, data =>
            {
                guard = GameContent.Ship(ScriptableObject.CreateInstance<Faction>());
                guard.id = "guard";
                guard.enableBounty = true;
                GameContent.ListParam(data.startingFactions, new List<Faction> { guard });
            }, () =>
            {
                // This background state carries attackOnSteal, which makes the watching NPC react
                // to theft.
                CharacterBackgroundAIState watch = ScriptableObject.CreateInstance<CharacterBackgroundAIState>();
                watch.attackOnSteal = true;
                return watch;
            });
            PlayerLoop.Run(2f);
            NoErrors();
            // Checks that the NPC's first faction is the very object shipped in setup, not a copy.
            Assert.Same(guard, npc.Relationships.Factions[0]);

            // The guards' chest, between the player and the NPC that faces it.
            ItemData coin = ItemTests.Stackable("coin");
            // One coin worth 25 makes the expected bounty exactly 25.
            GameContent.Param(coin.moneyValue, 25);
            StaticContainer chest = ItemTests.Chest("chest", new CountedItemData(coin, 1));
            chest.transform.position = new Vector3(50, 0, 51.5f);
            // Its lid, where the NPC's eyes look for a hand in it.
            chest.sightOffset = new Vector3(0, 0.5f, 0);
            // Ownership by the guard faction is what makes the player's taking count as a theft.
            chest.owner = new OwnedObject { factionOwners = new List<Faction> { guard } };
            IQuickLootable loot = chest;
            Console.WriteLine($"DBG see={npc.sensorsController.CanSeeLocation(chest.transform.position + new Vector3(0,0.5f,0), false)} dist={npc.sensorsController.GetViewDistance(false)} illegal={chest.owner.IsIlligal(PlayerCharacter.instance)} owned={chest.owner.IsOwnedBy(npc)} can={npc.aiController.CanTargetOthers.RunStack()} npcs={CharacterManager.Instance.GetCharacters().Count} pf={PlayerCharacter.instance.Relationships.Factions.Count}");
            // Selecting the chest's first stack from quick loot is the player taking the coin in
            // view of the NPC.
            loot.OnItemSelectAction(loot.QuickLootInventory.Stacks[0]);
            PlayerLoop.Run(1f);
            NoErrors();
            Assert.Equal(25, guard.GetBounty(PlayerCharacter.instance.Record));

            // The faction manager is saved with the world: a quicksave (F5 refuses with the NPC hostile now) loads the bounty back.
            GlobalSaveManager.Instance.QuickSave();
            PlayerLoop.Run(0.5f);
            // The bounty is cleared after the save, so seeing 25 again after F9 proves it came
            // from the loaded save.
            guard.SetBounty(PlayerCharacter.instance.Record, 0);
            Program.Run("press F9");
            PlayerLoop.Run(1f);
            Assert.Equal(25, guard.GetBounty(PlayerCharacter.instance.Record));
            NoErrors();
        }

        [Fact]
        public void AQuestStartedFromDialogRuns()
        {
            QuestData quest = null;
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, data =>
            {
                quest = GameContent.Ship(QuestTests.MakeQuest("rats"));
                DialogFlowGraph graph = GameContent.Ship(ScriptableObject.CreateInstance<DialogFlowGraph>());
                graph.AttachedQuest = quest;
                GreetingFlowNode greeting = graph.AddNode<GreetingFlowNode>();
                greeting.EditorGetStatement().text = "Rats in the cellar.";
                SetQuestStateNode start = graph.AddNode<SetQuestStateNode>();
                start.state = QuestState.started;
                graph.ConnectPorts(greeting, "Out", start, "In");
                GameContent.ListParam(data.characterGraphs, new List<CharacterGraphContainer> { new CharacterGraphContainer { graph = graph } });
            });
            // The quest instance exists before any talk, and it is not started yet.
            QuestInstance rats = QuestManager.Instance.GetQuestInstance("rats");
            Assert.NotEqual(QuestState.started, rats.GetQuestState());
            // E opens the dialog with the NPC, and the run gives the panel time to show the
            // greeting.
            Program.Run("press E");
            PlayerLoop.Run(2f);
            // Clicking past the greeting follows its Out port into the SetQuestStateNode, which
            // sets the attached quest to started.
            DialogTests.Click(GarratoGame.instance.gameUI.dialogPanel);
            PlayerLoop.Run(2f);
            NoErrors();
            Assert.Equal(QuestState.started, rats.GetQuestState());
            // The quest order lists only this quest, showing that starting it records it once.
            Assert.Equal(new[] { "rats" }, QuestManager.Instance.QuestOrder);
        }

        [Fact]
        public void EachMapStartsInItsWeatherAndMusicAndTheGateLeadsToTheCellarAndBack()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            // Each test starts its own new game after loading content, so every map test begins in
            // the first map.
            PlayNewGame();
            PlayerLoop.Run(1f);
            // A new game starts in the first map's weather and music, its sky's temperature read.
            Assert.Equal("clear", WeatherManager.instance.GetCurrentWeather().weatherData.name);
            Assert.Equal(20f, WeatherManager.instance.temperature);
            Assert.Equal("vale-theme", MusicManager.Instance.CurrentMusicClip.name);

            // The gate is 30 m to the right; through it the streamer loads the cellar, its first visit's weather and music.
            Program.Run("hold D 1.85");
            Program.Run("press E");
            PlayerLoop.Run(3f);
            Assert.Equal("Cellar", WorldManager.instance.loadedMap.id);
            // The player lands at an exact point in the cellar, so placement after loading is
            // checked precisely.
            Assert.Equal(new Vector3(10, 0, 6.5f), PlayerCharacter.instance.transform.position);
            Assert.Equal("still", WeatherManager.instance.GetCurrentWeather().weatherData.name);
            Assert.Equal("cellar-theme", MusicManager.Instance.CurrentMusicClip.name);

            // The cellar's door leads back in front of the gate, into the vale's weather and music.
            Program.Run("press E");
            PlayerLoop.Run(3f);
            // Returning puts the player back in the map that GameContent.MapId names, in front of
            // the gate.
            Assert.Equal(GameContent.MapId, WorldManager.instance.loadedMap.id);
            Assert.Equal(new Vector3(80, 0, 50), PlayerCharacter.instance.transform.position);
            Assert.Equal("clear", WeatherManager.instance.GetCurrentWeather().weatherData.name);
            Assert.Equal("vale-theme", MusicManager.Instance.CurrentMusicClip.name);
            NoErrors();
        }
    
        [Fact]
        public void TheBootStartsAnalyticsAndLogsSteamsFailedStart()
        {
            var logged = new List<string>();
            // Each log line is stored as its type followed by its message, so the assert can match
            // on the error type as well.
            Application.LogCallback log = (message, trace, type) => logged.Add(type + " " + message);
            Application.logMessageReceived += log;
            GameContent.Start(dataPath);
            PlayerLoop.Run(0.5f);
            // The handler is removed before asserting, so only logs from booting are collected.
            Application.logMessageReceived -= log;
            Assert.Equal(Application.version, GameAnalyticsSDK.GameAnalytics.Build);
            Assert.Contains(logged, m => m.StartsWith("Error Failed to intialize Steam Client"));
            // After the failed start the initializer reports false rather than being left set.
            Assert.False(Garrato.Utility.SteamworksInitializer.Initialized);
        }
    
        [Fact]
        public void RetiringAtTheBoundaryEndsInTheSlidesAndTheCreditsThenTheMenu()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            PlayNewGame();
            PlayerLoop.Run(1f);
            // The boundary is 30 m to the left; it asks first.
            Program.Run("hold A 1.85");
            Program.Run("press E");
            // Using the boundary opens a confirm dialog and pauses the game before anything leaves
            // the map.
            Assert.True(Garrato.UI.DialogMessageUI.isOpen);
            Assert.True(GarratoGame.instance.isPaused);
            Program.Run("click Ok");
            // After confirming, 3 s take the game to the Ending scene, where the first slide
            // already has a sprite.
            PlayerLoop.Run(3f);
            Assert.Equal("Ending", SceneManager.GetActiveScene().name);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<EndingSlideComponentUI>().slideShowImage.sprite);
            // A further 8 s move on from the slides to the Credits scene.
            PlayerLoop.Run(8f);
            Assert.Equal("Credits", SceneManager.GetActiveScene().name);
            Garrato.UI.CreditsUI credits = UnityEngine.Object.FindObjectOfType<Garrato.UI.CreditsUI>();
            // The credits' text children are read in hierarchy order, so headings and names
            // alternate as listed.
            Assert.Equal(new[] { "Design", "the team", "Thanks", "you, for playing" }, Array.ConvertAll(credits.groupParent.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text));
            // Another 9 s end the credits and return to the main menu.
            PlayerLoop.Run(9f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            NoErrors();
        }
    }
}
