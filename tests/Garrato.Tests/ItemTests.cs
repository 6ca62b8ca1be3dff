/*
 * Plays the real game through the GameTest base and checks equipment, armour ratings, status
 * effects, containers and saving end to end. Small factories build item, effect and container data
 * in code; the tests call Play() to boot into a new game, add data to the player, then advance
 * time with PlayerLoop.Run and assert on health, stats, slots or events. The worked numbers in the
 * asserts follow from those factories' fixed values, such as an armour roll whose minimum equals
 * its maximum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garrato.Item;
using Garrato.Player;
using Garrato.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class ItemTests : GameTest
    {

        /// <summary>
        /// Builds armour whose rating roll has equal minimum and maximum, so its rating is exactly
        /// the value given; it uses several slots at once only when more than one slot is passed,
        /// and gets empty sound lists.
        /// </summary>
        internal static ArmorItemData Armor(string name, float rating, params ItemSlotType[] slots)
        {
            ArmorItemData data = ScriptableObject.CreateInstance<ArmorItemData>();
            data.name = name;
            GameContent.Param(data.itemName, name);
            GameContent.Param(data.armorRatingMin, rating);
            GameContent.Param(data.armorRatingMax, rating);
            GameContent.Param(data.usableSlots, new List<ItemSlotType>(slots));
            GameContent.Param(data.useMultipleSlots, slots.Length > 1);
            GameContent.Param(data.onEquipSound, new List<RaltadexAudioClip>());
            GameContent.Param(data.pickupSounds, new List<RaltadexAudioClip>());
            return data;
        }

        /// <summary>
        /// Gives the asset and the effect the same name, and starts the blacklist and weaken lists
        /// empty so a test can add to them.
        /// </summary>
        internal static StatusEffectData Effect(string name, params Effect[] effects)
        {
            StatusEffectData data = ScriptableObject.CreateInstance<StatusEffectData>();
            data.name = data.statusEffectName = name;
            data.blacklistStatusEffects = new List<StatusEffectData>();
            data.weakenStatusEffects = new List<StatusEffectData>();
            data.effects = new List<Effect>(effects);
            return data;
        }

        /// <summary>
        /// Places a container on a new object with no item lists, so its contents come only from
        /// the items passed in.
        /// </summary>
        internal static StaticContainer Chest(string name, params CountedItemData[] items)
        {
            StaticContainer chest = new GameObject(name).AddComponent<StaticContainer>();
            chest.containerName = name;
            chest.itemLists = new List<CountedItemListAsset>();
            chest.additionalItems = new List<CountedItemData>(items);
            chest.level = new LevelValue();
            return chest;
        }

        internal static ItemData Stackable(string name)
        {
            ItemData data = ScriptableObject.CreateInstance<ItemData>();
            data.name = name;
            GameContent.Param(data.stackable, true);
            GameContent.Param(data.pickupSounds, new List<RaltadexAudioClip>());
            return data;
        }

        /// <summary>
        /// A health effect of perSecond applied once a second, with no percentage part and a cap of
        /// 100 per tick; stopOnFill decides whether a full bar ends it.
        /// </summary>
        private static ModPerSecondEffect Heal(float perSecond, bool stopOnFill) => new ModPerSecondEffect
        {
            type = ModPerSecondEffect.StatType.Health, baseValue = new LeveledFloat(perSecond), percentageValue = new LeveledFloat(0f),
            valueCap = new LeveledFloat(100f), applyOnceASecond = true, stopOnFill = stopOnFill
        };

        [Fact]
        public void ThePlayerEquipsArmourFromItsInventoryAndItsRatingTakesOffDamage()
        {
            PlayerCharacter player = Play();
            // AddItemData returns the items it created; a single non-stackable piece is at index
            // 0.
            ArmorItem plate = (ArmorItem)player.Inventory.AddItemData(Armor("breastplate", 10f, ItemSlotType.ChestArmor))[0];
            BaseItem equipped = null, unequipped = null;
            player.OnEquip += item => equipped = item;
            player.OnUnEquip += item => unequipped = item;
            DamageContext hit = new DamageContext(player) { criticalHitChanceMultiplier = -1 };

            // Selecting the item in the inventory equips it: it fills its only slot, is marked
            // equipped and selected, and raises OnEquip.
            Assert.True(plate.OnInventorySelect(0));
            Assert.Same(plate, player.equippedItems.GetItem(ItemSlotType.ChestArmor));
            Assert.True(plate.equipped && plate.IsSelected());
            Assert.Equal(new List<ItemSlotType> { ItemSlotType.ChestArmor }, plate.filledSlots);
            Assert.Same(plate, equipped);
            Assert.Equal(10f, player.Stats.GetArmorRating(hit));
            Assert.Equal(10f, player.Stats.GetArmorRating());
            // With a rating of 10 a 30-point hit comes through as 20, so the rating is taken off
            // damage point for point here.
            Assert.Equal(20f, player.Stats.CalculateDamage(30f, hit));

            // Unselecting reverses all of it, and the same hit then deals its full 30.
            Assert.True(plate.OnInventoryUnselect(0));
            Assert.Null(player.equippedItems.GetItem(ItemSlotType.ChestArmor));
            Assert.False(plate.equipped);
            Assert.Same(plate, unequipped);
            Assert.Equal(0f, player.Stats.GetArmorRating(hit));
            Assert.Equal(30f, player.Stats.CalculateDamage(30f, hit));
        }

        [Fact]
        public void AHealingEffectRunsOverItsLifetimeThenEnds()
        {
            PlayerCharacter player = Play();
            CharMaxedStatValue health = player.Stats.health;
            // Leaves 50 points of room so the heals below are not cut short by the maximum.
            health.Value = health.MaximumValue.Value - 50f;
            float start = health.Value;
            StatusEffectData regen = Effect("regeneration", Heal(10f, true));
            // Hovering it previews its base value over its lifetime.
            float preview = 0f;
            Action<PlayerBarsUI.HoverModifyMaxedStatMessage> onHover = message => preview = message.delta;
            MessagingSystem.AddLegacyListener(onHover);
            // Level 1 and lifetime 2.5: 10 a second over 2.5 seconds previews 25.
            regen.effects[0].OnInventoryHover(true, 1f, 2.5f);
            MessagingSystem.RemoveLegacyListener(onHover);
            Assert.Equal(25f, preview);
            StatusEffectInstance removed = null;
            player.OnStatusEffectRemove += instance => removed = instance;

            StatusEffectInstance instance = player.ApplyEffect(new LeveledStatusEffect(regen, 1f, 2.5f));
            Assert.Same(instance, player.GetCurrentStatusEffect(regen));
            // Two ticks of 10 within 1.2 seconds means one tick lands on apply and the next at one
            // second.
            PlayerLoop.Run(1.2f);
            Assert.Equal(start + 20f, health.Value, 3);
            // By 3.2 seconds a third tick has landed and the 2.5-second lifetime is over; no
            // fourth tick comes, the effect is gone and OnStatusEffectRemove got this instance.
            PlayerLoop.Run(2f);
            Assert.Equal(start + 30f, health.Value, 3);
            Assert.Null(player.GetCurrentStatusEffect(regen));
            Assert.Same(instance, removed);
            Assert.True(instance.isRemoved);

            // A drain of 50 a second capped at 5 takes 5 a tick.
            ModPerSecondEffect drain = Heal(-50f, false);
            drain.valueCap = new LeveledFloat(-5f);
            start = health.Value;
            player.ApplyEffect(new LeveledStatusEffect(Effect("poison", drain), 1f, 1.5f));
            // Lifetime 1.5 gives two ticks in 1.2 seconds, each held to 5, so health falls by 10
            // rather than 100.
            PlayerLoop.Run(1.2f);
            Assert.Equal(start - 10f, health.Value, 3);
        }

        [Fact]
        public void AHealNeverGivesMoreThanTheRoomItStartedWithAndAFullBarEndsIt()
        {
            PlayerCharacter player = Play();
            CharMaxedStatValue health = player.Stats.health;
            float max = health.MaximumValue.Value;
            health.Value = max - 15f;
            StatusEffectData salve = Effect("salve", Heal(10f, false));
            // Without stopOnFill the salve keeps running; its first tick on apply gives 10 of the
            // 15 points of room.
            player.ApplyEffect(new LeveledStatusEffect(salve, 1f, 10f));
            PlayerLoop.Run(0.5f);
            Assert.Equal(max - 5f, health.Value, 3);
            // Hurt between ticks: the next tick gives only the 5 left of the 15 room, then nothing.
            health.Value = max - 35f;
            PlayerLoop.Run(1f);
            Assert.Equal(max - 30f, health.Value, 3);
            PlayerLoop.Run(1f);
            Assert.Equal(max - 30f, health.Value, 3);
            // Removing the salve clears the way for a fresh heal, measured from health 30 below
            // maximum.
            player.RemoveEffect(salve);

            StatusEffectData potion = Effect("potion", Heal(50f, true));
            // With 30 of room a 50-point tick fills the bar to exactly the maximum, and stopOnFill
            // then ends the potion at once.
            player.ApplyEffect(new LeveledStatusEffect(potion, 1f, 10f));
            PlayerLoop.Run(0.5f);
            Assert.Equal(max, health.Value);
            Assert.Null(player.GetCurrentStatusEffect(potion));
        }

        [Fact]
        public void AWeakeningEffectLowersTheLevelOfTheOneItWeakensButLeavesLevelOne()
        {
            PlayerCharacter player = Play();
            StatusEffectData curse = Effect("curse");
            StatusEffectData ward = Effect("ward");
            ward.weakenStatusEffects.Add(curse);
            ward.weakenAmount = new LeveledInt(1);
            ward.weakenWhileActive = true;
            // The curse starts at level 3 and is applied before the ward, so the ward weakens an
            // effect that is already running.
            player.ApplyEffect(new LeveledStatusEffect(curse, 3f, 10f));

            player.ApplyEffect(new LeveledStatusEffect(ward, 1f, 10f));
            // 3 less the weaken amount of 1 gives 2.
            Assert.Equal(2f, player.GetCurrentStatusEffect(curse).level);
            // While the ward is active a new curse arrives weakened.
            player.RemoveEffect(curse);
            Assert.Equal(3f, player.ApplyEffect(new LeveledStatusEffect(curse, 4f, 10f)).level);
            player.RemoveEffect(curse);
            // Level 1 less 1 would be 0, but the curse stays at 1; the count of 2 is the ward and
            // one curse.
            Assert.Equal(1f, player.ApplyEffect(new LeveledStatusEffect(curse, 1f, 10f)).level);
            Assert.Equal(2, player.currentStatusEffects.Count);
        }

        [Fact]
        public void ThePlayerQuickLootsAContainersStack()
        {
            PlayerCharacter player = Play();
            ItemData arrow = Stackable("arrow");
            StaticContainer chest = Chest("Chest", new CountedItemData(arrow, 3));
            IQuickLootable loot = chest;
            List<BaseItem> taken = new List<BaseItem>();
            player.OnContainerItem += (item, added, container, type, stolen) => taken.Add(item);

            Inventory inventory = loot.QuickLootInventory;
            Assert.Equal(3, inventory.GetStack(arrow).Count);
            // An untouched chest saves a null inventory; the assert at the end shows that looting
            // makes it save one.
            Assert.Null(((Container.ContainerSave)chest.SaveState(SaveReason.SaveFile)).inventory);
            // Selecting the stack moves all three arrows to the player, empties the chest's stack
            // and raises OnContainerItem once per item.
            loot.OnItemSelectAction(inventory.GetStack(arrow));

            Assert.Null(inventory.GetStack(arrow));
            Assert.Equal(3, player.Inventory.GetStack(arrow).Count);
            // The moved stack's item points back at the player's inventory, not the chest's.
            Assert.Same(player.Inventory, player.Inventory.GetStack(arrow).Item.inventory);
            Assert.Equal(3, taken.Count);
            // An emptied container adds (Empty) to its name.
            Assert.Equal("Chest (Empty)", chest.GetName());
            Assert.NotNull(((Container.ContainerSave)chest.SaveState(SaveReason.SaveFile)).inventory);
        }

        [Fact]
        public void MultiSlotArmourForcesOutWhatItCoversAndRingsFillFreeSlotsFirst()
        {
            PlayerCharacter player = Play();
            ArmorItem plate = (ArmorItem)player.Inventory.AddItemData(Armor("breastplate", 10f, ItemSlotType.ChestArmor))[0];
            ArmorItem robe = (ArmorItem)player.Inventory.AddItemData(Armor("robe", 4f, ItemSlotType.ChestArmor, ItemSlotType.LegsArmor))[0];
            plate.Equip();
            // Equipping the two-slot robe over the plate forces the plate off, and the robe alone
            // then fills chest and legs with its rating of 4.
            robe.Equip();
            Assert.False(plate.equipped);
            Assert.Same(robe, player.equippedItems.GetItem(ItemSlotType.ChestArmor));
            Assert.Same(robe, player.equippedItems.GetItem(ItemSlotType.LegsArmor));
            Assert.Equal(new List<ItemSlotType> { ItemSlotType.ChestArmor, ItemSlotType.LegsArmor }, robe.filledSlots);
            Assert.Equal(4f, player.Stats.GetArmorRating());
            // Equip toggles: a second call takes the robe off both slots.
            robe.Equip();
            Assert.Empty(player.equippedItems.GetAllItems());

            ArmorItemData ringData = Armor("ring", 1f, ItemSlotType.LeftHandRing, ItemSlotType.RightHandRing);
            // Turning off multiple slots makes each ring take just one of its two slots.
            GameContent.Param(ringData.useMultipleSlots, false);
            List<BaseItem> rings = player.Inventory.AddItemData(ringData, 3);
            // Traced in order: ring 0 takes the free left slot, ring 1 the free right slot, and
            // ring 2, finding none free, replaces ring 0 in the left slot.
            foreach (BaseItem ring in rings) ((EquipItem)ring).Equip();
            Assert.Same(rings[2], player.equippedItems.GetItem(ItemSlotType.LeftHandRing));
            Assert.Same(rings[1], player.equippedItems.GetItem(ItemSlotType.RightHandRing));
            Assert.False(((EquipItem)rings[0]).equipped);
        }

        [Fact]
        public void EquippedItemsLeaveTheirSlotsWhenDroppedAndUnskilledArmourIsWeaker()
        {
            PlayerCharacter player = Play();
            StatType heavy = ScriptableObject.CreateInstance<StatType>();
            // A heavy-armour stat type ties the armour to the player's heavy armour skill.
            heavy.id = CoreStats.heavyArmor;
            ArmorItemData data = Armor("plate", 10f, ItemSlotType.ChestArmor);
            GameContent.Param(data.statType, heavy);
            // The minimum is one above the player's current skill, so the check fails.
            GameContent.Param(data.minimumSkill, player.Stats.GetStat(CoreStats.heavyArmor).Value + 1);
            ArmorItem plate = (ArmorItem)player.Inventory.AddItemData(data)[0];
            plate.Equip();
            Assert.False(plate.PassesMinimumStat());
            // Failing the minimum halves the armour's rating here: 10 becomes 5.
            Assert.Equal(5f, player.Stats.GetArmorRating());

            // Removing an equipped item from the inventory also unequips it and clears its slot.
            player.Inventory.RemoveItem(plate);
            Assert.False(plate.equipped);
            Assert.Null(player.equippedItems.GetItem(ItemSlotType.ChestArmor));
            Assert.Equal(0f, player.Stats.GetArmorRating());
        }

        [Fact]
        public void TheEquippedArmourIsWornAgainAfterASavedGameIsLoaded()
        {
            PlayerCharacter player = Play();
            ArmorItemData data = Armor("breastplate", 1f, ItemSlotType.ChestArmor);
            // With the minimum at 1 and the maximum at 1000 the rating is a random roll, which
            // gives the last assert its meaning.
            GameContent.Param(data.armorRatingMax, 1000f);
            // Saves name assets by their GUID in the build's lookup table.
            BuiltLookupTable.Instance.guids.Add("breastplate");
            BuiltLookupTable.Instance.assets.Add(data);
            ArmorItem plate = (ArmorItem)player.Inventory.AddItemData(data)[0];
            plate.Equip();
            bool saved = false;
            // Saving completes through a callback, so the loop is run before checking it.
            GlobalSaveManager.Instance.SaveGameAsync("slot1", "armoured", false, false, () => saved = true);
            PlayerLoop.Run(0.5f);
            Assert.True(saved);
            // Loading replaces the player: the checks below go through PlayerCharacter.instance
            // rather than the old player, and the worn armour is a different object.
            Assert.True(GlobalSaveManager.Instance.LoadGame("slot1"));
            PlayerLoop.Run(1f);

            Assert.Equal("breastplate", Assert.Single(PlayerCharacter.instance.Inventory.Items).itemData.itemName.Get());
            EquipItem worn = PlayerCharacter.instance.equippedItems.GetItem(ItemSlotType.ChestArmor);
            Assert.NotSame(plate, worn);
            Assert.Equal("breastplate", worn.itemData.itemName.Get());
            Assert.True(worn.equipped);
            // The rolled rating is the saved one, not a new roll.
            Assert.Equal(plate.GetEquipValue(), worn.GetEquipValue());
        }

        [Fact]
        public void ReapplyingAnEffectStacksByItsModeAndDoesNotAddASecondInstance()
        {
            PlayerCharacter player = Play();
            StatusEffectData poison = Effect("poison");
            StatusEffectInstance first = player.ApplyEffect(new LeveledStatusEffect(poison, 1f, 10f));
            // After 4 of its 10 seconds, 6 remain.
            PlayerLoop.Run(4f);
            // Reapplying returns the running instance; by default a shorter lifetime of 3 leaves
            // 6, while the longer 8 that follows replaces it, so the longer lifetime wins.
            Assert.Same(first, player.ApplyEffect(new LeveledStatusEffect(poison, 1f, 3f)));
            Assert.Equal(6f, first.GetRemainingLifetime(), 1);
            player.ApplyEffect(new LeveledStatusEffect(poison, 1f, 8f));
            Assert.Equal(8f, first.GetRemainingLifetime(), 1);
            // AddLifetime adds the new 2 seconds to the 8 left, giving 10.
            player.ApplyEffect(new LeveledStatusEffect(poison, 1f, 2f, new StatusEffectData.StackMode { type = StatusEffectData.StackModeType.AddLifetime }));
            Assert.Equal(10f, first.GetRemainingLifetime(), 1);
            StatusEffectData.StackMode addLevel = new StatusEffectData.StackMode { type = StatusEffectData.StackModeType.AddLevel, addLevel = 2, maxLevel = 4 };
            // AddLevel by 2 with a ceiling of 4: level 1 goes to 3, then 5 is held to 4.
            player.ApplyEffect(new LeveledStatusEffect(poison, 1f, 2f, addLevel));
            player.ApplyEffect(new LeveledStatusEffect(poison, 1f, 2f, addLevel));
            Assert.Equal(4f, first.level);
            Assert.Single(player.currentStatusEffects);
        }

        [Fact]
        public void EffectsAreRefusedByLifeModeAndStrippedByABlacklistingEffect()
        {
            PlayerCharacter player = Play();
            StatType strength = ScriptableObject.CreateInstance<StatType>();
            strength.id = CoreStats.strength;
            strength.isAttribute = true;
            StatusEffectData might = Effect("might", new ModStatEffect { stat = strength, modification = new LeveledFloat(2.5f) });
            StatusEffectData undeadOnly = Effect("necrotic");
            undeadOnly.onlyApplyToLifeMode = StatusEffectData.StatusCharacterLifeMode.undead;
            StatusEffectData cleanse = Effect("cleanse");
            cleanse.blacklistStatusEffects.Add(might);
            int baseStrength = strength.GetStat(player).Value;

            // The effect is only for undead, so applying it to the player returns null and adds
            // nothing.
            Assert.Null(player.ApplyEffect(new LeveledStatusEffect(undeadOnly, 1f, 5f)));
            // A lifetime of -1 never counts down: after two seconds the remaining lifetime is
            // still -1.
            player.ApplyEffect(new LeveledStatusEffect(might, 1f, -1f));
            // The 2.5 bonus shows as 3 on the integer strength value.
            Assert.Equal(baseStrength + 3, strength.GetStat(player).Value);
            PlayerLoop.Run(2f);
            Assert.Equal(-1f, player.GetCurrentStatusEffect(might).GetRemainingLifetime());

            // Applying cleanse strips might, its blacklisted effect, and strength returns to its
            // base.
            player.ApplyEffect(new LeveledStatusEffect(cleanse, 1f, 5f));
            Assert.Null(player.GetCurrentStatusEffect(might));
            Assert.Equal(baseStrength, strength.GetStat(player).Value);
        }

        [Fact]
        public void LootFromAnOwnedContainerIsStolenAndTheLootedContainerSavesItsInventory()
        {
            PlayerCharacter player = Play();
            ItemData coin = Stackable("coin");
            Faction guild = ScriptableObject.CreateInstance<Faction>();
            StaticContainer chest = Chest("chest", new CountedItemData(coin, 2));
            // Ownership by a faction makes taking from the chest illegal for the player.
            chest.owner = new OwnedObject { factionOwners = new List<Faction> { guild } };
            IQuickLootable loot = chest;
            int stolenReports = 0;
            player.OnContainerItem += (item, added, container, type, stolen) => stolenReports += stolen ? 1 : 0;

            Assert.True(loot.QuickLootIlligal);
            // Its lock, set up as a loaded cell's chest, is the owner's too.
            ((IComponentSaver)chest).Init();
            Assert.True(chest.containerLock.IsIlligal(player));
            // Every coin moved from the owned chest is marked stolen and reported as stolen once,
            // giving 2 reports for 2 coins.
            loot.OnItemSelectAction(loot.QuickLootInventory.Stacks[0]);
            Assert.All(player.Inventory.GetStack(coin).Items, item => Assert.True(item.isStolen));
            Assert.Equal(2, stolenReports);

            chest.AddItem(coin, 1);
            // Saved after the looting and one new coin, the chest's state holds a single coin.
            Container.ContainerSave saved = (Container.ContainerSave)chest.SaveState(SaveReason.SaveFile);
            StaticContainer reloaded = Chest("chest", new CountedItemData(coin, 5));
            // Loading that state into a fresh chest with 5 coins of its own leaves 1, so the saved
            // inventory replaces the chest's item data.
            reloaded.LoadState(saved, SaveReason.Loading);
            Assert.Equal(1, ((IQuickLootable)reloaded).QuickLootInventory.GetItemDataCount(coin));

            // Taking all through its window (the chest 1.5 m ahead) reports each item stolen once.
            chest.transform.position = new Vector3(50, 1, 51.5f);
            chest.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            PlayerLoop.Run(0.5f);
            // The count is reset so that only the window's taking is counted.
            stolenReports = 0;
            Program.Run("press F");
            Program.Run("press E");
            // One coin was left after the quick loot, so one stolen report means one report per
            // item taken.
            Assert.Equal(0, chest.inventory.GetItemDataCount(coin));
            Assert.Equal(1, stolenReports);
        }
    }
}
