/*
 * Drives a running game with key commands sent to Program.Run and with simulated time from
 * PlayerLoop, then checks what the player's keys did: movement, jumping, crouching, sprinting on
 * stamina, fall damage, quicksave and load, ladders, a lever, inventory prices and quickslots,
 * lock picking and keys, body parts, and face shapes on worn clothing. Each test starts from
 * Play() or NPCTests.StartWithNPC and ends with NoErrors(). Walk gives a baseline distance that
 * other speeds are compared against. Because keys set with "down" stay held, the order of Walk
 * calls and key presses decides which speed is measured. Chest builds a locked container in front
 * of the player and is internal, so other test classes can use it too.
 */
using System.Collections.Generic;
using System.IO;
using Garrato.AI;
using Garrato.Avatar;
using Garrato.Item;
using Garrato.Player;
using Garrato.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    // The player's keys and the host's player, rig and balance assets they rest on.
    public class PlayerControlTests : GameTest
    {
        // How far the player gets holding W (with the keys already down) for a second.
        static float Walk(PlayerCharacter player)
        {
            // Vector3.Distance is straight-line, so any vertical or sideways drift during the hold
            // adds to the result.
            Vector3 start = player.transform.position;
            // Program.Run returns only after the hold, so the position read next is the position
            // after the walk.
            Program.Run("hold W 1");
            return Vector3.Distance(start, player.transform.position);
        }

        // A locked chest of level 1, opened by the given keys, 1.5 m ahead of the player at its eye line; its collider is a
        // trigger, which the player's look-at finds and which hides the chest from no one's sight.
        internal static StaticContainer Chest(PlayerCharacter player, params ItemData[] keys)
        {
            StaticContainer chest = new GameObject("Chest").AddComponent<StaticContainer>();
            chest.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            // For example, a player at the origin facing +z gets the chest at (0, 1.6, 1.5).
            chest.transform.position = player.transform.position + player.transform.forward * 1.5f + Vector3.up * 1.6f;
            // Empty item lists, so the chest holds nothing.
            chest.itemLists = new List<CountedItemListAsset>();
            chest.additionalItems = new List<CountedItemData>();
            // Level 1 is the level that the lockpick test reads GetLockpickChance for.
            chest.level = new LevelValue(1);
            chest.lockSettings = new LockSettings();
            chest.containerLock.locked = true;
            // The keys array is copied into a new list. With no keys the list is empty, so only
            // picking opens the lock.
            chest.containerLock.keys = new List<ItemData>(keys);
            // The scene saver inits the components of a loaded cell.
            ((IComponentSaver)chest).Init();
            // The player's look-at finds it at eye height.
            PlayerLoop.Run(0.1f);
            // The 0.1 s run has already happened, so the caller can press a key at once.
            return chest;
        }

        /// <summary>
        /// Steps run in order: the baseline walk is measured before any modifier key, crouch and
        /// sprint are compared against it, and the fall comes last so health changes only then.
        /// </summary>
        [Fact]
        public void SpaceJumpsAndLandsCSneaksShiftSprintsOnStaminaAndALongFallHurts()
        {
            PlayerCharacter player = Play();
            // Ground height and full health are taken before anything moves the player.
            float ground = player.transform.position.y, health = player.Stats.health.Value;
            Program.Run("press Space");
            PlayerLoop.Run(0.2f);
            Assert.False(player.Navigator.IsGrounded);
            // After 0.2 s the player must be off the ground and more than 0.5 m above it.
            Assert.True(player.transform.position.y > ground + 0.5f);
            PlayerLoop.Run(1f);
            Assert.True(player.Navigator.IsGrounded);
            // The landing is checked within 0.01 m below and 0.03 m above the starting height.
            Assert.InRange(player.transform.position.y, ground - 0.01f, ground + 0.03f);
            // A jump's fall is under the fall damage distance.
            Assert.Equal(health, player.Stats.health.Value);

            // Baseline with no modifier key held, as read by Walk.
            float run = Walk(player);
            Program.Run("press C");
            Assert.True(player.IsCrouching);
            // A crouched walk must cover at least 0.1 m and at most half the baseline. A 4 m
            // baseline allows 0.1 to 2 m.
            Assert.InRange(Walk(player), 0.1f, run / 2);
            // C toggles, so a second press makes the player stand before the sprint part.
            Program.Run("press C");
            Assert.False(player.IsCrouching);

            // Sprinting is faster and spends stamina; when it runs out the sprint stops.
            CharMaxedStatValue stamina = player.Stats.stamina;
            // Stamina must start full and above 50, so the 5 to 20 drain window below fits inside
            // it.
            Assert.True(stamina.Value > 50f && stamina.Value == stamina.MaximumValue.Value);
            // "down" keeps LeftShift held across the later Run calls until "up".
            Program.Run("down LeftShift");
            Assert.True(Walk(player) > run * 1.2f);
            // One second of sprinting must spend between 5 and 20. With a maximum of 100, stamina
            // must end between 80 and 95.
            Assert.InRange(stamina.Value, stamina.MaximumValue.Value - 20f, stamina.MaximumValue.Value - 5f);
            // With only 1 stamina left, half a second of sprinting runs it out.
            stamina.Value = 1f;
            Program.Run("hold W 0.5");
            // Stamina stops at exactly zero, not below it.
            Assert.Equal(0f, stamina.Value);
            Assert.False(player.IsSprinting);
            Program.Run("up LeftShift");
            // With Shift released, four idle seconds must bring stamina back above zero.
            PlayerLoop.Run(4f);
            Assert.True(stamina.Value > 0f);

            // A fall of 12 m lands with damage.
            player.Navigator.Teleport(new Vector3(50, ground + 12f, 50));
            // Three seconds allow the 12 m drop and the landing.
            PlayerLoop.Run(3f);
            Assert.True(player.Navigator.IsGrounded);
            // The jump above cost no health, so any drop compared with the starting health comes
            // from this fall.
            Assert.True(player.Stats.health.Value < health);
            NoErrors();
        }

        [Fact]
        public void F5QuicksavesUnderThePlayersNameAndF9LoadsItBack()
        {
            PlayerCharacter player = Play();
            Program.Run("press F5");
            PlayerLoop.Run(0.5f);
            // The file is dataPath/Saves/quicksave_<CharName>.sav.
            Assert.True(File.Exists(Path.Combine(dataPath, "Saves", "quicksave_" + player.characterData.CharName + ".sav")));
            // The character must have a name, so the checked file name includes one.
            Assert.NotEqual("", player.characterData.CharName);
            // Each quicksave moves the older ones down the three backups.
            for (int i = 0; i < 3; i++)
            {
                Program.Run("press F5");
                PlayerLoop.Run(0.5f);
            }
            // Four presses in total leave four files: the newest and three older ones. The
            // wildcard counts every quicksave_*.sav in the folder.
            Assert.Equal(4, Directory.GetFiles(Path.Combine(dataPath, "Saves"), "quicksave_*.sav").Length);
            Vector3 saved = player.transform.position;
            // Walking away for a second means the load has to move the player back.
            Program.Run("hold W 1");
            Program.Run("press F9");
            PlayerLoop.Run(1f);
            // Read through PlayerCharacter.instance and not the local, so the check still holds if
            // loading makes a new player object. Anything closer than 0.1 m passes.
            Assert.True(Vector3.Distance(saved, PlayerCharacter.instance.transform.position) < 0.1f);
            NoErrors();
        }

        [Fact]
        public void ThePlayerClimbsALadderAtHalfItsWalkingSpeed()
        {
            PlayerCharacter player = Play();
            // A ladder 10 m high, 1 m in front of the player, facing it.
            GameObject ladder = new GameObject("Ladder");
            // transform.forward has length 1, so the ladder stands 1 m ahead.
            ladder.transform.position = player.transform.position + player.transform.forward;
            ladder.transform.rotation = player.transform.rotation;
            // A box 1 m wide, 20 m tall and 0.2 m deep, centred on the ladder's position.
            ladder.AddComponent<BoxCollider>().size = new Vector3(1, 20, 0.2f);
            Ladder rungs = ladder.AddComponent<Ladder>();
            // CombatTests.Set writes the field named topLocation.
            CombatTests.Set(rungs, "topLocation", new Vector3(0, 10, 0));
            // The player looks at it a frame before pressing (the look-at and the input update in no set order).
            PlayerLoop.Step();
            Program.Run("press E");
            // The E press alone must put the player on the ladder.
            Assert.True(player.IsClimbing);

            float start = player.transform.position.y;
            // The speed is read before climbing and serves as the reference for the climb.
            float speed = player.Stats.GetMovementSpeed(true);
            Program.Run("hold W 1");
            // Precision 1 rounds both values to one decimal. For a speed of 3, a climb of 1.46 m
            // rounds to 1.5 and matches 0.5 × 3.
            Assert.Equal(0.5f * speed, player.transform.position.y - start, 1);
            NoErrors();
        }

        [Fact]
        public void ALeverOffersEnableWhileOffAndDisableWhileOnAndTogglesItsTarget()
        {
            PlayerCharacter player = Play();
            GameObject gate = new GameObject("Gate");
            // The gate starts inactive, so activeSelf after the press shows that the toggle
            // reached it.
            gate.SetActive(false);
            PuzzleVisibility target = new GameObject("Target").AddComponent<PuzzleVisibility>();
            // Turning the target on activates the gate and deactivates nothing.
            target.enableObjectsOnEnable = new List<GameObject> { gate };
            target.disableObjectsOnEnable = new List<GameObject>();
            // A lever 1.5 m ahead at the player's eye line.
            GameObject lever = new GameObject("Lever");
            lever.AddComponent<BoxCollider>().isTrigger = true;
            lever.transform.position = player.transform.position + player.transform.forward * 1.5f + Vector3.up * 1.6f;
            PuzzleSwitch puzzleSwitch = lever.AddComponent<PuzzleSwitch>();
            puzzleSwitch.objectsToSwitch = new List<PuzzleObject> { target };
            // Both sound lists are the same empty list.
            puzzleSwitch.onToggleOnSounds = puzzleSwitch.onToggleOffSounds = new List<RaltadexAudioClip>();
            // As with the chest, 0.1 s lets the look-at find the lever.
            PlayerLoop.Run(0.1f);
            LookatUI lookAt = GarratoGame.instance.gameUI.hudLayer.lookAtUI;
            Assert.Equal("Enable", lookAt.interactText.text);
            Program.Run("press E");
            // One press both turns the target on and, through its enable list, activates the gate.
            Assert.True(target.isEnabled && gate.activeSelf);
            // The prompt flips to Disable once the lever is on.
            Assert.Equal("Disable", lookAt.interactText.text);
            NoErrors();
        }

        [Fact]
        public void TheInventoryListsAPotionAndAnEnchantedItemAndAQuickslotKeyDrinksThePotion()
        {
            PlayerCharacter player = Play();
            StatusEffectData vigour = ScriptableObject.CreateInstance<StatusEffectData>();
            vigour.name = vigour.statusEffectName = "vigour";
            // This cost on the effect is what the potion, which has no authored price, is priced
            // from.
            vigour.itemMoneyCost = 3;
            vigour.blacklistStatusEffects = new List<StatusEffectData>();
            vigour.weakenStatusEffects = new List<StatusEffectData>();
            vigour.effects = new List<Effect>();
            // A potion without an authored price: it is priced from its effect and the effect's level.
            ConsumableItemData potionData = ScriptableObject.CreateInstance<ConsumableItemData>();
            GameContent.Param(potionData.itemName, "potion");
            GameContent.Param(potionData.costMultiplier, 1f);
            GameContent.Param(potionData.statusEffects, new[] { new LeveledStatusEffect(vigour, 2f, 5f) });
            GameContent.Param(potionData.onConsumeSounds, new List<RaltadexAudioClip>());
            GameContent.Param(potionData.pickupSounds, new List<RaltadexAudioClip>());
            // AddItemData returns the created items, and [0] is the first one.
            BaseItem potion = player.Inventory.AddItemData(potionData)[0];
            // The cast to EquipItem is needed for AddEnchantment below.
            EquipItem ring = (EquipItem)player.Inventory.AddItemData(ItemTests.Armor("ring", 1f, ItemSlotType.HandArmor))[0];
            EnchantmentData glow = ScriptableObject.CreateInstance<EnchantmentData>();
            glow.moneyValue = 50;
            glow.baseItemDataFilterBlacklist = new List<ItemData>();
            glow.baseItemDataFilterWhitelist = new List<ItemData>();
            ring.AddEnchantment(glow, 1f);
            // The potion's price is checked exactly. The ring only needs a positive value with its
            // 50-value enchantment.
            Assert.Equal(6, potion.GetFullItemMoneyValue());
            Assert.True(ring.GetFullItemMoneyValue() > 0);

            Program.Run("press Tab");
            InventoryUI list = GarratoGame.instance.gameUI.GetComponentInChildren<PlayerInventoryAttacher>(true).playerInventory;
            // The list shows exactly these two names, in this order.
            Assert.Equal(new[] { "potion", "ring" }, UITests.Names(list));
            // Tab again closes the list before the quickslot key is used.
            Program.Run("press Tab");

            // Slot 1 is bound to the potion's stack. AddShortcut must report that it succeeded.
            Assert.True(player.QuickSlotController.AddShortcut(1, new QuickSlot(player.Inventory.GetStack(potion))));
            // Alpha1 uses slot 1. The potion is drunk, so its effect applies and its stack is
            // gone.
            Program.Run("press Alpha1");
            Assert.NotNull(player.GetCurrentStatusEffect(vigour));
            Assert.Null(player.Inventory.GetStack(potionData));
            NoErrors();
        }

        [Fact]
        public void FPicksALevelOneLockAndAKeyOpensALockAtOncePlainToAnNPC()
        {
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, null);
            PlayerCharacter player = PlayerCharacter.instance;
            LockpickItemData pick = ScriptableObject.CreateInstance<LockpickItemData>();
            // Stackable, so the ten lockpicks form one stack.
            GameContent.Param(pick.stackable, true);
            player.Inventory.AddItemData(pick, 10);
            StaticContainer chest = Chest(player);
            // At level 1 the pick chance is neither near zero nor certain, so the retry loop below
            // matters.
            Assert.InRange(player.Stats.GetLockpickChance(1), 0.5f, 0.99f);
            // A failed pick breaks a lockpick and leaves the lock shut until a later try.
            for (int i = 0; i < 10 && chest.containerLock.locked; i++)
                Program.Run("press F");
            // Each try succeeds with a chance of at least 0.5. If the tries are independent, ten
            // failures in a row have a chance of at most 0.5^10, about 0.001.
            Assert.False(chest.containerLock.locked);
            // The first chest is removed so that the keyed chest is the one in view.
            Object.Destroy(chest.gameObject);

            ItemData key = ItemTests.Stackable("key");
            player.Inventory.AddItemData(key);
            // This chest lists the key the player now carries.
            chest = Chest(player, key);
            AIMessage seen = null;
            // The handler keeps only the last visual message the NPC's sensors get.
            npc.sensorsController.OnVisualMessage += (sender, position, message) => seen = message;
            Program.Run("press F");
            Assert.False(chest.containerLock.locked);
            // Opening with a key still sends the NPC a LockpickAIMessage.
            Assert.IsType<LockpickAIMessage>(seen);
            NoErrors();
        }

        [Fact]
        public void CharactersHaveBodyPartsABladesRayHitsAndAFaceThatTakesExpressions()
        {
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, null);
            PlayerCharacter player = PlayerCharacter.instance;
            // Cast as a blade sweeps: damageable layers, triggers ignored.
            Vector3 from = player.transform.position + Vector3.up;
            // The ray starts 1 m above the player and points at 1 m above the NPC. It reaches only
            // 5 m, so the NPC must start within that distance.
            Assert.True(Physics.Raycast(from, npc.transform.position + Vector3.up - from, out RaycastHit hit, 5f, GarratoGame.DamagableLayers(), QueryTriggerInteraction.Ignore));
            CharacterBodyPart part = hit.collider.GetComponent<CharacterBodyPart>();
            // The first collider hit along the ray is the NPC's Body part.
            Assert.Equal(CharacterBodyPartType.Body, part.type);
            Assert.Same(npc, part.Character);
            float health = npc.Stats.health.Value;
            // The damage goes through the body part with the player as attacker. Health must fall
            // below its value before the hit.
            part.Damage(10f, new DamageContext(npc) { attacker = player, criticalHitChanceMultiplier = -1 });
            Assert.True(npc.Stats.health.Value < health);
            // The head bone carries a body part of its own.
            Assert.NotNull(npc.avatar.FindBone("Head").GetComponent<CharacterBodyPart>());

            npc.avatar.SetExpression(ExpressionAnimator.Expression.angry);
            Assert.Equal(ExpressionAnimator.Expression.angry, npc.avatar.GetExpression());
            NoErrors();
        }

        [Fact]
        public void AnExpressionABlinkAndTheLipSyncReachTheShapesOfAWornShirt()
        {
            PlayerCharacter player = Play();
            // A shirt whose mesh has a happy, a blink and a mouth shape, worn: the avatar combines it with the body and merges its shapes.
            var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
            // Each shape has one frame at weight 100 that moves all three vertices up.
            foreach (string shape in new[] { "happy", "blink", "mouth_open" }) mesh.AddBlendShapeFrame(shape, 100f, new[] { Vector3.up, Vector3.up, Vector3.up }, null, null);
            var type = ScriptableObject.CreateInstance<ClothingType>();
            type.clothingSlots = new List<ClothingType.ClothingSlot> { new ClothingType.ClothingSlot { id = "torso" } };
            // The three slot lists are the same empty list.
            type.hideBodySlots = type.hideClothingSlots = type.showDisabledByDefaultClothingSlots = new List<string>();
            var asset = ScriptableObject.CreateInstance<ClothingAsset>();
            asset.clothingType = type;
            var clothingMesh = new ClothingMesh { mesh = mesh, material = new Material(Shader.Find("Standard")), enableBlendMorphs = true, asset = asset, clothingSlots = 1 };
            // The only asset type is for the player's own body type.
            asset.clothingAssetTypes = new List<ClothingAssetType> { new ClothingAssetType { bodyTypes = new List<BodyType> { player.avatar.bodySkin.bodyType }, clothingMeshes = new List<ClothingMesh> { clothingMesh } } };
            ArmorItemData shirt = ItemTests.Armor("shirt", 1f, ItemSlotType.ChestArmor);
            GameContent.Param(shirt.clothingAsset, asset);
            // OnInventorySelect(0) must report success, meaning the shirt was worn.
            Assert.True(((ArmorItem)player.Inventory.AddItemData(shirt)[0]).OnInventorySelect(0));
            // Half a second lets the avatar rebuild with the shirt.
            PlayerLoop.Run(0.5f);

            player.avatar.SetExpression(ExpressionAnimator.Expression.happy);
            player.avatar.SetEyesOpen(false);
            PlayerLoop.Run(0.5f);
            // The first skinned renderer is the one whose shapes are checked.
            SkinnedMeshRenderer worn = player.avatar.GetSkinnedMeshRenderers()[0];
            // Full weight reads as 1 here, even though the frame was added at weight 100.
            Assert.Equal(1f, worn.GetBlendShapeWeight(worn.sharedMesh.GetBlendShapeIndex("happy")));
            Assert.Equal(1f, worn.GetBlendShapeWeight(worn.sharedMesh.GetBlendShapeIndex("blink")));

            // A 1 s voice opens the mouth at most to the merged frame's full weight, and closes it at the end.
            RaltadexAudioClip voice = ScriptableObject.CreateInstance<RaltadexAudioClip>();
            // 44100 mono samples at 44100 Hz make a one-second clip.
            voice.clip = AudioClip.Create("voice", 44100, 1, 44100, false);
            player.Voice.PlayVoice(new List<RaltadexAudioClip> { voice });
            float widest = 0f;
            // Each step is sampled and the widest mouth opening is kept, since the weight rises
            // and falls with the voice.
            for (int frame = 0; frame < 60; frame++)
            {
                PlayerLoop.Step();
                widest = Mathf.Max(widest, worn.GetBlendShapeWeight(worn.sharedMesh.GetBlendShapeIndex("mouth_open")));
            }
            Assert.InRange(widest, 0.9f, 1f);
            // Half a second more after the 60 steps, by which time the mouth must be fully shut.
            PlayerLoop.Run(0.5f);
            Assert.Equal(0f, worn.GetBlendShapeWeight(worn.sharedMesh.GetBlendShapeIndex("mouth_open")));
            NoErrors();
        }
    }
}
