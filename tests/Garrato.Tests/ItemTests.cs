using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Garrato.Item;
using Garrato.Player;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class ItemTests : IDisposable
    {
        readonly string dataPath = Path.Combine(Path.GetTempPath(), "garrato-items-" + Guid.NewGuid().ToString("N"));

        private PlayerCharacter Boot()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Program.Run("click Play");
            PlayerLoop.Run(1f);
            return PlayerCharacter.instance;
        }

        // A parameter's value as the editor stores it in the asset.
        private static void Param(Parameter p, object value)
        {
            for (Type t = p.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField("value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(p, value); break; }
            }
            typeof(Parameter).GetField("isSet", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, true);
        }

        private static ArmorItemData Armor(string name, float rating, params ItemSlotType[] slots)
        {
            ArmorItemData data = ScriptableObject.CreateInstance<ArmorItemData>();
            data.name = name;
            Param(data.itemName, name);
            Param(data.armorRatingMin, rating);
            Param(data.armorRatingMax, rating);
            Param(data.usableSlots, new List<ItemSlotType>(slots));
            Param(data.useMultipleSlots, slots.Length > 1);
            Param(data.onEquipSound, new List<RaltadexAudioClip>());
            Param(data.pickupSounds, new List<RaltadexAudioClip>());
            return data;
        }

        private static StatusEffectData Effect(string name, params Effect[] effects)
        {
            StatusEffectData data = ScriptableObject.CreateInstance<StatusEffectData>();
            data.name = data.statusEffectName = name;
            data.blacklistStatusEffects = new List<StatusEffectData>();
            data.weakenStatusEffects = new List<StatusEffectData>();
            data.effects = new List<Effect>(effects);
            return data;
        }

        [Fact]
        public void ThePlayerEquipsArmourFromItsInventoryAndItsRatingTakesOffDamage()
        {
            PlayerCharacter player = Boot();
            RPGBalanceSheet.Instance.armorRatingSkillAdd = 1f;
            RPGBalanceSheet.Instance.armorRatingMultiplier = 1f;
            ArmorItem plate = (ArmorItem)player.Inventory.AddItemData(Armor("breastplate", 10f, ItemSlotType.ChestArmor))[0];
            EquipItem equipped = null, unequipped = null;
            player.OnEquip += item => equipped = item;
            player.OnUnEquip += item => unequipped = item;
            DamageContext hit = new DamageContext(player) { criticalHitChanceMultiplier = -1 };

            Assert.True(plate.OnInventorySelect(0));
            Assert.Same(plate, player.equippedItems.GetItem(ItemSlotType.ChestArmor));
            Assert.True(plate.equipped && plate.IsSelected());
            Assert.Equal(new List<ItemSlotType> { ItemSlotType.ChestArmor }, plate.filledSlots);
            Assert.Same(plate, equipped);
            Assert.Equal(10f, player.Stats.GetArmorRating(hit));
            Assert.Equal(10f, player.Stats.GetArmorRating());
            Assert.Equal(20f, player.Stats.CalculateDamage(30f, hit));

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
            PlayerCharacter player = Boot();
            CharMaxedStatValue health = player.Stats.health;
            health.Value = health.MaximumValue.Value - 50f;
            float start = health.Value;
            ModPerSecondEffect heal = new ModPerSecondEffect
            {
                type = ModPerSecondEffect.StatType.Health, baseValue = new LeveledFloat(10f), percentageValue = new LeveledFloat(0f),
                valueCap = new LeveledFloat(100f), applyOnceASecond = true
            };
            StatusEffectData regen = Effect("regeneration", heal);
            StatusEffectInstance removed = null;
            player.OnStatusEffectRemove += instance => removed = instance;

            StatusEffectInstance instance = player.ApplyEffect(new LeveledStatusEffect(regen, 1f, 2.5f));
            Assert.Same(instance, player.GetCurrentStatusEffect(regen));
            PlayerLoop.Run(1.2f);
            Assert.Equal(start + 20f, health.Value, 3);
            PlayerLoop.Run(2f);
            Assert.Equal(start + 30f, health.Value, 3);
            Assert.Null(player.GetCurrentStatusEffect(regen));
            Assert.Same(instance, removed);
            Assert.True(instance.isRemoved);
        }

        [Fact]
        public void ThePlayerQuickLootsAContainersStack()
        {
            PlayerCharacter player = Boot();
            ItemData arrow = ScriptableObject.CreateInstance<ItemData>();
            arrow.name = "arrow";
            Param(arrow.stackable, true);
            Param(arrow.pickupSounds, new List<RaltadexAudioClip>());
            StaticContainer chest = new GameObject("chest").AddComponent<StaticContainer>();
            chest.containerName = "Chest";
            chest.itemLists = new List<CountedItemListAsset>();
            chest.additionalItems = new List<CountedItemData> { new CountedItemData(arrow, 3) };
            chest.level = new LevelValue();
            IQuickLootable loot = chest;
            List<BaseItem> taken = new List<BaseItem>();
            player.OnContainerItem += (item, added, container, type, stolen) => taken.Add(item);

            Inventory inventory = loot.QuickLootInventory;
            Assert.Equal(3, inventory.GetStack(arrow).Count);
            Assert.Null(((Container.ContainerSave)chest.SaveState(SaveReason.SaveFile)).inventory);
            loot.OnItemSelectAction(inventory.GetStack(arrow));

            Assert.Null(inventory.GetStack(arrow));
            Assert.Equal(3, player.Inventory.GetStack(arrow).Count);
            Assert.Same(player.Inventory, player.Inventory.GetStack(arrow).Item.inventory);
            Assert.Equal(3, taken.Count);
            Assert.Equal("Chest (Empty)", chest.GetName());
            Assert.NotNull(((Container.ContainerSave)chest.SaveState(SaveReason.SaveFile)).inventory);
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Assets.Clear();
            Scenes.Clear();
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
