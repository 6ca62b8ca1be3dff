using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Garrato.Animation;
using Garrato.Item;
using Garrato.Player;
using Garrato.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class CombatTests : GameTest
    {

        // Sets a private [SerializeField] field, as the editor does.
        internal static void Set(object target, string field, object value)
        {
            FieldInfo f = null;
            for (Type t = target.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            f.SetValue(target, value);
        }

        static StatType Stat(string id)
        {
            StatType stat = ScriptableObject.CreateInstance<StatType>();
            stat.id = id;
            return stat;
        }

        // A status effect for 5 s, as a spell effect lists it.
        static LeveledLeveledStatusEffect ForFiveSeconds(StatusEffectData data)
        {
            var leveled = new LeveledLeveledStatusEffect();
            Set(leveled, "statusEffect", data);
            Set(leveled, "lifetime", new LeveledFloat(5f, 0));
            return leveled;
        }

        // A slate of a self-buff spell: level 1, costs manaCost mana, applies a 5 s status effect to its caster, quick-use cooldown 3 s.
        internal static SlateSpellItemData BuffSlate(StatusEffectData buff, float manaCost)
        {
            var effect = new SelfStatusEffectSpellEffect();
            Set(effect, "statusEffect", ForFiveSeconds(buff));
            return Slate(effect, manaCost);
        }

        // A slate of a spell of one effect: level 1, costs manaCost mana, quick-use cooldown 3 s.
        static SlateSpellItemData Slate(SpellEffect effect, float manaCost)
        {
            SpellData spell = ScriptableObject.CreateInstance<SpellData>();
            spell.spellName = "ward";
            spell.statType = Stat(CoreStats.alterationMagic);
            spell.manaCost = manaCost;
            spell.quickUseCooldown = new LeveledFloat(3f, 0);
            spell.castSounds = new List<RaltadexAudioClip>();
            Set(spell, "spells", new List<SpellEffect> { effect });

            SlateSpellItemData data = ScriptableObject.CreateInstance<SlateSpellItemData>();
            GameContent.Param(data.itemName, "Slate of {name} {lvl}");
            GameContent.Param(data.spellData, new LeveledSpellData { spellData = spell, level = 1 });
            GameContent.Param(data.handStateHander, ScriptableObject.CreateInstance<AimingItemHandStateHandler>());
            GameContent.Param(data.pickupSounds, new List<RaltadexAudioClip>());
            return data;
        }

        [Fact]
        public void ThePlayerCastsASelfSpellFromAQuickslotSpendingManaUnderItsCooldown()
        {
            PlayerCharacter player = Play();
            StatusEffectData ward = ScriptableObject.CreateInstance<StatusEffectData>();
            ward.name = ward.statusEffectName = "ward";
            ward.blacklistStatusEffects = new List<StatusEffectData>();
            ward.weakenStatusEffects = new List<StatusEffectData>();
            ward.effects = new List<Effect>();
            BaseItem slate = player.Inventory.AddItemData(BuffSlate(ward, 10f))[0];
            Assert.Equal("Slate of ward I", slate.GetFullItemName());
            Assert.True(player.QuickSlotController.AddShortcut(1, new QuickSlot(player.Inventory.GetStack(slate.itemData))));
            CharMaxedStatValue mana = player.Stats.mana;
            // The spell works at the slate's level 1 x the alteration and intelligence factors (1.4 x 1.48) and costs
            // 5 + 5 x that level + that level x its 10: 36.08 of the full 190 (the press's two frames regrow 0.2).
            float cost = 5f + 1.4f * 1.48f * 15f, full = mana.Value;

            Program.Run("press Alpha1");
            NoErrors();
            Assert.Equal(full - cost, mana.Value, 0.5f);
            StatusEffectInstance applied = player.GetCurrentStatusEffect(ward);
            Assert.NotNull(applied);
            Assert.Equal(5f, applied.GetRemainingLifetime(), 1);
            // A slate is not used up; the slot cools down for the spell's quick-use cooldown and refuses a cast meanwhile.
            Assert.Same(slate, player.Inventory.GetStack(slate.itemData).Item);
            player.RemoveEffect(ward);
            Program.Run("press Alpha1");
            Assert.Null(player.GetCurrentStatusEffect(ward));
            Assert.Equal(full - cost, mana.Value, 0.5f);

            // Short of the cost the spell is refused and tells the player so; with it, it casts.
            PlayerLoop.Run(3f);
            bool told = false;
            player.Stats.OnNotEnoughManaEvent += () => told = true;
            mana.Value = cost - 1f;
            Program.Run("press Alpha1");
            Assert.True(told);
            Assert.Null(player.GetCurrentStatusEffect(ward));
            Assert.Equal(cost - 1f, mana.Value, 0.5f);
            mana.Value = cost + 0.1f;
            Program.Run("press Alpha1");
            Assert.NotNull(player.GetCurrentStatusEffect(ward));
            Assert.Equal(0.1f, mana.Value, 0.5f);

            // A scroll of the spell is used up by its cast: one of a stack of three per cast.
            player.RemoveEffect(ward);
            SlateSpellItemData scrollData = BuffSlate(ward, 10f);
            GameContent.Param(scrollData.isSpellScroll, true);
            GameContent.Param(scrollData.stackable, true);
            BaseItem scroll = player.Inventory.AddItemData(scrollData, 3)[0];
            Assert.True(player.QuickSlotController.AddShortcut(2, new QuickSlot(player.Inventory.GetStack(scroll.itemData))));
            mana.Value = full;
            Program.Run("press Alpha2");
            Assert.NotNull(player.GetCurrentStatusEffect(ward));
            Assert.Equal(2, player.Inventory.GetStack(scrollData).Count);
            NoErrors();
        }

        [Fact]
        public void ATargetSpellCastFromAQuickslotCharmsTheNPCInFrontIntoTheCastersCompanion()
        {
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, null);
            PlayerCharacter player = PlayerCharacter.instance;
            StatusEffectData charm = ScriptableObject.CreateInstance<StatusEffectData>();
            charm.name = charm.statusEffectName = "charm";
            charm.blacklistStatusEffects = new List<StatusEffectData>();
            charm.weakenStatusEffects = new List<StatusEffectData>();
            charm.effects = new List<Effect> { new TemporaryCompanionEffect() };
            var effect = new TargetStatusEffectSpellEffect { targetDistance = new LeveledFloat(5f) };
            effect.statusEffects.Add(ForFiveSeconds(charm));
            BaseItem slate = player.Inventory.AddItemData(Slate(effect, 10f))[0];
            Assert.True(player.QuickSlotController.AddShortcut(1, new QuickSlot(player.Inventory.GetStack(slate.itemData))));
            float full = player.Stats.mana.Value;

            Program.Run("press Alpha1");
            Assert.Equal(full - (5f + 1.4f * 1.48f * 15f), player.Stats.mana.Value, 0.5f);
            Assert.NotNull(npc.GetCurrentStatusEffect(charm));
            Assert.Equal(CompanionType.Undefined, player.Relationships.Companions[npc.Record.GetReference()]);
            NoErrors();
        }

        // Sends a clip event to the character's animation receiver, as the animator does when a playing clip reaches it.
        internal static void ClipEvent(CharacterBase character, string id)
        {
            object clip = new AnimatorClipInfo();
            typeof(AnimatorClipInfo).GetField("m_Weight", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(clip, 1f);
            AnimationEvent clipEvent = new AnimationEvent { functionName = "Event", stringParameter = id };
            typeof(AnimationEvent).GetProperty("animatorClipInfo").SetValue(clipEvent, clip);
            character.avatar.characterAnimator.Event(clipEvent);
        }

        // A sword: 10 damage, a blade 1 m long from the hand whose swing strikes what it sweeps through.
        internal static MeleeItemData Sword()
        {
            MeleeItemData data = ScriptableObject.CreateInstance<MeleeItemData>();
            GameContent.Param(data.itemName, "sword");
            GameContent.Param(data.damageMin, 10f);
            GameContent.Param(data.damageMax, 10f);
            GameContent.Param(data.attributeType, Stat(CoreStats.strength));
            GameContent.Param(data.statType, Stat(CoreStats.lightWeapon));
            GameContent.Param(data.handStateHander, ScriptableObject.CreateInstance<MeleeHandStateHandler>());
            GameContent.Param(data.attachToRighthand, true);
            GameContent.Param(data.onAttackSounds, new List<RaltadexAudioClip>());
            GameContent.Param(data.pickupSounds, new List<RaltadexAudioClip>());
            GameContent.Param(data.handMesh, Prefabs.Build("sword", blade =>
            {
                MeleeDamageComponent damage = blade.AddComponent<MeleeDamageComponent>();
                GameObject tip = new GameObject("tip");
                tip.transform.SetParent(blade.transform, false);
                tip.transform.localPosition = new Vector3(0, 0, 1);
                // The start point is the tip: the range extension lengthens the blade past it.
                Set(damage, "startPoint", tip.transform);
                Set(damage, "endPoint", blade.transform);
            }));
            return data;
        }

        [Fact]
        public void ThePlayerSwingsADrawnSwordAtTheNPCInFront()
        {
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, null);
            PlayerCharacter player = PlayerCharacter.instance;
            // The NPC wears light armour of rating 10.
            ArmorItemData mail = ItemTests.Armor("mail", 10f, ItemSlotType.ChestArmor);
            GameContent.Param(mail.statType, Stat(CoreStats.lightArmor));
            ((ArmorItem)npc.Inventory.AddItemData(mail)[0]).Equip();
            MeleeItem sword = (MeleeItem)player.Inventory.AddItemData(Sword())[0];
            Assert.True(sword.OnInventorySelect(0));
            Program.Run("press Mouse0");
            ClipEvent(player, "unsheathvisual");
            Assert.Equal(ItemHandStateHandler.State.Unsheathed, sword.stateHandler.state);
            // A hold let go before the aim is ready is cancelled: the next swing stays a quick one.
            Program.Run("hold Mouse0 0.4");
            Assert.Equal(ItemHandStateHandler.State.Unsheathed, sword.stateHandler.state);
            Program.Run("press Mouse0");
            NoErrors();
            Assert.Equal(ItemHandStateHandler.State.QuickAttacking, sword.stateHandler.state);
            // The NPC stands within the blade's reach.
            npc.transform.position = player.transform.position + player.transform.forward * 1.4f;
            float health = npc.Stats.health.Value;
            // The clip thrusts the hand forward at chest height through the damage window.
            Transform hand = player.avatar.FindBoneFromList("righthand");
            hand.localPosition = new Vector3(0, 1.2f, 0);
            ClipEvent(player, "attacktrigger");
            ClipEvent(player, "damagestart");
            hand.localPosition = new Vector3(0, 1.2f, 0.6f);
            PlayerLoop.Run(0.1f);
            ClipEvent(player, "damagestop");
            // The sword's 10 x the light weapon and strength factors (1 + 0.02 x 20, 1 + 0.02 x 24), less the mail's 10 x the NPC's light armour factor (1 + 0.02 x 3).
            Assert.Equal(health - (10f * 1.4f * 1.48f - 10f * 1.06f), npc.Stats.health.Value, 3);
            ClipEvent(player, "attackcomplete");
            Assert.Equal(ItemHandStateHandler.State.Unsheathed, sword.stateHandler.state);
            // A held block (no parry window) parries from the clip's block event until the block time (1 s) ends it; a later hit lands in full.
            ((MeleeHandStateHandler)sword.stateHandler).enableRightMouseBlocking = true;
            GameContent.Param(sword.itemData.canBeParried, true);
            Program.Run("down Mouse1");
            PlayerLoop.Run(0.1f);
            ClipEvent(player, "blockstart");
            PlayerLoop.Run(2.5f);
            Program.Run("up Mouse1");
            Assert.Equal(10f, player.Stats.Damage(10, new DamageContext(player, npc) { allowBlock = true, allowParry = true, criticalHitChanceMultiplier = -1 }), 3);
            NoErrors();
        }

        // The host's ranged factors: 1 + 0.02 x the marksman skill, times 1 + 0.02 x agility.
        static float Factors(PlayerCharacter player) =>
            (1 + 0.02f * player.Stats.skills.stats[CoreStats.marksman].Value) * (1 + 0.02f * player.Stats.attributes.stats[CoreStats.agility].Value);

        // A flight of 30 m/s straight ahead, over in 2 s.
        static ProjectileSettings Flight() => new ProjectileSettings { speed = 30, radius = 0.05f, lifetime = 2, onDestroyVisualEffect = new VisualEffect() };

        // Draws the aiming item in hand, aims, looses and lets the shot fly for 0.2 s, sending the clips' events as the animator would.
        static void Loose(PlayerCharacter player)
        {
            Program.Run("press Mouse0");
            ClipEvent(player, "unsheathvisual");
            Program.Run("down Mouse0");
            ClipEvent(player, "aimready");
            Program.Run("up Mouse0");
            ClipEvent(player, "attacktrigger");
            PlayerLoop.Run(0.2f);
        }

        [Fact]
        public void ThePlayerShootsItsLastArrowIntoTheHeadOfTheNPCInFront()
        {
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, null);
            PlayerCharacter player = PlayerCharacter.instance;
            // Damage = the bow's + the arrow's, each x the marksman and agility factors (1 + 0.02 x each).
            float factor = Factors(player);
            BowItemData bow = ScriptableObject.CreateInstance<BowItemData>();
            GameContent.Param(bow.damageMin, 10f);
            GameContent.Param(bow.damageMax, 10f);
            GameContent.Param(bow.projectileSlot, ItemSlotType.Arrow);
            GameContent.Param(bow.handStateHander, ScriptableObject.CreateInstance<AimingItemHandStateHandler>());
            GameContent.Param(bow.aimSound, new List<RaltadexAudioClip>());
            GameContent.Param(bow.onAttackSound, new List<RaltadexAudioClip>());
            ArrowItemData arrow = ScriptableObject.CreateInstance<ArrowItemData>();
            GameContent.Param(arrow.damage, 4f);
            GameContent.Param(arrow.usableSlots, new List<ItemSlotType> { ItemSlotType.Arrow });
            GameContent.Param(arrow.projectileSettings, Flight());
            GameContent.Param(arrow.projectilePrefab, Prefabs.Build("arrow", null));
            GameContent.Param(arrow.pickupMeshList, new List<GameObject> { Prefabs.Build("arrow-mesh", null) });
            // The bow is enchanted to give what it hits a 5 s mark, whose lifetime adds up when it is given again.
            StatusEffectData mark = ItemTests.Effect("mark");
            var markOnHit = new StatusEffectEnchantmentEffect();
            Set(markOnHit, "triggerEvent", StatusEffectEnchantmentEffect.StatusEffectEnchantmentEffectEvent.OnDamage);
            Set(markOnHit, "target", StatusEffectEnchantmentEffect.StatusEffectEnchantmentEffectTarget.Target);
            LeveledLeveledStatusEffect markFor5s = ForFiveSeconds(mark);
            Set(markFor5s, "stackMode", new StatusEffectData.StackMode { type = StatusEffectData.StackModeType.AddLifetime });
            Set(markOnHit, "statusEffect", markFor5s);
            EnchantmentData marking = ScriptableObject.CreateInstance<EnchantmentData>();
            marking.effects.Add(markOnHit);
            marking.baseItemDataFilterBlacklist = new List<ItemData>();
            marking.baseItemDataFilterWhitelist = new List<ItemData>();
            BaseItem bowItem = player.Inventory.AddItemData(bow)[0];
            ((EquipItem)bowItem).AddEnchantment(marking, 1f);
            Assert.True(bowItem.OnInventorySelect(0));
            Assert.True(player.Inventory.AddItemData(arrow)[0].OnInventorySelect(0));
            float health = npc.Stats.health.Value;

            // Shot from the eyes, it strikes the head: the bow's and the shot arrow's damage, doubled for a projectile's head hit, with no melee hit-pause.
            Loose(player);
            Assert.Null(player.Inventory.GetStack(arrow));
            Assert.Equal(health - (10f + 4f) * factor * 2, npc.Stats.health.Value, 3);
            Assert.Equal(1f, Time.timeScale);
            // The one hit gives the mark once.
            Assert.Equal(5f, npc.GetCurrentStatusEffect(mark).GetRemainingLifetime(), 0.5f);
            NoErrors();
        }

        [Fact]
        public void ThePlayerThrowsItsLastKnifeIntoTheHeadOfTheNPCInFront()
        {
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, null);
            PlayerCharacter player = PlayerCharacter.instance;
            // Damage = the knife's x the thrower's marksman and agility factors.
            float factor = Factors(player);
            ThrowingItemData knife = ScriptableObject.CreateInstance<ThrowingItemData>();
            GameContent.Param(knife.damage, 6f);
            GameContent.Param(knife.stackable, true);
            GameContent.Param(knife.handStateHander, ScriptableObject.CreateInstance<AimingItemHandStateHandler>());
            GameContent.Param(knife.missilePrefab, Prefabs.Build("knife", null));
            ProjectileSettings settings = Flight();
            settings.knockbackForce = 400;
            GameContent.Param(knife.missileSettings, settings);
            GameContent.Param(knife.onShootSounds, new List<RaltadexAudioClip>());
            Assert.True(player.Inventory.AddItemData(knife)[0].OnInventorySelect(0));
            float health = npc.Stats.health.Value, z = npc.transform.position.z;

            // The thrown knife leaves the inventory; its head hit deals double, with no melee hit-pause.
            Loose(player);
            Assert.Null(player.Inventory.GetStack(knife));
            Assert.Equal(health - 6f * factor * 2, npc.Stats.health.Value, 3);
            Assert.Equal(1f, Time.timeScale);
            // Its knockback pushes the NPC the way the knife flew, away from the player.
            PlayerLoop.Run(0.5f);
            Assert.True(npc.transform.position.z > z + 0.5f, $"{z} -> {npc.transform.position.z}");
            NoErrors();
        }

        [Fact]
        public void KillingAnNPCGivesExperienceAndEnoughOfItBanksALevelUpThePlayerThenTakes()
        {
            // The editor sets the NPC's experience multiplier (an unset one gives no experience).
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, data => GameContent.Param(data.experienceMultiplier, 1f));
            PlayerCharacter player = PlayerCharacter.instance;
            CharacterStatsController stats = player.Stats;
            int start = stats.ExperiencePoints, level = stats.Level;
            // The next level takes 100 XP a level: 2000 at the start's level 20.
            int need = (int)RPGBalance.Instance.characterXPRequirement.Evaluate(level);
            Assert.Equal(2000, need);

            npc.Stats.Damage(npc.Stats.health.MaximumValue.Value * 4, new DamageContext(npc) { attacker = player, criticalHitChanceMultiplier = -1 });
            Assert.True(npc.Dead);
            int kill = RPGBalance.Instance.killXpPerLevelBase + RPGBalance.Instance.killXpPerLevelMultiplier * npc.Stats.Level;
            Assert.Equal(start + kill, stats.ExperiencePoints);
            Assert.Equal(0, stats.SavedLevelUps);

            int announced = 0;
            Action<LevelUpMessage> onLevelUp = message => announced = message.level;
            MessagingSystem.AddLegacyListener<LevelUpMessage>(onLevelUp);
            Assert.True(stats.AddExperiencePoints(need - stats.ExperiencePoints + 7));
            MessagingSystem.RemoveLegacyListener<LevelUpMessage>(onLevelUp);
            // The level-up is banked with the excess carried over; taking it raises the level.
            Assert.Equal(7, stats.ExperiencePoints);
            Assert.Equal(1, stats.SavedLevelUps);
            Assert.Equal(level + 1, announced);
            Assert.Equal(level, stats.Level);
            Program.Run("press F5");
            PlayerLoop.Run(0.5f);
            int raised = 0;
            stats.OnLevelUp += l => raised = l;
            stats.SavedLevelUp();
            Assert.Equal(level + 1, stats.Level);
            Assert.Equal(level + 1, raised);
            Assert.Equal(0, stats.SavedLevelUps);
            // The quicksave made before it was taken still holds the banked level-up.
            GlobalSaveManager.Instance.LoadRecentFile(true, player.characterData.CharName);
            PlayerLoop.Run(1f);
            Assert.Equal(1, PlayerCharacter.instance.Stats.SavedLevelUps);
            Assert.Equal(level, PlayerCharacter.instance.Stats.Level);
            NoErrors();
        }

        [Fact]
        public void ExperienceGainsRoundUpThroughTheirModifiersBankOneLevelAtATimeAndStopAtTheCap()
        {
            CharacterStatsController stats = Play().Stats;
            int level = stats.Level;
            int need = (int)RPGBalance.Instance.characterXPRequirement.Evaluate(level);
            Func<float, float> bonus = xp => xp * 1.5f;
            stats.ModifyExperienceGain.RegisterMod(bonus);
            Assert.False(stats.AddExperiencePoints(3));
            Assert.Equal(5, stats.ExperiencePoints);

            // A gain worth two levels banks only one; the rest waits for the next gain.
            stats.ModifyExperienceGain.UnregisterMod(bonus);
            int next = (int)RPGBalance.Instance.characterXPRequirement.Evaluate(level + 1);
            Assert.True(stats.AddExperiencePoints(need + next - 5));
            Assert.Equal(1, stats.SavedLevelUps);
            Assert.Equal(next, stats.ExperiencePoints);
            // At the level cap (counting banked levels) a full bar banks nothing and keeps its experience.
            RPGBalance.Instance.levelCap = level + 1;
            stats.AddExperiencePoints(0);
            Assert.Equal(1, stats.SavedLevelUps);
            Assert.Equal(next, stats.ExperiencePoints);
            RPGBalance.Instance.levelCap = level + 2;
            Assert.True(stats.AddExperiencePoints(0));
            Assert.Equal(2, stats.SavedLevelUps);
            Assert.Equal(0, stats.ExperiencePoints);
            NoErrors();
        }
    }
}
