/*
 * Tests faction bounties and relationships in a hand-built world rather than a full game.
 * StartWorld resets the player loop and the domain helper, registers two factions in a lookup
 * table, sets the world date to 3.5 and puts a FactionManager and a StaticSaveComponent on an
 * inactive object before calling Init. Each test calls Create before changing any faction state.
 * The save test serialises through QuestTests' byte helpers, then loads into a second fresh world
 * whose new Faction objects must get their state back from the save.
 */
using DomainReloadHelper;
using Garrato.RecordSystem;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class FactionTests
    {
        /// <summary>
        /// One fixed record is used across both worlds, so the state saved for it can be asked for
        /// again after the reload.
        /// </summary>
        private readonly PlayerRecord player = new PlayerRecord { id = new RecordID("player", "instances", "characters") };

        /// <summary>A fresh process: guard and bandit factions in the lookup table, the faction manager initialised.</summary>
        private static StaticSaveComponent StartWorld(out Faction guard, out Faction bandits)
        {
            PlayerLoop.Reset();
            DomainReloadHandler.Reload();
            BuiltLookupTable table = ScriptableObject.CreateInstance<BuiltLookupTable>();
            guard = MakeFaction(table, "guard");
            bandits = MakeFaction(table, "bandits");
            // The start date of 3.5 lies before the bribe's 3.6 expiration, and the later date of
            // 3.7 lies after it.
            new GameObject("time").AddComponent<TimeManager>().SetDate(new WorldDate(3.5));
            GameObject managers = new GameObject("managers");
            managers.SetActive(false);
            managers.AddComponent<FactionManager>();
            StaticSaveComponent save = managers.AddComponent<StaticSaveComponent>();
            save.Init();
            return save;
        }

        private static Faction MakeFaction(BuiltLookupTable table, string id)
        {
            Faction faction = ScriptableObject.CreateInstance<Faction>();
            faction.id = id;
            faction.enableBounty = true;
            faction.enableReputation = true;
            // Guids and assets are added in pairs, so each guid and its faction share one index.
            table.guids.Add(id + "-guid");
            table.assets.Add(faction);
            return faction;
        }

        [Fact]
        public void BountiesAndRelationshipsAreKeptPerCharacterAndSaved()
        {
            StaticSaveComponent save = StartWorld(out Faction guard, out Faction bandits);
            save.Create();
            // Set to 100, then plus 50, gives 150; the relationship of -1.5 plus the bribe's +1
            // gives -0.5 while the date is before 3.6.
            guard.SetBounty(player, 100);
            guard.AddBounty(player, 50);
            guard.AddRelationship(player, -1.5f);
            guard.AddRelationshipMod(player, "bribe", new Faction.FactionRelationshipState.RelationshipMod { relationship = 1f, expirationTimeFilter = 3.6 });
            guard.SetInterfactionRelationship(bandits, -2f);
            Assert.Equal(150, guard.GetBounty(player));
            Assert.Equal(0, bandits.GetBounty(player));
            Assert.Equal(-0.5f, guard.GetRelationship(player));
            Assert.Equal(-2f, guard.GetRelationship(bandits));
            // Interfaction standing is one-way: the guard's view of the bandits is set, but the
            // bandits have none of the guard.
            Assert.Null(bandits.GetRelationship(guard));

            byte[] saved = QuestTests.SaveToBytes(save);
            // A second StartWorld makes new Faction objects, so the values checked next can only
            // come from the loaded bytes.
            save = StartWorld(out guard, out bandits);
            save.Load(QuestTests.LoadFromBytes(saved), SaveReason.Loading);
            Assert.Equal(150, guard.GetBounty(player));
            Assert.Equal(-0.5f, guard.GetRelationship(player));
            Assert.Equal(-2f, guard.GetRelationship(bandits));
            Assert.Equal(0, bandits.GetBounty(player));

            // The bribe lapses once the world date passes its expiration.
            TimeManager.Instance.SetDate(new WorldDate(3.7));
            Assert.Equal(-1.5f, guard.GetRelationship(player));
        }

        [Fact]
        public void BountyHashesApplyOnceAndDisabledFactionsIgnoreChanges()
        {
            StartWorld(out Faction guard, out Faction bandits).Create();
            // With hash 7, only the first add of 40 applies; the repeat add and the SetBounty to 5
            // under the same hash are ignored. The two unhashed adds of 10 both apply: 40 + 10 +
            // 10 = 60.
            guard.AddBounty(player, 40, 7);
            guard.AddBounty(player, 40, 7);
            guard.SetBounty(player, 5, 7);
            guard.AddBounty(player, 10);
            guard.AddBounty(player, 10);
            Assert.Equal(60, guard.GetBounty(player));

            // With both flags off, SetBounty and AddRelationship change nothing, leaving 0 and 0f.
            bandits.enableBounty = false;
            bandits.enableReputation = false;
            bandits.SetBounty(player, 100);
            bandits.AddRelationship(player, 2f);
            Assert.Equal(0, bandits.GetBounty(player));
            Assert.Equal(0f, bandits.GetRelationship(player));

            // A faction's standing towards a group skips itself and factions it has no view of.
            guard.SetInterfactionRelationship(bandits, -2f);
            // Setting again overwrites the value rather than adding a second entry, as the Single
            // check confirms.
            guard.SetInterfactionRelationship(bandits, -3f);
            // Of this group only the bandits count, so the result is the guard's -3 towards them.
            Assert.Equal(-3f, guard.GetRelationship(new[] { guard, bandits, ScriptableObject.CreateInstance<Faction>() }));
            Assert.Single(guard.GetAllInterFactionRelationships());
        }
    }
}
