/*
 * Drives the game's screens with scripted key presses and clicks through Program.Run, then checks
 * which layer the GUI manager reports as current and the game state behind it. Most tests open the
 * HUD with PlayUI; the main menu and journal tests boot content themselves. Click sends a left
 * click straight to a component's object and then steps the loop. Places and Icons read location
 * names in child order, so the tests compare exact ordered arrays. Each test ends by requiring
 * that no errors were logged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garrato.Player;
using Garrato.Questing;
using Garrato.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Garrato.Tests
{
    // The game's screens from the start: photo mode and screenshots, the debug tools, options, the main menu, the journal, the map and fast travel.
    public class ScreenTests : GameTest
    {
        /// <summary>
        /// Clicks a component without going through screen input.
        /// </summary>
        static void Click(Component target)
        {
            // ExecuteEvents calls the click handlers on this object directly, without a raycast,
            // so the target needs no on-screen position and nothing can cover it.
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            // One step lets whatever the click sets off run before the caller asserts.
            PlayerLoop.Step();
        }

        [Fact]
        public void F12WritesAScreenshotAndPhotoModesControlsChangeItsEffectsUntilEscapeClosesIt()
        {
            GameGUIManager gui = PlayUI();
            Program.Run("press F12");
            // Assert.Single needs exactly one PNG, so F12 saved one capture into the data path's
            // Screenshots folder.
            Assert.Single(Directory.GetFiles(Path.Combine(dataPath, "Screenshots"), "*.png"));
            // F1 opens nothing outside a debug build.
            Program.Run("press F1");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);

            // Escape brings up the menu that holds the Photo button.
            Program.Run("press Escape");
            Program.Run("click Photo");
            FreeCameraLayerUI photo = gui.freeCameraLayer;
            Assert.Same(photo, gui.CurrentLayer);
            Assert.NotNull(CameraManager.CurrentCamera.GetComponent<FreeCamera>());
            // Photo mode puts a FreeCamera on the current camera, but the game keeps running.
            Assert.False(GarratoGame.instance.isPaused);
            // The four effect components are fetched once from the photo layer's own volume
            // profile, so the later asserts check that the controls change these same instances.
            VolumeProfile profile = photo.GetComponent<Volume>().profile;
            profile.TryGet(out DepthOfField dof);
            profile.TryGet(out Vignette vignette);
            profile.TryGet(out ColorAdjustments colors);
            profile.TryGet(out ColorLookup lookup);
            Assert.True(dof.active);
            photo.toggleDofButton.isOn = false;
            photo.vignetteStrength.value = 0.5f;
            photo.contrastStrength.value = 20f;
            // Index 1 selects luts[0], so the entries are offset by one and index 0 is the None
            // entry.
            photo.lutDropdown.value = 1;
            // One step carries the controls' new values into the profile before they are checked.
            PlayerLoop.Step();
            Assert.False(dof.active);
            Assert.Equal(0.5f, vignette.intensity.value);
            Assert.Equal(20f, colors.contrast.value);
            Assert.Same(photo.luts[0].texture, lookup.texture.value);
            // Back at zero the contrast override is dropped; the LUT's "None" drops its own.
            photo.contrastStrength.value = 0f;
            photo.lutDropdown.value = 0;
            PlayerLoop.Step();
            // A false overrideState means the volume no longer applies that parameter at all,
            // rather than applying a zero.
            Assert.False(colors.contrast.overrideState);
            Assert.False(lookup.texture.overrideState);

            // Escape closes photo mode straight back to the HUD and takes the FreeCamera off the
            // camera.
            Program.Run("press Escape");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            Assert.Null(CameraManager.CurrentCamera.GetComponent<FreeCamera>());
            Assert.Empty(errors);
        }

        [Fact]
        public void PhotoModesResetShowsThePlayerItsToggleHidAndLeavingKeepsItShown()
        {
            GameGUIManager gui = PlayUI();
            Program.Run("press Escape");
            Program.Run("click Photo");
            FreeCameraLayerUI photo = gui.freeCameraLayer;
            // Clearing the toggle hides the avatar once a step has run.
            photo.showPlayer.isOn = false;
            PlayerLoop.Step();
            Assert.True(PlayerCharacter.instance.avatar.isHidden);
            // E opens the effects panel, whose Reset turns Show Player back on.
            Program.Run("press E");
            Program.Run("click Reset");
            Assert.False(PlayerCharacter.instance.avatar.isHidden);
            // The avatar stays shown after photo mode closes.
            Program.Run("press Escape");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            Assert.False(PlayerCharacter.instance.avatar.isHidden);
            NoErrors();
        }

        [Fact]
        public void InADebugBuildF1OpensTheDebugToolsOverTheUIAndClosesThem()
        {
            // App.dataPath is pointed at this test's data folder and restored in finally, so an
            // assert that fails cannot leave the change behind for later tests.
            string appData = App.dataPath;
            App.dataPath = dataPath;
            try
            {
                Directory.CreateDirectory(Application.streamingAssetsPath);
                // The flag is written before PlayUI boots the game, so the boot reads it.
                File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "buildsettings.json"), "{\"enableDebugTools\": true}");
                GameGUIManager gui = PlayUI();
                Program.Run("press F1");
                Assert.Same(gui.debugToolsScreen, gui.CurrentLayer);
                // While the debug tools are open, the game canvas is off and the keyboard is
                // disabled. The second F1 restores both.
                Assert.False(gui.canvas.enabled);
                Assert.True(GarratoGame.instance.keyboardDisabled);
                Program.Run("press F1");
                Assert.Same(gui.hudLayer, gui.CurrentLayer);
                Assert.True(gui.canvas.enabled);
                Assert.False(GarratoGame.instance.keyboardDisabled);
                // F2 shows the stat overlay on the player.
                Program.Run("press F2");
                StatDebuggerUI stats = gui.GetComponentInChildren<StatDebuggerUI>();
                // The overlay's text opens with the player's name in bold and underlined rich-text
                // tags.
                Assert.StartsWith("<b><u>" + PlayerCharacter.instance.characterData.CharName, stats.GetComponentInChildren<TMPro.TMP_Text>().text);
                NoErrors();
            }
            finally
            {
                App.dataPath = appData;
            }
        }

        [Fact]
        public void AKeyReboundInOptionsIsSavedReadOnTheNextBootAndUsedAndEscapeOnlyStopsTheListening()
        {
            GameGUIManager gui = PlayUI();
            Program.Run("press Escape");
            Program.Run("click Options");
            Program.Run("click Controls");
            OptionsMenuUI options = gui.optionsPanel;
            // Single finds the one row bound to inventory, and throws if there are none or
            // several.
            InputEditUI row = options.controlsPanel.GetComponentsInChildren<InputEditUI>().Single(r => r.Mapping.inputID == "inventory");
            // Escape while the slot listens ends the listening only: Options stays open.
            Click(row.GetComponentInChildren<Button>());
            Program.Run("press Escape");
            Assert.False(InputEditUI.IsListening);
            Assert.Same(options, gui.CurrentLayer);
            // The button still shows Tab, the binding from before the listening started.
            Assert.Equal("Tab", row.GetComponentInChildren<Button>().GetComponentInChildren<TMPro.TMP_Text>().text);
            Click(row.GetComponentInChildren<Button>());
            Program.Run("press I");
            Assert.Equal("I", row.GetComponentInChildren<Button>().GetComponentInChildren<TMPro.TMP_Text>().text);
            Assert.True(options.applyButton.interactable);
            Program.Run("click Apply");

            gui = PlayUI();
            Program.Run("press Tab");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            Program.Run("press I");
            // The PlayerInventoryAttacher on the current layer identifies the inventory screen.
            Assert.NotNull(gui.CurrentLayer.GetComponent<PlayerInventoryAttacher>());
            Assert.Empty(errors);
        }

        [Fact]
        public void AToggleAloneEnablesApplyAndApplyKeepsEachDropdownsChoice()
        {
            GameGUIManager gui = PlayUI();
            // Both values are set in code before Options opens. The panel must show them, and
            // Apply must keep them even though only other controls change.
            GarratoSettings.currentGameSettings.retroEffect = GameSettings.PixelizeEffect.Extreme;
            GarratoSettings.currentGameSettings.cameraShakeStrength = GameSettings.CameraShakeStrength.Low;
            Program.Run("press Escape");
            Program.Run("click Options");
            OptionsMenuUI options = gui.optionsPanel;
            Assert.Equal("Extreme", options.gamePanel.pixelEffect.options[options.gamePanel.pixelEffect.value].text);
            // Flipping the toggle, whatever its starting value, is the only change made on the
            // Game panel.
            options.gamePanel.militaryTime.isOn = !options.gamePanel.militaryTime.isOn;
            Assert.True(options.applyButton.interactable);
            // A graphics control moves the preset to Custom, and Apply then reads the controls.
            Program.Run("click Graphics");
            // The enum value cast to int serves as the dropdown index, so the option order must
            // match the enum order, as the assert after Apply shows.
            options.graphicsPanel.shadowQuality.value = (int)GraphicSettings.ShadowQuality.None;
            Assert.Equal("Custom", options.graphicsPanel.graphicsLevelDropdown.options[options.graphicsPanel.graphicsLevelDropdown.value].text);
            Program.Run("click Apply");
            Assert.Equal(GameSettings.PixelizeEffect.Extreme, GarratoSettings.currentGameSettings.retroEffect);
            Assert.Equal(GameSettings.CameraShakeStrength.Low, GarratoSettings.currentGameSettings.cameraShakeStrength);
            Assert.Equal(GraphicSettings.ShadowQuality.None, GarratoSettings.currentGraphicsSettings.shadowQuality);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheMainMenuOpensOptionsAndCreditsShowsTheVersionAndFastPlayStartsTheChosenCharacter()
        {
            // Booting content and running a second of frames reaches the main menu without any
            // game in play.
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            MenuGUIManager menu = Object.FindObjectOfType<MenuGUIManager>();
            // The version label is "v" followed by Application.version.
            Assert.Equal("v" + Application.version, menu.GetComponentInChildren<VersionTextUI>().text.text);
            Program.Run("click Options");
            Assert.Same(menu.optionsLayer, menu.CurrentLayer);
            // Close returns to the menu so that Credits can be reached.
            Program.Run("click Close");
            Program.Run("click Credits");
            Assert.Same(menu.creditsLayer, menu.CurrentLayer);
            Program.Run("click Back");
            Assert.Same(menu.menuLayer, menu.CurrentLayer);

            Program.Run("click FastPlay");
            Program.Run("click Adventurer");
            // A second of frames lets the chosen character load. The check uses the data asset's
            // name, not CharName.
            PlayerLoop.Run(1f);
            Assert.Equal("Adventurer", PlayerCharacter.instance.characterData.name);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheMapShowsTheEnteredLocationsAndMarkersAndFastTravelTakesThePlayerToTheChosenOne()
        {
            GameGUIManager gui = PlayUI();
            Program.Run("press M");
            // M opens a layer that contains the world map UI.
            PlayerWorldMapUI map = gui.CurrentLayer.GetComponentInChildren<PlayerWorldMapUI>();
            FastTravelUILayer travel = gui.fastTravelLayer;
            // At the start only Camp, the place already entered, has an icon.
            Assert.Equal(new[] { "Camp" }, Icons(map));
            // A location's icon opens fast travel on it, listing the places entered; Cancel goes back to the map.
            Click(map.mapUI.iconListRoot.GetComponentInChildren<LocationUI>().button);
            Assert.Same(travel, gui.CurrentLayer);
            Assert.Equal(new[] { "Camp" }, Places(travel));
            Program.Run("click Cancel");
            // Cancel makes the map's own layer current again.
            Assert.Same(map.GetComponentInParent<LayerUI>(), gui.CurrentLayer);
            // M closes the map, holding W walks the player into Ridge, and M reopens the map with
            // Ridge listed after Camp.
            Program.Run("press M");
            Program.Run("hold W 2");
            Program.Run("press M");
            Assert.Equal(new[] { "Camp", "Ridge" }, Icons(map));
            // A click on empty map space names a marker and places it there.
            ExecuteEvents.Execute(map.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            Program.Run("press Mouse0");
            Program.Run("click Ok");
            Assert.Equal(new[] { "Camp", "Ridge", "Marker Name" }, Icons(map));

            Click(map.mapUI.iconListRoot.GetComponentInChildren<LocationUI>().button);
            // The marker shows on the map, but fast travel lists only the locations entered.
            Assert.Equal(new[] { "Camp", "Ridge" }, Places(travel));
            // The first icon is Camp, so the Travel button is labelled with its name.
            Assert.Equal("Travel to Camp", travel.transform.Find("Travel").GetComponentInChildren<TMPro.TMP_Text>().text);
            float time = TimeManager.Instance.GetTime();
            Program.Run("click Travel");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            // Travel puts the player at z 50, checked to one decimal place, and moves the clock
            // forward.
            Assert.Equal(50f, PlayerCharacter.instance.transform.position.z, 1);
            Assert.True(TimeManager.Instance.GetTime() > time);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheJournalKeyListsAStartedQuestWithItsPhaseAndTheBookShowsItsEntries()
        {
            GameContent.Start(dataPath);
            // The quest is shipped into content before the frames run and the new game starts, so
            // the quest manager has it when the game begins.
            QuestData quest = GameContent.Ship(ScriptableObject.CreateInstance<QuestData>());
            quest.questID = "rats";
            quest.questName = "Rats";
            quest.disableInStageMode = false;
            // Its phase alerts are the HUD's, not the journal's.
            quest.hideUIAlerts = true;
            quest.requiredCharacters = new List<QuestData.RequiredCharacter>();
            quest.phases.Add(new QuestPhase(10) { phaseName = "Clear the cellar" });
            PlayerLoop.Run(1f);
            PlayNewGame();
            GameGUIManager gui = GarratoGame.instance.gameUI;
            // The quest is started and given one entry directly, without any play leading up to
            // it.
            QuestManager.Instance.GetQuestInstance("rats").SetQuestState(QuestState.started);
            QuestManager.Instance.AddJournalEntry(new JournalEntry("rats", null, "Rats", "The cellar is full of rats.", TimeManager.Instance.GetWorldDate()), false);

            Program.Run("press J");
            JournalBookUI journal = Assert.IsType<JournalBookUI>(gui.CurrentLayer);
            // The journal pauses the game while it is open.
            Assert.True(GarratoGame.instance.isPaused);
            Assert.Equal(new[] { "Rats" }, journal.questUI.GetComponentsInChildren<QuestSlotUI>().Select(q => q.GetComponentInChildren<TMPro.TMP_Text>().text));
            // The selected-quest panel shows the name, the state text and the current phase's
            // name, in that order.
            Assert.Equal(new[] { "Rats", "In Progress", "Clear the cellar" }, journal.questUI.GetComponentInChildren<SelectedQuestUI>().GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));
            Assert.Contains("The cellar is full of rats.", journal.leftPage.text);
            // A new game starts at midnight, 12 AM on the 12-hour clock.
            Assert.Contains(" 12:0", journal.timeText.text);
            Program.Run("press J");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);

            // A history of three pages opens on its last spread, page 3 alone, and pages back to pages 1 and 2.
            QuestManager.Instance.AddJournalEntry(new JournalEntry("rats", null, "Rats", string.Join("\n", Enumerable.Repeat("More rats.", 30)), TimeManager.Instance.GetWorldDate()), false);
            Program.Run("press J");
            // The 30 repeated lines overflow the left page's text into three pages. The book shows
            // page 3, the last one, alone.
            Assert.Equal(3, journal.leftPage.textInfo.pageCount);
            Assert.Equal(3, journal.leftPage.pageToDisplay);
            Program.Run("click PreviousPage");
            Assert.Equal(new[] { 1, 2 }, new[] { journal.leftPage.pageToDisplay, journal.rightPage.pageToDisplay });
            // On the first spread the back arrow is hidden.
            Assert.False(journal.leftArrow.activeSelf);
            Assert.Empty(errors);
        }

        /// <summary>
        /// Names in the fast-travel Locations list, in child order.
        /// </summary>
        static string[] Places(FastTravelUILayer travel) => travel.transform.Find("Locations").GetComponentsInChildren<LocationUI>().Select(l => l.locationNameText.text).ToArray();

        /// <summary>
        /// Names of the map's icons, in child order. Markers are included.
        /// </summary>
        static string[] Icons(PlayerWorldMapUI map) => map.mapUI.iconListRoot.GetComponentsInChildren<LocationUI>().Select(l => l.locationNameText.text).ToArray();
    }
}
