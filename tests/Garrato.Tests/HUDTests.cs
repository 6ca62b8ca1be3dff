/*
 * Drives the HUD and its pop-ups the way a player would. Program.Run sends key presses and clicks
 * by name, PlayerLoop.Step and PlayerLoop.Run advance frames and game time, and the assertions
 * read the UI objects the game built. Each fact boots a fresh game in its own data folder through
 * GameTest, either with PlayUI or by shipping content through GameContent before PlayNewGame. It
 * then reads child text objects by name through Text or Shown. Every fact ends with NoErrors, so
 * an error, exception or assert logged during the run fails it even when the UI checks pass.
 */
using System.Collections.Generic;
using System.Linq;
using Garrato.Nodes;
using Garrato.Item;
using Garrato.Player;
using Garrato.Questing;
using Garrato.UI;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each fact and disposes it afterwards, so GameTest's teardown
    /// resets the engine between facts and no HUD state carries from one to the next.
    /// </summary>
    public class HUDTests : GameTest
    {
        // The text of a HUD entry's child text object.
        static string Text(Component entry, string child) => entry.transform.Find(child).GetComponent<TMP_Text>().text;

        /// <summary>
        /// Every step works on the same hovered inventory slot: number keys slot, move and unslot
        /// its stack, and Q makes it a favourite that the HUD wheel then equips.
        /// </summary>
        [Fact]
        public void AQuickSlotKeyOverTheHoveredItemSlotsItTheHUDShowsItAndTheWheelSelectsAFavourite()
        {
            GameGUIManager gui = PlayUI();
            PlayerCharacter player = PlayerCharacter.instance;
            // The 1x1 sprite is set as the item's icon so that the bar entry's Image can be
            // checked by reference with Assert.Same further down.
            SlateSpellItemData data = CombatTests.BuffSlate(ItemTests.Effect("ward"), 10f);
            Sprite icon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            GameContent.Param(data.icon, icon);
            BaseItem slate = player.Inventory.AddItemData(data)[0];
            ItemStack stack = player.Inventory.GetStack(slate);
            // Searched with includeInactive true, so the bar's list root is reached whether or not
            // the quick-slot HUD is active at this point.
            Transform bar = gui.GetComponentInChildren<HUDQuickslotUI>(true).listRoot;

            // Tab opens the inventory, and OnPointerEnter with no event data marks its first
            // visible slot as hovered; the shortcut asserted below shows that this slot holds the
            // slate's stack.
            Program.Run("press Tab");
            InventoryUI list = gui.GetComponentInChildren<PlayerInventoryAttacher>().playerInventory;
            list.visibleUISlots[0].OnPointerEnter(null);
            // quickslot3 is bound to key 3; the bar shows the slot's key and the item's icon.
            Program.Run("press Alpha3");
            Assert.Same(stack, player.QuickSlotController.GetShortcut(3).Stack);
            // Assert.Single both requires exactly one bar entry and returns it for the key and
            // icon checks.
            HUDQuickSlotItemUI entry = Assert.Single(bar.GetComponentsInChildren<HUDQuickSlotItemUI>());
            Assert.Equal("3", Text(entry, "Key"));
            Assert.Same(icon, entry.transform.Find("Icon").GetComponent<Image>().sprite);
            // Another key moves it; the slot's own key takes it out again.
            Program.Run("press Alpha5");
            // Shortcut 3 is empty after Alpha5 and the bar still holds a single entry, so the
            // press moved the stack to key 5 rather than adding a second shortcut.
            Assert.Null(player.QuickSlotController.GetShortcut(3));
            Assert.Equal("5", Text(Assert.Single(bar.GetComponentsInChildren<HUDQuickSlotItemUI>()), "Key"));
            // Alpha5 again, the key the stack now holds, empties shortcut 5 and leaves the bar
            // with no entries.
            Program.Run("press Alpha5");
            Assert.Null(player.QuickSlotController.GetShortcut(5));
            Assert.Empty(bar.GetComponentsInChildren<HUDQuickSlotItemUI>());

            // The favourites key makes it a favourite; held on the HUD it shows the wheel, and releasing it on the entry equips it.
            Program.Run("press Q");
            // The Q press on the still-hovered slot made its stack the one and only favourite.
            Assert.Same(stack, Assert.Single(player.QuickSlotController.GetFavorites()).Stack);
            // Tab closes the inventory before Q is held, so the wheel is opened from the HUD.
            Program.Run("press Tab");
            // Searched with includeInactive true so the wheel is found before Q is held; the next
            // check requires it to be active once Q is down.
            QuickSlotListUI wheel = gui.GetComponentInChildren<QuickSlotListUI>(true);
            Program.Run("down Q");
            Assert.True(wheel.gameObject.activeSelf);
            // The mouse goes straight above the wheel's centre at its radius, and one Step lets
            // the wheel read it; entry 0, the only favourite, becomes highlighted.
            InputState.SetMousePosition(wheel.transform.position + Vector3.up * wheel.radius);
            PlayerLoop.Step();
            Assert.Equal(0, wheel.Highlighted);
            // Releasing Q both closes the wheel and equips the highlighted entry; the slate is
            // read as an EquipItem to check its equipped flag.
            Program.Run("up Q");
            Assert.False(wheel.gameObject.activeSelf);
            Assert.True(((EquipItem)slate).equipped);
            NoErrors();
        }

        /// <summary>
        /// The bar is ordered by key, 1 to 9 and then 0, not by when each shortcut was set, and key
        /// 0 pressed with the inventory closed uses its own entry.
        /// </summary>
        [Fact]
        public void KeysOneToNineThenZeroFillTheBarInItsOrderAndKeyZeroUsesTheLastEntry()
        {
            GameGUIManager gui = PlayUI();
            PlayerCharacter player = PlayerCharacter.instance;
            // Three slates with distinct effects, which the loop below expects to fill the first
            // three visible slots.
            foreach (string name in new[] { "a", "b", "c" })
                player.Inventory.AddItemData(CombatTests.BuffSlate(ItemTests.Effect(name), 10f));
            Program.Run("press Tab");
            InventoryUI list = gui.GetComponentInChildren<PlayerInventoryAttacher>().playerInventory;
            // Slot i takes keys[i]: slot 0 gets key 0, slot 1 key 2 and slot 2 key 1.
            string[] keys = { "Alpha0", "Alpha2", "Alpha1" };
            for (int i = 0; i < keys.Length; i++)
            {
                list.visibleUISlots[i].OnPointerEnter(null);
                Program.Run("press " + keys[i]);
            }
            Program.Run("press Tab");
            HUDQuickSlotItemUI[] bar = gui.GetComponentInChildren<HUDQuickslotUI>(true).listRoot.GetComponentsInChildren<HUDQuickSlotItemUI>();
            // Key 0 was set first, yet its entry is listed last: the expected order is 1, 2, 0.
            Assert.Equal(new[] { "1", "2", "0" }, bar.Select(e => Text(e, "Key")));
            // With the inventory closed by the Tab above, Alpha0 uses shortcut 0 instead of
            // slotting; its cooldown starts, while shortcut 1, never used, stays at 0.
            Program.Run("press Alpha0");
            Assert.True(player.QuickSlotController.GetShortcut(0).QuickUseCooldown > 0f);
            Assert.Equal(0f, player.QuickSlotController.GetShortcut(1).QuickUseCooldown);
            NoErrors();
        }

        /// <summary>
        /// The ability must be on the character data before the new game starts, so this fact boots
        /// by hand instead of through PlayUI.
        /// </summary>
        [Fact]
        public void ASlottedAbilitysKeyAppliesItsEffectUnderItsCooldownAndTheInventorysListSlotsIt()
        {
            GameContent.Start(dataPath);
            StatusEffectData haste = ItemTests.Effect("haste");
            CharacterAbility dash = ScriptableObject.CreateInstance<CharacterAbility>();
            // CombatTests.Set writes the ability's fields by name: a 3 s cooldown and the haste
            // effect, whose 5 matches the remaining lifetime asserted after the first press.
            CombatTests.Set(dash, "abilityName", "Dash");
            CombatTests.Set(dash, "coolDownTime", 3f);
            CombatTests.Set(dash, "statusEffect", new LeveledStatusEffect(haste, 1f, 5f));
            // The player's character data (the first the start ships) gives the player the ability.
            CharacterData data = (CharacterData)BuiltLookupTable.Instance.assets.Find(a => a is CharacterData);
            // The abilities list is replaced before PlayerLoop.Run and PlayNewGame, so the spawned
            // player starts with dash as its only ability, and its single bar entry is keyed Z.
            GameContent.ListParam(data.abilities, new List<CharacterAbility> { dash });
            PlayerLoop.Run(1f);
            PlayNewGame();
            PlayerCharacter player = PlayerCharacter.instance;
            Transform bar = GarratoGame.instance.gameUI.GetComponentInChildren<HUDAbilityUI>(true).listRoot;
            Assert.Equal("Z", Text(Assert.Single(bar.GetComponentsInChildren<HUDAbilityItemUI>()), "Key"));

            Program.Run("press Z");
            // The check is to one decimal place, so a frame or two of elapsed lifetime still
            // passes.
            Assert.Equal(5f, player.GetCurrentStatusEffect(haste).GetRemainingLifetime(), 1);
            // The slot cools down for the ability's cooldown and refuses the key meanwhile.
            player.RemoveEffect(haste);
            // With the effect removed by hand, this press falls inside the 3 s cooldown and leaves
            // no effect, which shows the key was refused rather than reapplied.
            Program.Run("press Z");
            Assert.Null(player.GetCurrentStatusEffect(haste));
            // Running the full 3 s cooldown lets the third press apply haste again.
            PlayerLoop.Run(3f);
            Program.Run("press Z");
            Assert.NotNull(player.GetCurrentStatusEffect(haste));

            // The inventory's ability list takes it out of its slot and puts it back.
            Program.Run("press Tab");
            // SlotAbility toggles the slot. The first click unslots dash and empties the bar, and
            // the second puts it back at slot index 0.
            Program.Run("click SlotAbility");
            Assert.False(player.AbilityController.IsAbilitySlotted(dash));
            Assert.Empty(bar.GetComponentsInChildren<HUDAbilityItemUI>());
            Program.Run("click SlotAbility");
            Assert.Equal(0, player.AbilityController.GetSlotIndex(dash));
            Assert.Single(bar.GetComponentsInChildren<HUDAbilityItemUI>());
            NoErrors();
        }

        /// <summary>
        /// Companion entries follow the player's relationships, and the compass rotates opposite to
        /// the camera's yaw.
        /// </summary>
        [Fact]
        public void TheHUDListsTheSpawnedCompanionsAndItsCompassTurnsAgainstTheCamera()
        {
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, null);
            PlayerCharacter player = PlayerCharacter.instance;
            GameGUIManager gui = GarratoGame.instance.gameUI;
            Transform list = gui.GetComponentInChildren<CompanionHUDUI>().transform;
            // The NPC, added as a summon companion, needs one Step to appear as a single entry
            // named as its health bar; removing it needs one Step to clear the list.
            player.Relationships.AddCompanion(npc.Record, CompanionType.Summon);
            PlayerLoop.Step();
            CompanionHUDItemUI item = Assert.Single(list.GetComponentsInChildren<CompanionHUDItemUI>());
            Assert.Equal(npc.GetHealthbarData().name, item.healthbarName.text);
            player.Relationships.RemoveCompanion(npc.Record);
            PlayerLoop.Step();
            Assert.Empty(list.GetComponentsInChildren<CompanionHUDItemUI>());

            // The mouse turns the view; the compass turns the other way.
            InputState.SetAxis("Mouse X", 10f);
            // The axis is set for one frame and cleared before a second Step, so the yaw is read
            // after the turn input has stopped.
            PlayerLoop.Step();
            InputState.ClearAxis("Mouse X");
            PlayerLoop.Step();
            float yaw = CameraManager.CurrentCamera.transform.eulerAngles.y;
            Assert.NotEqual(0f, yaw);
            // Euler angles are reported from 0 to 360, so the opposite turn reads as 360 minus the
            // yaw: a yaw of 30 expects a compass z of 330, to one decimal place. The NotEqual
            // above makes sure the mouse turned the camera at all.
            Assert.Equal(360f - yaw, gui.GetComponentInChildren<CompassUI>().transform.eulerAngles.z, 1);
            NoErrors();
        }

        [Fact]
        public void TheDialogMarksHowTheSpeakerStandsWithThePlayer()
        {
            // The NPC gets a character graph holding DialogTests' dialog, so E in front of it
            // opens the dialog panel.
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, data =>
                GameContent.ListParam(data.characterGraphs, new List<CharacterGraphContainer> { new CharacterGraphContainer { graph = DialogTests.BuildDialog() } }));
            DialogReputationUI mark = GarratoGame.instance.gameUI.dialogPanel.GetComponentInChildren<DialogReputationUI>(true);
            // The standing is read before talking, so the expected colour comes from the same
            // value the mark should show.
            float standing = npc.Relationships.CalculateRelationship(PlayerCharacter.instance, false);
            Program.Run("press E");
            Assert.True(mark.owningTransform.gameObject.activeInHierarchy);
            // The standing is shifted by 3, clamped to 0..6 and floored to pick the colour: a
            // standing of -1.5 gives 1.5 and index 1, and anything from 3 up gives index 6.
            Assert.Equal(mark.reputationColors[Mathf.FloorToInt(Mathf.Clamp(standing + 3, 0, 6))], mark.image.color);
            // Hovering shows the standing's tooltip, a row for the personal standing.
            mark.OnPointerEnter(null);
            // The row is searched scene-wide, and the tooltip must hold exactly one.
            DialogReputationTooltipItemUI row = Assert.Single(Object.FindObjectsOfType<DialogReputationTooltipItemUI>());
            Assert.Equal("Personal Relationship", row.titleText.text);
            mark.OnPointerExit(null);
            PlayerLoop.Step();
            // FindObjectsOfType skips inactive objects, so the empty result means no tooltip row
            // is still shown after the exit and one Step.
            Assert.Empty(Object.FindObjectsOfType<DialogReputationTooltipItemUI>());
            NoErrors();
        }

        /// <summary>
        /// Stat-check pop-ups queue one after another, while XP gains merge into the one already
        /// shown and extend how long it stays up.
        /// </summary>
        [Fact]
        public void ChecksAndExperienceGainsPopUpAndGainsShownTogetherAddUp()
        {
            // An experience multiplier of 1 keeps the kill's XP equal to the balance formula used
            // below.
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, data => GameContent.Param(data.experienceMultiplier, 1f));
            PlayerCharacter player = PlayerCharacter.instance;
            GameGUIManager gui = GarratoGame.instance.gameUI;
            SkillCheckInfoUI check = gui.GetComponentInChildren<SkillCheckInfoUI>(true);
            GameObject checkPanel = check.transform.Find("Panel").gameObject;
            // No Step is needed: the panel is active and filled as soon as the message is sent.
            MessagingSystem.SendLegacyMessage(new StatCheckTriedMessage { succeeded = true, context = "Speech 40" });
            Assert.True(checkPanel.activeSelf);
            Assert.Equal("Check succeeded", Text(checkPanel.transform, "Header"));
            Assert.Equal("Speech 40", Text(checkPanel.transform, "Content"));
            // A second check waits for the first to hide.
            MessagingSystem.SendLegacyMessage(new StatCheckTriedMessage { succeeded = false, context = "Lockpick 20" });
            // The second check does not replace the first while it shows. After 2.5 s the first
            // has hidden and the failed check is up, and after another 2.5 s the panel is hidden.
            Assert.Equal("Speech 40", Text(checkPanel.transform, "Content"));
            PlayerLoop.Run(2.5f);
            Assert.Equal("Check failed", Text(checkPanel.transform, "Header"));
            Assert.Equal("Lockpick 20", Text(checkPanel.transform, "Content"));
            PlayerLoop.Run(2.5f);
            Assert.False(checkPanel.activeSelf);

            // The kill's experience pops up; another gain while it shows adds to it.
            GameObject xpPanel = gui.GetComponentInChildren<XPInfoUI>(true).transform.Find("Panel").gameObject;
            // Four times the maximum health, with the player as attacker, kills the NPC and
            // credits the player with its XP; shown records the game time at which the XP panel
            // came up.
            npc.Stats.Damage(npc.Stats.health.MaximumValue.Value * 4, new DamageContext(npc) { attacker = player, criticalHitChanceMultiplier = -1 });
            float shown = Time.time;
            // Kill XP is the base plus the multiplier times the NPC's level: a base of 10, a
            // multiplier of 5 and level 2 would give 20.
            int kill = RPGBalance.Instance.killXpPerLevelBase + RPGBalance.Instance.killXpPerLevelMultiplier * npc.Stats.Level;
            Assert.True(xpPanel.activeSelf);
            Assert.Equal("+" + kill + " XP", Text(xpPanel.transform, "Content"));
            MessagingSystem.SendLegacyMessage(new ShowXPGivenMessage { xp = 5 });
            // A gain of 5 while the panel is up is added to the total already shown.
            Assert.Equal("+" + (kill + 5) + " XP", Text(xpPanel.transform, "Content"));
            // A gain late in its two seconds (game time) keeps it up for two more.
            while (Time.time < shown + 1.5f) PlayerLoop.Step();
            // Another 5 arrives at 1.5 s. At 2.5 s, past the first two seconds, the panel is still
            // up with kill plus 10, and by 4 s, past 1.5 + 2 = 3.5, it has hidden.
            MessagingSystem.SendLegacyMessage(new ShowXPGivenMessage { xp = 5 });
            while (Time.time < shown + 2.5f) PlayerLoop.Step();
            Assert.True(xpPanel.activeSelf);
            Assert.Equal("+" + (kill + 10) + " XP", Text(xpPanel.transform, "Content"));
            while (Time.time < shown + 4f) PlayerLoop.Step();
            Assert.False(xpPanel.activeSelf);
            NoErrors();
        }

        // The texts a pop-up shows on its panel, which it shows.
        static string[] Shown<T>(GameGUIManager gui) where T : Component
        {
            // The search includes inactive components, so the pop-up is found whether or not it is
            // active, but its Panel child must be active or the assertion fails here. The texts
            // come back in hierarchy order, which the callers' expected arrays follow.
            Transform panel = gui.GetComponentInChildren<T>(true).transform.Find("Panel");
            Assert.True(panel.gameObject.activeSelf);
            return panel.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
        }

        /// <summary>
        /// Each pop-up is checked right after the action that raises it, in turn.
        /// </summary>
        [Fact]
        public void LockTriesBountiesStandingsJournalEntriesLevelsItemsGivenAndQuestStepsPopUp()
        {
            GameContent.Start(dataPath);
            // The Guards faction and both quests are shipped before boot. Phase names are the
            // quest id followed by the phase ID, so "rats 10" names phase 10 of rats.
            Faction guard = GameContent.Ship(ScriptableObject.CreateInstance<Faction>());
            guard.title = "Guards";
            guard.enableBounty = guard.enableReputation = true;
            foreach (string id in new[] { "rats", "wolves" })
                foreach (QuestPhase phase in GameContent.Ship(QuestTests.MakeQuest(id)).phases)
                    phase.phaseName = id + " " + phase.phaseID;
            PlayerLoop.Run(1f);
            PlayNewGame();
            GameGUIManager gui = GarratoGame.instance.gameUI;
            PlayerCharacter player = PlayerCharacter.instance;

            // F on a locked chest with no lockpick; then its lock broken or held.
            StaticContainer chest = PlayerControlTests.Chest(player);
            Program.Run("press F");
            Assert.Equal(new[] { "No lockpick", "You need a lockpick for Container." }, Shown<LockpickInfoUI>(gui));
            // TryBreak's outcome is not fixed here, so the expected header follows the value it
            // returns.
            bool broken = chest.containerLock.TryBreak(player, "Container");
            Assert.Equal(new[] { broken ? "Lock broken" : "Lock held", "Container (level 1)" }, Shown<BreakLockInfoUI>(gui));

            guard.AddBounty(player.Record, 50);
            // The header carries the amount added and the content carries the faction's title.
            Assert.Equal(new[] { "Bounty +50", "Guards" }, Shown<BountyInfoUI>(gui));
            guard.AddRelationship(player.Record, 1.5f);
            // The expected header includes the TextMesh Pro colour tag around the standing's name.
            Assert.Equal(new[] { "Guards - <color=#00FF00>Accepted</color>", "Guards think better of you." }, Shown<FactionInfoUI>(gui));

            // With its last argument true the entry pops up, and only its body text is shown.
            QuestManager.Instance.AddJournalEntry(new JournalEntry("rats", null, "Rats", "The cellar is full of rats.", TimeManager.Instance.GetWorldDate()), true);
            Assert.Equal(new[] { "The cellar is full of rats." }, Shown<JournalInfoUI>(gui));

            // A second quest's step waits for the first's to hide, and takes its newer step while it waits.
            QuestManager.Instance.GetQuestInstance("rats").SetQuestState(QuestState.started);
            // Rats, started first, shows its phase 10. Wolves is started and moved to phase 20
            // while it waits, so once the rats pop-up hides after 2.5 s it shows phase 20.
            QuestInstance wolves = QuestManager.Instance.GetQuestInstance("wolves");
            wolves.SetQuestState(QuestState.started);
            wolves.SetCurrentPhaseID(20);
            Assert.Equal(new[] { "rats 10" }, Shown<QuestPhaseInfoUI>(gui));
            PlayerLoop.Run(2.5f);
            Assert.Equal(new[] { "wolves 20" }, Shown<QuestPhaseInfoUI>(gui));
            CharacterStatsController stats = player.Stats;
            int level = stats.Level;
            // Adds exactly the XP still missing for the current level's requirement, truncated to
            // int: a requirement of 100 at 40 XP adds 60, one level up.
            stats.AddExperiencePoints((int)RPGBalance.Instance.characterXPRequirement.Evaluate(level) - stats.ExperiencePoints);
            Assert.Equal(new[] { "Level " + (level + 1) }, Shown<LevelUpInfoUI>(gui));
            ItemData apple = ItemTests.Stackable("apple");
            GameContent.Param(apple.itemName, "apple");
            // With itemUIAnim true, the add is expected to raise the inventory pop-up with the
            // count and the item name.
            player.Inventory.AddItemData(apple, 3, itemUIAnim: true);
            Assert.Equal(new[] { "Added 3x apple" }, Shown<InventoryChangeInfoUI>(gui));
            NoErrors();
        }

        // A layer with two key hints, the second hidden.
        class HintedLayer : LayerUI
        {
            /// <summary>
            /// R is listed as enabled. T is listed too, but its keybindEnabled returns false, which
            /// the fact expects to hide that row's enable container.
            /// </summary>
            public override List<LayerKeybind> GetVisibleKeybinds() => new List<LayerKeybind>
            {
                new LayerKeybind { keyCode = KeyCode.R, keybindName = () => "Read" },
                new LayerKeybind { keyCode = KeyCode.T, keybindName = () => "Take", keybindEnabled = () => false },
            };
        }

        [Fact]
        public void TheOpenLayersKeyHintsAreListedAndALayerWithoutHintsClearsThem()
        {
            GameGUIManager gui = PlayUI();
            HintedLayer layer = new GameObject("Hinted", typeof(RectTransform)).AddComponent<HintedLayer>();
            layer.transform.SetParent(gui.transform, false);
            gui.OpenLayer(layer);
            // One Step builds the hint rows; they are read including inactive ones so both keys
            // are counted.
            PlayerLoop.Step();
            LayerKeybindItemUI[] rows = gui.keybindUI.listTransform.GetComponentsInChildren<LayerKeybindItemUI>(true);
            Assert.Equal(new[] { "R", "T" }, rows.Select(r => r.keybindCode.text));
            Assert.Equal("Read", rows[0].keybindName.text);
            Assert.True(rows[0].enableContainer.activeSelf);
            Assert.False(rows[1].enableContainer.activeSelf);
            // A layer without hints opened over it clears them.
            gui.OpenLayer(gui.pausePanel);
            PlayerLoop.Step();
            // childCount counts inactive children too, so 0 means the rows were removed, not only
            // hidden.
            Assert.Equal(0, gui.keybindUI.listTransform.childCount);
            NoErrors();
        }

        [Fact]
        public void LookingAtAPickupShowsItsTooltipAndLookingAwayHidesIt()
        {
            GameGUIManager gui = PlayUI();
            ItemData data = ItemTests.Stackable("apple");
            GameContent.Param(data.itemName, "apple");
            GameContent.Param(data.description, "Crisp and red.");
            GameContent.Param(data.pickupMeshList, new List<GameObject> { Prefabs.Build("apple", null) });
            Transform camera = CameraManager.CurrentCamera.transform;
            ItemPickup pickup = BaseItem.SpawnPickupItem(ItemData.CreateItemInstance(data), null, false);
            // Placed 1.5 units along the camera's forward; 0.2 s of game time lets the look-at
            // pick it up, with the name as header and the description as the single child.
            pickup.transform.position = camera.position + camera.forward * 1.5f;
            PlayerLoop.Run(0.2f);
            TooltipUI tooltip = gui.hudLayer.lookAtUI.lookatPickupUI;
            Assert.True(tooltip.gameObject.activeSelf);
            Assert.Equal("apple", tooltip.headerName.text);
            Assert.Equal("Crisp and red.", Assert.Single(tooltip.children).GetComponent<TMP_Text>().text);

            // Moving it 10 units up takes it out of view, and 0.2 s later the tooltip is inactive.
            pickup.transform.position += Vector3.up * 10;
            PlayerLoop.Run(0.2f);
            Assert.False(tooltip.gameObject.activeSelf);
            NoErrors();
        }

        [Fact]
        public void WhileThePlayerCrouchesEachNPCIsMarkedByHowAwareOfThePlayerItIs()
        {
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, null);
            NPCStealthUI stealth = GarratoGame.instance.gameUI.hudLayer.sceneMarkerUI.GetComponent<NPCStealthUI>();
            // No mark exists before the player crouches.
            Assert.Empty(stealth.GetComponentsInChildren<SceneMarkerPrefab>());
            // Crouching shows the NPC's mark in view (the player's own is under the camera).
            Program.Run("press C");
            PlayerLoop.Step();
            SceneMarkerPrefab mark = Assert.Single(stealth.GetComponentsInChildren<SceneMarkerPrefab>());
            // Before any tracker call the NPC's mark uses the invisible icon.
            Assert.Same(stealth.invisibleIcon, mark.image.sprite);
            // An investigating NPC, then one aware of the player (as its AI's investigate and attack states tell the player's tracker).
            PlayerCharacter.instance.EnemyTracker.OnEnemyInvestigate(npc);
            // Each tracker call needs 0.1 s of game time before the mark's icon changes.
            PlayerLoop.Run(0.1f);
            Assert.Same(stealth.investigatingIcon, mark.image.sprite);
            PlayerCharacter.instance.EnemyTracker.OnEnemyStartAwareness(npc);
            PlayerLoop.Run(0.1f);
            Assert.Same(stealth.awareIcon, mark.image.sprite);
            // Standing up hides the mark with no Step in between.
            Program.Run("press C");
            Assert.False(mark.gameObject.activeSelf);
            NoErrors();
        }
    }
}
