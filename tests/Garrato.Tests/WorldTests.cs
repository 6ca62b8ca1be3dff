/*
 * Tests how world state survives saves, map reloads and record copies. Boot starts the content,
 * adds NPC records that each have a one-node AI graph, and plays a new game. SaveAndLoad saves a
 * slot, runs changes made after the save, and loads the slot back, so the tests can show that a
 * load undoes those changes. TwoMapWorld builds a bare WorldData for tests of LoadGameState and
 * SaveGameState without a world scene. The remaining tests cover DistanceDeactivator,
 * ObjectCombiner's colliders, and NPCRecord copies and owned volumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garrato.AI;
using Garrato.Player;
using Garrato.RecordSystem;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class WorldTests : GameTest
    {

        /// <summary>
        /// Finds an NPC record in the instance table's "characters" table. Its Character is the
        /// spawned object, which the tests expect to be null or destroyed once the NPC is dead or
        /// unloaded.
        /// </summary>
        static NPCRecord Record(string id) => WorldManager.instance.GetInstanceTable().GetRecord<NPCRecord>(id, "characters");

        // Boots with NPC records (id, position) in the cell, clicks Play and lets them spawn.
        static void Boot(string dataPath, params (string id, Vector3 position)[] npcs)
        {
            // The records are added after GameContent.Start and before the boot runs and the new
            // game starts, so the new game's cell holds them.
            GameContent.Start(dataPath);
            foreach (var (id, position) in npcs)
            {
                CharacterData data = GameContent.NewCharacterData(d =>
                {
                    // Each NPC gets a shipped state graph with a single AIStateNode, set as its
                    // data's stateGraph.
                    AIStateGraph graph = GameContent.Ship(ScriptableObject.CreateInstance<AIStateGraph>());
                    graph.AddNode<AIStateNode>();
                    GameContent.Param(d.stateGraph, graph);
                });
                GameContent.AddCharacterRecord(id, new NPCRecord(data, position, GameContent.MapId));
            }
            PlayerLoop.Run(1f);
            PlayNewGame();
        }

        // Saves, runs whatever changes the game after the save, then loads the save back.
        static void SaveAndLoad(string slot, Action afterSave)
        {
            // The callback sets saved only once the loop has run, so the assertion shows the save
            // finished within 0.5 s.
            bool saved = false;
            GlobalSaveManager.Instance.SaveGameAsync(slot, slot, false, false, () => saved = true);
            PlayerLoop.Run(0.5f);
            Assert.True(saved);
            // afterSave may be null; it runs between the save and the load.
            afterSave?.Invoke();
            Assert.True(GlobalSaveManager.Instance.LoadGame(slot));
            PlayerLoop.Run(1f);
        }

        [Fact]
        public void ADeadNPCStaysDeadAndAMovedHurtOneKeepsItsPlaceAndHealthAcrossASavedGame()
        {
            Boot(dataPath, ("victim", new Vector3(50, 0, 56)), ("walker", new Vector3(45, 0, 50)));
            NonPlayerCharacter victim = Record("victim").Character, walker = Record("walker").Character;
            Assert.NotNull(victim);
            Assert.NotNull(walker);
            PlayerCharacter player = PlayerCharacter.instance;
            // Damage of four times the maximum health kills the victim in one hit.
            victim.Stats.Damage(victim.Stats.health.MaximumValue.Value * 4, new DamageContext(victim) { attacker = player, criticalHitChanceMultiplier = -1 });
            Assert.True(victim.Dead);
            walker.transform.position = new Vector3(42, 0, 47);
            walker.Stats.Damage(3f, new DamageContext(walker) { attacker = player, criticalHitChanceMultiplier = -1 });
            float health = walker.Stats.health.Value;
            Assert.True(health < walker.Stats.health.MaximumValue.Value);
            // Three seconds later the dead victim's object is destroyed; a destroyed Unity object
            // compares equal to null.
            PlayerLoop.Run(3f);
            Assert.True(victim == null);
            NoErrors();

            // Changed after the save, the walker is put back as saved.
            SaveAndLoad("slot1", () => { walker.transform.position = new Vector3(60, 0, 60); walker.Stats.health.Value = 1; });
            Assert.True(Record("victim").IsDead);
            Assert.Null(Record("victim").Character);
            NonPlayerCharacter loaded = Record("walker").Character;
            Assert.NotNull(loaded);
            // The load spawns a new walker object rather than keeping the old one.
            Assert.NotSame(walker, loaded);
            Assert.True(Vector3.Distance(new Vector3(42, 0, 47), loaded.transform.position) < 0.1f);
            Assert.Equal(health, loaded.Stats.health.Value, 3);
            NoErrors();
        }

        [Fact]
        public void TheWorldDateIsSavedAndLoadedBack()
        {
            Boot(dataPath);
            TimeManager time = TimeManager.Instance;
            // The date is set to 12.25 days and changed to 40.5 after the save. At 2880 steps a
            // day, the 0.002-day margin allows about five steps during the load.
            time.SetDate(new WorldDate(12.25));
            double saved = time.GetWorldDateFloat();
            SaveAndLoad("slot1", () => time.SetDate(new WorldDate(40.5)));
            // Back at the saved date, plus the few steps the clock ran while loading.
            Assert.InRange(TimeManager.Instance.GetWorldDateFloat(), saved, saved + 0.002);
            NoErrors();
        }

        [Fact]
        public void LeavingAndReenteringTheMapKeepsItsNPCsAsTheyWere()
        {
            Boot(dataPath, ("victim", new Vector3(50, 0, 56)), ("walker", new Vector3(45, 0, 50)));
            NonPlayerCharacter victim = Record("victim").Character, walker = Record("walker").Character;
            victim.Stats.Damage(victim.Stats.health.MaximumValue.Value * 4, new DamageContext(victim) { attacker = PlayerCharacter.instance, criticalHitChanceMultiplier = -1 });
            walker.transform.position = new Vector3(42, 0, 47);
            PlayerLoop.Run(3f);

            // The streamer's two halves of a map switch: the map and its cell unload (their records
            // despawn), then, with no map loaded, the map is loaded again with the cells around the
            // camera. Streaming is paused in between (quickPlay) so its timer does not start the second half.
            WorldStreamer.instance.quickPlay = true;
            // Unloading must leave no map and no cells, and it despawns the walker.
            WorldStreamer.instance.UnloadCurrentMap();
            PlayerLoop.Run(0.5f);
            Assert.Null(WorldManager.instance.loadedMap);
            Assert.Empty(WorldManager.instance.loadedCells);
            Assert.True(walker == null);
            Assert.True(Record("walker").Character == null);
            WorldStreamer.instance.quickPlay = false;
            // UpdateMap(true) loads the map again; a single cell around the camera is expected.
            WorldStreamer.instance.UpdateMap(true);
            PlayerLoop.Run(1f);
            Assert.Same(WorldManager.instance.currentMap, WorldManager.instance.loadedMap);
            Assert.Single(WorldManager.instance.loadedCells);
            Assert.True(Record("victim").IsDead);
            Assert.True(Record("victim").Character == null);
            // The walker comes back as a new object at its moved position, and the victim stays
            // dead with no object.
            Assert.NotSame(walker, Record("walker").Character);
            Assert.True(Vector3.Distance(new Vector3(42, 0, 47), Record("walker").Character.transform.position) < 0.1f);
            NoErrors();
        }

        // A world of two maps with no world scene loaded.
        static WorldData TwoMapWorld()
        {
            // The loop and the domain reload handler are reset before the world is built.
            PlayerLoop.Reset();
            DomainReloadHelper.DomainReloadHandler.Reload();
            WorldData world = ScriptableObject.CreateInstance<WorldData>();
            world.id = "W";
            // Maps are added north first, then south; later tests index maps[0] and maps[1] in
            // that order.
            foreach (string id in new[] { "north", "south" })
            {
                MapData map = ScriptableObject.CreateInstance<MapData>();
                map.id = id;
                world.maps.Add(map);
            }
            return world;
        }

        [Fact]
        public void ANewGameStartsOnDayZeroUnlessTheClockIsSetAndHasNoSavedPlace()
        {
            WorldData world = TwoMapWorld();
            // A null state means a new game. The date stays as it was (0 here), and the saved
            // player location is zero.
            world.LoadGameState(null);
            Assert.Equal(0, TimeManager.Instance.GetWorldDateFloat(), 6);
            Assert.Equal(Vector3.zero, world.GetSavedPlayerLocation());
            // Its first save holds an empty state for each map.
            WorldState first = world.SaveGameState();
            Assert.Equal(new[] { "north", "south" }, first.maps.ConvertAll(m => m.id));
            Assert.Empty(first.GetMapState("south").cells);

            // A clock set before a null load is kept: 7.5 stays 7.5.
            TimeManager.Instance.SetDate(new WorldDate(7.5));
            world.LoadGameState(null);
            Assert.Equal(7.5, TimeManager.Instance.GetWorldDateFloat(), 6);
        }

        [Fact]
        public void ASaveOutsideThePlayedWorldKeepsEachMapsStoredStateAndTheLoadedPlayerPlace()
        {
            WorldData world = TwoMapWorld();
            var loaded = new WorldState { id = "W", playerLocation = new Vector3(1, 2, 3), playerMapId = "south" };
            var north = new MapState { id = "north" };
            // Both states have the id north; setting the second one replaces the first.
            loaded.SetMapState(new MapState { id = "north" });
            // A second state of the same map replaces the first.
            loaded.SetMapState(north);
            world.LoadGameState(loaded);
            // The loaded map keeps the same state object, not a copy.
            Assert.Same(north, world.maps[0].savedData);
            // A map the save does not hold gets a fresh state of its own.
            Assert.Equal("south", world.maps[1].savedData.id);
            Assert.Equal(new Vector3(1, 2, 3), world.GetSavedPlayerLocation());

            // The saved state carries the world's id, the same north object, two maps, and the
            // loaded player place and map.
            WorldState saved = world.SaveGameState();
            Assert.Equal("W", saved.world.id);
            Assert.Same(north, saved.GetMapState("north"));
            Assert.Equal(2, saved.maps.Count);
            // An id that no map has gives null.
            Assert.Null(saved.GetMapState("east"));
            Assert.Equal(new Vector3(1, 2, 3), saved.playerLocation);
            Assert.Equal("south", saved.playerMapId);
        }

        [Fact]
        public void AnObjectFarFromTheCameraIsDeactivatedAndActivatedAgainOnceItIsNear()
        {
            Play();
            Vector3 camera = CameraManager.CurrentCamera.transform.position;
            GameObject far = new GameObject("Far");
            far.transform.position = camera + new Vector3(0, 0, 30);
            // Deactivates at 20 m. At 30 m from the camera the object is inactive after 1.6 s, and
            // at 10 m it is active again within 0.6 s.
            far.AddComponent<DistanceDeactivator>().DeactivateDistance = 20f;
            PlayerLoop.Run(1.6f);
            Assert.False(far.activeSelf);
            far.transform.position = camera + new Vector3(0, 0, 10);
            PlayerLoop.Run(0.6f);
            Assert.True(far.activeSelf);
            NoErrors();
        }

        [Fact]
        public void MergedCollisionKeepsAMeshColliderAsItsMeshAtItsOffsetFromTheRoot()
        {
            PlayerLoop.Reset();
            GameObject rock = new GameObject("Rock");
            rock.transform.position = new Vector3(2, 0, 0);
            GameObject part = new GameObject("Part");
            part.transform.SetParent(rock.transform, false);
            part.transform.localPosition = new Vector3(3, 1, 0);
            MeshCollider source = part.AddComponent<MeshCollider>();
            source.sharedMesh = new Mesh();
            source.convex = true;
            ObjectCombiner combiner = rock.AddComponent<ObjectCombiner>();
            // With mesh merging off, Generate(false) makes one more MeshCollider that shares the
            // source's mesh and convex flag.
            combiner.mergeMeshes = false;

            combiner.Generate(false);
            MeshCollider merged = UnityEngine.Object.FindObjectsOfType<MeshCollider>().Single(c => c != source);
            Assert.Same(source.sharedMesh, merged.sharedMesh);
            Assert.True(merged.convex);
            // Worked numbers: the rock is at x 2 and the part at local (3, 1, 0), so the part sits
            // at world (5, 1, 0); the merged collider keeps the local offset (3, 1, 0).
            Assert.Equal(new Vector3(3, 1, 0), merged.transform.localPosition);
        }

        [Fact]
        public void ARecordCopyMovesApartWithItsOwnOwnedVolumesWhoseHomeFollowsRemovals()
        {
            // A record with no character data, placed at (5, 0, 5) on map north.
            var record = new NPCRecord(null, new Vector3(5, 0, 5), "north");
            RecordID inn = new RecordID("inn", "instances", "volumes"), farm = new RecordID("farm", "instances", "volumes");
            // A home that is not among the owned volumes is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => record.SetHome(inn));
            record.AddOwnedVolume(inn);
            record.AddOwnedVolume(farm);
            record.SetHome(farm);

            // A new game plays on copies: moving one or changing its looks leaves the other as it was.
            record.CharacterInstanceData.looks.SetFacialMorphValue("jaw", 0.5f);
            // Copy returns a base record, so it is cast back to NPCRecord.
            var copy = (NPCRecord)record.Copy();
            copy.transform.position = new Vector3(9, 0, 9);
            // Changing the copy's morphs leaves the original's jaw at 0.5 and gives it no brow
            // state at all.
            copy.CharacterInstanceData.looks.SetFacialMorphValue("jaw", 1f);
            copy.CharacterInstanceData.looks.SetFacialMorphValue("brow", 1f);
            Assert.Equal(new Vector3(5, 0, 5), record.transform.position);
            Assert.Equal(0.5f, record.CharacterInstanceData.looks.GetFacialMorphState("jaw").value);
            Assert.Null(record.CharacterInstanceData.looks.GetFacialMorphState("brow"));
            Assert.Equal(farm, copy.GetHome());

            // Removing a volume before the home keeps the home; removing the home clears it.
            copy.RemoveOwnedVolume(inn);
            Assert.Equal(farm, copy.GetHome());
            Assert.Equal(new List<RecordID> { inn, farm }, record.GetOwnedVolumes());
            Assert.Equal(farm, record.GetHome());
            // Removing the home volume clears the copy's home.
            copy.RemoveOwnedVolume(farm);
            Assert.True(copy.GetHome().IsNull());
        }
    }
}
