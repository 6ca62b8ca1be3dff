/*
 * Adds a "Utilities" tab to the in-game Dear ImGui debug screen and redraws a set of cheat and
 * diagnostic controls on every call: player toggles, time and weather, NPC tools, item spawning,
 * teleports, presets and race changes. Start registers Draw as the tab callback and scans assets
 * once, building data arrays with matching name lists that the searchable combos index into. The
 * selected indices and search strings live in fields, so choices persist between frames. Draw is
 * immediate-mode: each Button call both renders the control and reports a click, so actions run
 * inside the same call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Drawing;
using Garrato.Utility;
using Garrato.Dialog.Nodes;
using Garrato.Item;
using Garrato.AI;
using Garrato.RecordSystem;
using System;
using Garrato.Avatar;
using Garrato.Sky;
using Garrato.Utilities;

namespace Garrato.UI.Debugging
{
    /// <summary>
    /// Relies on its serialized lists being assigned before Start runs, because the scan reads them
    /// only once. In the editor the lookup-table loops are skipped, so the character and spawn-item
    /// combos stay empty there and their buttons do nothing.
    /// </summary>
    public class UtilityDebuggers : MonoBehaviour
    {
        /// <summary>
        /// Source of itemDataList through GetItemDatasFromList; null entries produce an empty
        /// result and are skipped.
        /// </summary>
        public List<ItemListAsset> itemLists;
        public List<CharacterData> playerPresets;
        /// <summary>
        /// Each race list expands into four consecutive entries of playerRaceNames and playerRaces.
        /// </summary>
        public List<CharacterDataRaceListAsset> playerRaceLists = new List<CharacterDataRaceListAsset>();
        /// <summary>
        /// Built in the same order as playerPresets, so selectedPreset indexes both lists.
        /// </summary>
        List<string> playerPresetNames;
        bool instantTransitionRegioNWeathers = false;

        /// <summary>
        /// Kept so OnDestroy can unregister the same tab instance that Start registered.
        /// </summary>
        DearDebuggingScreenUI.DearDebuggingTab tab;
        bool disabledAI;

        /// <summary>
        /// Index i of each data array matches index i of its name list, and the selected* fields
        /// index both.
        /// </summary>
        CharacterData[] characterDataList;
        /// <summary>
        /// Deduplicated items gathered from itemLists, plus lookup-table items in builds; read only
        /// by AddItemsToPlayer for the bulk-add buttons.
        /// </summary>
        ItemData[] itemDataList;
        /// <summary>
        /// Target positions with their maps, one per entry of locationNameList.
        /// </summary>
        WorldPosition[] locationDataList;
        /// <summary>
        /// Filled only outside the editor; backs the Spawn Item combo and its three buttons.
        /// </summary>
        ItemData[] allItemDataList;
        List<string> characterDataNameList;
        List<string> itemDataNameList;
        List<string> locationNameList;
        List<string> allItemDataNameList;

        /// <summary>
        /// Passed by ref to SearchableCombo so the filter text typed into each combo survives
        /// across frames.
        /// </summary>
        string characterSearch = "";
        string locationSearch = "";
        string itemSearch = "";
        string presetSearch = "";
        /// <summary>
        /// Indices into the full, unfiltered lists, not into the filtered combo results.
        /// </summary>
        int selectedCharacterData = 0;
        int selectedLocation = 0;
        int selectedItemData = 0;
        int selectedPreset = 0;
        /// <summary>
        /// Index into the mockup overlay's sprites array.
        /// </summary>
        int selectedMockup = 0;

        /// <summary>
        /// Wrapped in a LevelValue when a character is spawned.
        /// </summary>
        int characterLevel = 1;
        int spawnItemCount = 1;

        /// <summary>
        /// These flags pick the button label and record whether the matching frame-loop coroutine
        /// is currently running.
        /// </summary>
        private bool npcStateGizmos = false;
        private bool npcsVisualized = false;
        /// <summary>
        /// Offset added to the current world date by the Add button.
        /// </summary>
        int addHours = 0;
        int addMinutes = 0;
        /// <summary>
        /// Handles kept so the STOP buttons can end the coroutines the start buttons began.
        /// </summary>
        Coroutine visualizeCoroutine;
        Coroutine visualizeAICoroutine;

        /// <summary>
        /// Parallel arrays laid out as four slots per race list, in the order male adult, male old,
        /// female adult, female old.
        /// </summary>
        string[] playerRaceNames;
        CharacterRace[] playerRaces;
        int selectedRace;

        /// <summary>
        /// Scanning happens only here, so assets or locations that appear after Start are not
        /// offered in the combos.
        /// </summary>
        private void Start()
        {
            // Draw becomes the per-frame callback for this tab.
            tab = new DearDebuggingScreenUI.DearDebuggingTab("Utilities", Draw);
            DearDebuggingScreenUI.RegisterTab(tab, 0);

            ScanScriptableObjects();
        }
        private void OnDestroy()
        {
            DearDebuggingScreenUI.UnregisterTab(tab);
        }
        /// <summary>
        /// Builds everything into locals that shadow the fields, then assigns the fields together
        /// at the end so the data and name collections are replaced as a matching set.
        /// </summary>
        private void ScanScriptableObjects()
        {
            List<CharacterData> characterData = new List<CharacterData>();
            List<ItemData> itemData = new List<ItemData>();
            List<ItemData> allItemData = new List<ItemData>();
            List<WorldPosition> locationData = new List<WorldPosition>();

            List<string> characterDataNameList = new List<string>();
            List<string> itemDataNameList = new List<string>();
            List<string> allItemDataNameList = new List<string>();
            List<string> locationNameList = new List<string>();

            // In builds the lookup table is the source of character and item assets; in the editor
            // these lists stay empty.
            if (!Application.isEditor)
            {
                foreach (var asset in BuiltLookupTable.Instance.GetAssets())
                {
                    if (asset.Value as CharacterData != null)
                    {
                        characterData.Add(asset.Value as CharacterData);
                    }
                }
                foreach (var asset in BuiltLookupTable.Instance.GetAssets())
                {
                    if (asset.Value as ItemData != null)
                    {
                        allItemData.Add(asset.Value as ItemData);
                    }
                }
            }
                
            // Contains keeps an item that appears in several lists from being added twice.
            foreach (var itemList in itemLists)
            {
                var dats = GetItemDatasFromList(itemList);
                foreach (var item in dats)
                {
                    if (!itemData.Contains(item))
                    {
                        itemData.Add(item);
                    }
                }
            }

            // Collects teleport targets from every map: named, non-null cells at their centre,
            // then locations that have some usable position.
            foreach (var map in WorldManager.instance.worldData.maps)
            {
                foreach (var cell in map.cells)
                {
                    if (cell != null)
                    {
                        // Cells with an empty name are not offered as targets.
                        if (cell.cellSettings.cellname != "")
                        {
                            locationData.Add(new WorldPosition(cell.GetWorldPositionCenter(), map));
                            locationNameList.Add(cell.cellSettings.cellname + " (Cell)");
                        }

                    }
                }
                // Position priority is fast-travel point, then map position, then the top-centre
                // of the first volume; a location with none of these is skipped. Example: a volume
                // centred at (10, 2, 5) with height 4 gives (10, 4, 5).
                foreach (var loc in map.locations)
                {
                    Vector3 pos = Vector3.zero;
                    if (loc.allowFastTravel)
                        pos = loc.fastTravelPosition;
                    else if (loc.showOnMap)
                        pos = loc.mapPosition;
                    else
                    {
                        if(loc.displayOnEnterVolume && loc.volumes.Count > 0)
                        {
                            pos = loc.volumes[0].center + new Vector3(0, loc.volumes[0].size.y / 2f, 0);
                        }else
                            continue;
                    }
                    locationData.Add(new WorldPosition(pos, map));
                    locationNameList.Add(loc.locationName + " (Location)");
                }
            }

            // Appends lookup-table items to itemData as well, so in builds the bulk-add buttons
            // filter over all item assets and not only those in itemLists.
            if (!Application.isEditor)
            {
                foreach (var asset in BuiltLookupTable.Instance.GetAssets())
                {
                    if (asset.Value as CharacterData != null)
                    {
                        characterData.Add(asset.Value as CharacterData);
                    }
                    if (asset.Value as ItemData != null)
                    {
                        itemData.Add(asset.Value as ItemData);
                    }
                }
            }

            // Names are built only after every add, so index i of each name list lines up with
            // index i of its data array.
            foreach (var item in characterData)
            {
                characterDataNameList.Add(item.name);
            }
            foreach (var item in itemData)
            {
                itemDataNameList.Add(item.name);
            }
            foreach (var item in allItemData)
            {
                allItemDataNameList.Add(item.name);
            }


            this.allItemDataList = allItemData.ToArray();
            this.characterDataList = characterData.ToArray();
            this.itemDataList = itemData.ToArray();
            this.characterDataNameList = characterDataNameList;
            this.itemDataNameList = itemDataNameList;
            this.allItemDataNameList = allItemDataNameList;
            this.locationNameList = locationNameList;
            this.locationDataList = locationData.ToArray();

            // Load player presets
            playerPresetNames = new List<string>();
            // Presets are listed by their CharName.
            foreach (var item in playerPresets)
            {
                playerPresetNames.Add(item.CharName);
            }


            // Example: with two race lists, the second list's female adult lands at index 1 * 4 +
            // 2 = 6. A null race keeps its slot; Apply Race checks for null before use.
            playerRaceNames = new string[playerRaceLists.Count * 4];
            playerRaces = new CharacterRace[playerRaceLists.Count * 4];

            for (int i = 0; i < playerRaceLists.Count; i++)
            {
                playerRaceNames[i * 4] = playerRaceLists[i].name + " (Male Adult)";
                playerRaceNames[i * 4 + 1] = playerRaceLists[i].name + " (Male Old)";
                playerRaceNames[i * 4 + 2] = playerRaceLists[i].name + " (Female Adult)";
                playerRaceNames[i * 4 + 3] = playerRaceLists[i].name + " (Female Old)";

                playerRaces[i * 4] = playerRaceLists[i].maleAdult;
                playerRaces[i * 4 + 1] = playerRaceLists[i].maleOld;
                playerRaces[i * 4 + 2] = playerRaceLists[i].femaleAdult;
                playerRaces[i * 4 + 3] = playerRaceLists[i].femaleOld;
            }
        }
        /// <summary>
        /// Flattens an item list into distinct ItemData: entries flagged isList recurse into their
        /// own list asset, single entries add their item, and null results are dropped. A null list
        /// returns an empty list.
        /// </summary>
        List<ItemData> GetItemDatasFromList(ItemListAsset itemList)
        {
            if (itemList == null)
                return new List<ItemData>();

            List<ItemData> itemDatas = new List<ItemData>();
            foreach (var itemGroup in itemList.itemGroups)
            {
                foreach (var item in itemGroup.items)
                {
                    if (item.isList)
                    {
                        var listDatas = GetItemDatasFromList(item.listAsset);
                        foreach (var listData in listDatas)
                        {
                            // Items already present from an earlier group or nested list are not
                            // repeated.
                            if (listData != null && !itemDatas.Contains(listData))
                            {
                                itemDatas.Add(listData);
                            }
                        }
                    }
                    else
                    {
                        if (item.singleItem != null && !itemDatas.Contains(item.singleItem))
                        {
                            itemDatas.Add(item.singleItem);
                        }
                    }
                }
            }
            return itemDatas;
        }
        /// <summary>
        /// Called by the debug screen each frame while the tab is drawn. Each section reads live
        /// singletons, so the labels always show the current state.
        /// </summary>
        void Draw(bool lostFocus)
        {

            #region Player
            ImGuiNET.ImGui.Text("Player");
            ImGuiNET.ImGui.Indent();
            // Toggle pattern used throughout: one branch draws the button for the opposite of the
            // current state, so only one of the pair is shown.
            if (PlayerCharacter.instance.GodMode)
            {
                if (ImGuiNET.ImGui.Button("Disable God Mode"))
                {
                    PlayerCharacter.instance.GodMode = false;
                }
            }
            else
            {
                if (ImGuiNET.ImGui.Button("Enable God Mode"))
                {
                    PlayerCharacter.instance.GodMode = true;
                }
            }
            if (ImGuiNET.ImGui.Button("Heal Player"))
            {
                // Restores health to its full percentage.
                PlayerCharacter.instance.Stats.SetHealthPerc(1);
            }
            if (PlayerCharacter.instance.isFlying)
            {
                if (ImGuiNET.ImGui.Button("Disable Fly"))
                {
                    PlayerCharacter.instance.isFlying = false;
                    // Called after changing the flag so the player switches to the controller that
                    // matches it.
                    PlayerCharacter.instance.UpdateWhichController();
                }
            }
            else
            {
                if (ImGuiNET.ImGui.Button("Enable Fly"))
                {
                    PlayerCharacter.instance.isFlying = true;
                    PlayerCharacter.instance.UpdateWhichController();
                }
            }
            // A boost of 30 or more counts as enabled. Enabling multiplies by 30 and disabling
            // divides by 30, so from a base of 1 it goes to 30 and back to 1.
            if (PlayerCharacter.instance.Stats.speedBoost >= 30)
            {
                if (ImGuiNET.ImGui.Button("Disable Speed Boost"))
                {
                    PlayerCharacter.instance.Stats.speedBoost /= 30;
                }
            }
            else
            {
                if (ImGuiNET.ImGui.Button("Enable Speed Boost"))
                {
                    PlayerCharacter.instance.Stats.speedBoost *= 30;
                }
            }
            ImGuiNET.ImGui.Unindent();
            #endregion

            #region Time

            ImGuiNET.ImGui.Text("Time");
            ImGuiNET.ImGui.Indent();
            // Null-conditional so a missing date prints an empty value instead of throwing.
            ImGuiNET.ImGui.Text("Current Datetime:" + TimeManager.Instance.currentDate?.ToString());
            ImGuiNET.ImGui.Text("Current Time:" + TimeManager.Instance.GetTime().ToString());
            // The presets pass 0.3 for morning, 0.5 for day, 0.7 for evening and 0 for night.
            if (ImGuiNET.ImGui.Button("Morning"))
            {
                TimeManager.Instance.SetTime(0.3f);
            }
            ImGuiNET.ImGui.SameLine();
            if (ImGuiNET.ImGui.Button("Day"))
            {
                TimeManager.Instance.SetTime(0.5f);
            }
            ImGuiNET.ImGui.SameLine();
            if (ImGuiNET.ImGui.Button("Evening"))
            {
                TimeManager.Instance.SetTime(0.7f);
            }
            ImGuiNET.ImGui.SameLine();
            if (ImGuiNET.ImGui.Button("Night"))
            {
                TimeManager.Instance.SetTime(0);
            }
            // A multiplier of 0 means frozen; unfreezing always sets 1, not whatever value was in
            // use before.
            if (TimeManager.Instance.timeMultiplier == 0)
            {
                if (ImGuiNET.ImGui.Button("Unfreeze Time"))
                {
                    TimeManager.Instance.timeMultiplier = 1;
                }
            }
            else
            {
                if (ImGuiNET.ImGui.Button("Freeze Time"))
                {
                    TimeManager.Instance.timeMultiplier = 0;
                }
            }
            // Both fields use hidden labels (the ## prefix), so they show no text but still get
            // distinct ImGui IDs.
            ImGuiNET.ImGui.InputInt("##addhours", ref addHours);
            ImGuiNET.ImGui.InputInt("##addminutes", ref addMinutes);
            ImGuiNET.ImGui.SameLine();
            if (ImGuiNET.ImGui.Button("Add"))
            {
                // Builds an offset with zero in the three leading date fields and the entered
                // hours and minutes as the time. Example: 2 hours and 30 minutes moves the date
                // 2:30 forward.
                TimeManager.Instance.SetDate(TimeManager.Instance.currentDate + new WorldDate(0,0,0,new WorldTime(addHours, addMinutes, 0)));
            }
            ImGuiNET.ImGui.Unindent();
            #endregion

            #region Weather
            // The whole weather section is hidden when there is no weather manager.
            if (Sky.WeatherManager.instance != null)
            {
                ImGuiNET.ImGui.Text("Weather");
                ImGuiNET.ImGui.Indent();
                ImGuiNET.ImGui.Text("Current Weather:" + Sky.WeatherManager.instance.GetCurrentWeather().weatherData.name);
                // Because of else-if, the Transition button is not drawn on the frame the Instant
                // button is clicked. The two calls differ only in the second argument, matching
                // the labels.
                if (ImGuiNET.ImGui.Button("Random (Instant)"))
                {
                    Sky.WeatherManager.instance.RandomWeather(true, true);
                }
                else if (ImGuiNET.ImGui.Button("Random (Transition)"))
                {
                    Sky.WeatherManager.instance.RandomWeather(true, false);
                }

                if (ImGuiNET.ImGui.TreeNode("Enable Region Weathers"))
                {
                    // Lists one button per weather allowed in the player's current region;
                    // clicking starts that weather with 0f and true passed through.
                    foreach (Region.WeatherContainer weatherContainer in WorldManager.instance.regionManager.currentRegion.weathers.Get())
                    {
                        if (ImGuiNET.ImGui.Button(weatherContainer.weather.name))
                        {
                            Sky.WeatherManager.instance.StartWeather(weatherContainer.weather, 0f, true);
                        }
                    }
                    ImGuiNET.ImGui.TreePop();
                }
                ImGuiNET.ImGui.Unindent();
            }
            #endregion
            #region Various
            if (ImGuiNET.ImGui.TreeNode("Various Debug Features"))
            {
                ImGuiNET.ImGui.Indent();

                #region NPCs
                ImGuiNET.ImGui.Text("NPC Debugging");
                // The same list drives all three buttons, and their labels show its count.
                var npcs = WorldSingleton<CharacterManager>.Instance.GetCharacters(false);
                if (npcs.Count > 0)
                {
                    if (ImGuiNET.ImGui.Button("Kill " + npcs.Count + " Characters"))
                    {
                        foreach (var item in npcs)
                        {
                            item.Stats.Kill(new DamageContext(), true);
                        }
                    }
                }
                if (npcs.Count > 0)
                {
                    if (ImGuiNET.ImGui.Button("Destroy " + npcs.Count + " Characters"))
                    {
                        foreach (var item in npcs)
                        {
                            Destroy(item.gameObject);
                        }
                    }
                }
                if (npcs.Count > 0)
                {
                    if (ImGuiNET.ImGui.Button("Destroy " + npcs.Count + " Enemies"))
                    {
                        foreach (var item in npcs)
                        {
                            // A relationship of -3 or lower toward the player counts as an enemy
                            // here.
                            if (item.Relationships.CalculateRelationship(PlayerCharacter.instance, false) <= -3)
                            {
                                Destroy(item.gameObject);
                            }
                        }
                    }
                }

                // Searched on every frame that this tree node is open.
                var bodies = FindObjectsOfType<DeadBodyContainer>();
                if (bodies.Length > 0)
                {
                    if (ImGuiNET.ImGui.Button("Destroy " + bodies.Length + " Dead Bodies"))
                    {
                        foreach (var item in bodies)
                        {
                            Destroy(item);
                        }
                    }
                }


                if (GarratoGame.instance.disableVolumeSpawning)
                {
                    if (ImGuiNET.ImGui.Button("Enable Volume Spawning"))
                        GarratoGame.instance.disableVolumeSpawning = false;
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("Disable Volume Spawning"))
                        GarratoGame.instance.disableVolumeSpawning = true;
                }

                // AI and navigation go through setter methods, while volume spawning is changed by
                // writing the flag directly.
                if (GarratoGame.instance.disableAI)
                {
                    if (ImGuiNET.ImGui.Button("Enable AI"))
                        GarratoGame.instance.SetAIActive(true);
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("Disable AI"))
                        GarratoGame.instance.SetAIActive(false);
                }

                if (GarratoGame.instance.disableNavigation)
                {
                    if (ImGuiNET.ImGui.Button("Enable AI Navigation"))
                        GarratoGame.instance.SetNavigationActive(true);
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("Disable AI Navigation"))
                        GarratoGame.instance.SetNavigationActive(false);
                }

                if (CharacterAIController.EnableAIDebugging)
                {
                    if (ImGuiNET.ImGui.Button("Disable AI Logging"))
                        CharacterAIController.EnableAIDebugging = false;
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("Enable AI Logging"))
                        CharacterAIController.EnableAIDebugging = true;
                }

                // RunFrameLoopCoroutine calls NPCVisualizer repeatedly until the stored handle is
                // stopped.
                if (!npcsVisualized)
                {
                    if (ImGuiNET.ImGui.Button("Visualize NPCs"))
                    {
                        npcsVisualized = true;
                        visualizeCoroutine = CoroutineManager.RunFrameLoopCoroutine(NPCVisualizer);
                    }
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("STOP Visualize NPCs"))
                    {
                        npcsVisualized = false;
                        CoroutineManager.StopACoroutine(visualizeCoroutine);
                    }
                }

                // Same start and stop pattern as above, drawing each NPC's AI state gizmos.
                if (!npcStateGizmos)
                {
                    if (ImGuiNET.ImGui.Button("Visualize NPC AI State"))
                    {
                        npcStateGizmos = true;
                        visualizeAICoroutine = CoroutineManager.RunFrameLoopCoroutine(NPCAIVisualizer);
                    }
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("STOP Visualize NPC AI State"))
                    {
                        npcStateGizmos = false;
                        CoroutineManager.StopACoroutine(visualizeAICoroutine);
                    }
                }
                if (!NPCRandomSpawner.EnableDebugVisual)
                {
                    if (ImGuiNET.ImGui.Button("Visualize Random Spawning NPCs"))
                        NPCRandomSpawner.EnableDebugVisual = true;
                }
                else
                {
                    if (NPCSpawnVolume.EnableDebugVisual && ImGuiNET.ImGui.Button("STOP Visualize Random Spawning NPCs"))
                        NPCRandomSpawner.EnableDebugVisual = false;
                }
                #endregion
                // The label is computed from the current flag, and clicking inverts it.
                if (ImGuiNET.ImGui.Button(WorldStreamer.instance.DebugDisableStreaming ? "Enable World Streaming" : "Disable World Streaming"))
                {
                    WorldStreamer.instance.DebugDisableStreaming = !WorldStreamer.instance.DebugDisableStreaming;
                }

                if (ImGuiNET.ImGui.Button("Toggle Dialog Debug Text"))
                {
                    ChoiceCheck.disableDebugSuffix = !ChoiceCheck.disableDebugSuffix;
                }
                // Forces entry on every non-null cell in the loaded map's connected-locations set,
                // which marks them as discovered.
                if (ImGuiNET.ImGui.Button("Mark All Connected Cells Discovered"))
                {
                    foreach (var cell in WorldManager.instance.loadedMap.mapSettings.showConnectedLocations.cells)
                    {
                        if (cell != null)
                            CellEntryManager.Instance.ForceCellEntered(cell);
                    }
                }
                // Forces entry on every location of the loaded map.
                if (ImGuiNET.ImGui.Button("Mark All Maps Locations Discovered"))
                {
                    foreach (var locaction in WorldManager.instance.loadedMap.locations)
                    {
                        MapLocationEntryManager.Instance.ForceLocationEntered(WorldManager.instance.loadedMap, locaction);
                    }
                }

                if (ImGuiNET.ImGui.Button("Test Popup"))
                {
                    ImGuiNET.ImGui.OpenPopup("Test");
                    if (ImGuiNET.ImGui.BeginPopupModal("Delete?"))
                    {
                        if (ImGuiNET.ImGui.Button("Close"))
                        {
                            ImGuiNET.ImGui.CloseCurrentPopup();
                        }
                        ImGuiNET.ImGui.EndPopup();
                    }

                }

                if (ImGuiNET.ImGui.Button("Test IMGUI"))
                {
                    ImGuiNET.ImGui.ShowDemoWindow();
                }
                #region Achievements
                // Unindent then Indent resets the indent level so each subsection starts at the
                // same depth.
                ImGuiNET.ImGui.Unindent();
                ImGuiNET.ImGui.Indent();
                ImGuiNET.ImGui.Text("Steam");
                if (ImGuiNET.ImGui.Button("Add 1 to Stat [test]"))
                {
                    // Passes 1f for the stat named "test".
                    Achievements.SetStat("test", 1f);
                }
                if (ImGuiNET.ImGui.Button("Trigger [ESCAPED_STARTING_DUNGEON] achievement"))
                {
                    Achievements.TriggerAchievement("ESCAPED_STARTING_DUNGEON");
                }
                if (ImGuiNET.ImGui.Button("Wipe Achievements"))
                {
                    Achievements.WipeAchievements(true);
                }

                #endregion
                #region Items
                ImGuiNET.ImGui.Unindent();
                ImGuiNET.ImGui.Indent();
                ImGuiNET.ImGui.Text("Items");
                // Each button adds the given count of every itemDataList entry that passes the
                // type filter.
                if (ImGuiNET.ImGui.Button("Add 1 of each Melee Item"))
                {
                    AddItemsToPlayer(1, (item) => item is MeleeItemData);
                }
                if (ImGuiNET.ImGui.Button("Add 1 of each Bow"))
                {
                    AddItemsToPlayer(1, (item) => item is BowItemData);
                }
                if (ImGuiNET.ImGui.Button("Add 20 of each Arrow"))
                {
                    AddItemsToPlayer(20, (item) => item is ArrowItemData);
                }
                if (ImGuiNET.ImGui.Button("Add 20 of each Consumable"))
                {
                    AddItemsToPlayer(20, (item) => item is ConsumableItemData);
                }
                if (ImGuiNET.ImGui.Button("Add 1 of each Armor"))
                {
                    AddItemsToPlayer(1, (item) => item is ArmorItemData);
                }
                if (ImGuiNET.ImGui.Button("Add 10 of each Lockpick"))
                {
                    AddItemsToPlayer(10, (item) => item is LockpickItemData);
                }
                if (ImGuiNET.ImGui.Button("Add 1 of each Spell Slate"))
                {
                    // Slates and scrolls share a type and are told apart by the isSpellScroll
                    // flag.
                    AddItemsToPlayer(1, (item) => item is SlateSpellItemData spell && spell.isSpellScroll.Get() == false);
                }
                if (ImGuiNET.ImGui.Button("Add 20 of each Spell Scroll"))
                {
                    AddItemsToPlayer(20, (item) => item is SlateSpellItemData spell && spell.isSpellScroll.Get() == true);
                }
                if (ImGuiNET.ImGui.Button("Add 1 of each Level 1 Spell Slate"))
                {
                    // Restricts to items whose spell data reports level 1.
                    AddItemsToPlayer(1, (item) => item is SlateSpellItemData spell && spell.isSpellScroll.Get() == false && spell.spellData.Get().level == 1);
                }
                if (ImGuiNET.ImGui.Button("Add 20 of each Level 1Spell Scroll"))
                {
                    AddItemsToPlayer(20, (item) => item is SlateSpellItemData spell && spell.isSpellScroll.Get() == true && spell.spellData.Get().level == 1);
                }
                if (ImGuiNET.ImGui.Button("Add 20 of each Potion"))
                {
                    // Drinkable and throwing potions share ThrowingPotionData and are split by
                    // isDrinkingPotion.
                    AddItemsToPlayer(20, (item) => item is ThrowingPotionData spell && spell.isDrinkingPotion.Get() == true);
                }
                if (ImGuiNET.ImGui.Button("Add 20 of each Throwing Potion"))
                {
                    AddItemsToPlayer(20, (item) => item is ThrowingPotionData spell && spell.isDrinkingPotion.Get() == false);
                }
                #endregion
                #region Misc
                ImGuiNET.ImGui.Unindent();
                ImGuiNET.ImGui.Indent();
                ImGuiNET.ImGui.Text("Misc");
                if (ImGuiNET.ImGui.Button("Refresh Avatars"))
                {
                    AvatarRefresh();
                }
                if (ImGuiNET.ImGui.Button("Set Target Framerate to unlimited"))
                {
                    // In Unity, -1 makes the target frame rate the platform default, which is
                    // uncapped on desktop.
                    Application.targetFrameRate = -1;
                }
                if (ImGuiNET.ImGui.Button("Set Target Framerate to 60"))
                {
                    Application.targetFrameRate = 60;
                }
                if (ImGuiNET.ImGui.Button("Set Target Framerate to 30"))
                {
                    Application.targetFrameRate = 30;
                }
                if (ImGuiNET.ImGui.Button("Set Target Framerate to 20"))
                {
                    Application.targetFrameRate = 20;
                }
                if (ImGuiNET.ImGui.Button("Set Target Framerate to 10"))
                {
                    Application.targetFrameRate = 10;
                }
                if (ImGuiNET.ImGui.Button("Set Target Framerate to 5"))
                {
                    Application.targetFrameRate = 5;
                }
                if (ImGuiNET.ImGui.Button("Add all Traits to Player"))
                {
                    // Adds the id of every trait in the master data, with no check for traits the
                    // player already has.
                    foreach (var trait in GarratoMasterData.Instance.allTraits)
                    {
                        PlayerCharacter.instance.Stats.traits.Add(trait.id);
                    }
                }
                // The field is defined below Draw; it records the state because the collider
                // itself is not read back.
                if (playerCollisionOff)
                {
                    if (ImGuiNET.ImGui.Button("ENABLE Player Collisions"))
                    {
                        playerCollisionOff = false;
                        // Only the first Collider found on the player object is toggled.
                        PlayerCharacter.instance.GetComponent<Collider>().enabled = true;
                    }
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("DISABLE Player Collisions"))
                    {
                        playerCollisionOff = true;
                        PlayerCharacter.instance.GetComponent<Collider>().enabled = false;
                    }
                }

                if (ImGuiNET.ImGui.Button("Recalculate ALL Character's items"))
                {
                    // Passes true here, unlike the NPC tools, which pass false to GetCharacters.
                    var chars = CharacterManager.Instance.GetCharacters(true);
                    foreach (var c in chars)
                    {
                        foreach (var i in c.Inventory.Items)
                        {
                            // Only equippable items have stats to recalculate; other items are
                            // skipped.
                            if (i is EquipItem ei)
                            {
                                ei.CalculateStats();
                            }
                        }
                    }
                }

                if (ImGuiNET.ImGui.Button("Recalculate ALL Character Stats"))
                {
                    var chars = CharacterManager.Instance.GetCharacters(true);
                    foreach (var c in chars)
                    {
                        // Re-applies the character's current level as its initial level so its
                        // level-based stats are derived again.
                        c.Stats.DebugModifyInitialLevel(c.Stats.Level);
                    }
                }
                if (DialogUI.debugDisableConditions)
                {
                    if (ImGuiNET.ImGui.Button("Enable Dialog Conditions"))
                        DialogUI.debugDisableConditions = false;
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("Disable Dialog Conditions"))
                        DialogUI.debugDisableConditions = true;
                }

                // Timescale freezing goes through the game instance and is separate from the
                // world-time freeze in the Time section.
                if (GarratoGame.instance.forceNoTimescale)
                {
                    if (ImGuiNET.ImGui.Button("Unfreeze Timescale"))
                        GarratoGame.instance.ForceNoTimescale(false);
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("Freeze Timescale"))
                        GarratoGame.instance.ForceNoTimescale(true);
                }

                if (Cinematics.DebugCinematicMode)
                {
                    if (ImGuiNET.ImGui.Button("Disable Cinematic Mode"))
                        Cinematics.DebugCinematicMode = false;
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("Enable Cinematic Mode"))
                        Cinematics.DebugCinematicMode = true;
                }

                if (AmbienceManager.Instance.disableLighting)
                {
                    if (ImGuiNET.ImGui.Button("Enable Ambient Lighting"))
                        AmbienceManager.Instance.disableLighting = false;
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("Disable Ambient Lighting"))
                        AmbienceManager.Instance.disableLighting = true;
                }

                if (GarratoGame.instance.disablePlayerCreation)
                {
                    if (ImGuiNET.ImGui.Button("Enable Player Creation Menu"))
                        GarratoGame.instance.disablePlayerCreation = false;
                }
                else
                {
                    if (ImGuiNET.ImGui.Button("Disable Player Creation Menu"))
                        GarratoGame.instance.disablePlayerCreation = true;
                }

                if (ImGuiNET.ImGui.Button("Clear Tutorial Messages"))
                {
                    TutorialInfoUI.ClearTutorialSeenValues();
                }

                if (ImGuiNET.ImGui.Button("Level Up"))
                {
                    PlayerCharacter.instance.Stats.LevelUp();
                }

                if (ImGuiNET.ImGui.Button("Log Lookup Table"))
                {
                    // Builds one "key : value" line per lookup-table entry and writes them as a
                    // single log message.
                    string log = "Lookup Table:\n";
                    foreach (var asset in BuiltLookupTable.Instance.GetAssets())
                    {
                        log = log + asset.Key + " : " + asset.Value + "\n";
                    }
                    Debug.Log(log);
                }

                if (ImGuiNET.ImGui.TreeNode("Mockup Overlays"))
                {
                    // Passing true lets the search find the overlay even when its object is
                    // inactive.
                    var overlay = FindObjectOfType<MockupOverlayUI>(true);

                    string[] spriteNames = overlay.sprites.Select(s => s.name).ToArray();

                    // The combo index selects a sprite by name, and Apply uses the same index into
                    // overlay.sprites.
                    ImGuiNET.ImGui.Combo("", ref selectedMockup, spriteNames, spriteNames.Length);

                    if (ImGuiNET.ImGui.Button("Apply"))
                        overlay.SetSprite(overlay.sprites[selectedMockup]);

                    // Passing null removes the current overlay sprite.
                    if (ImGuiNET.ImGui.Button("Clear"))
                        overlay.SetSprite(null);

                    ImGuiNET.ImGui.TreePop();
                }

                #endregion
                ImGuiNET.ImGui.Unindent();
                ImGuiNET.ImGui.TreePop();
            }
            #endregion


            #region Inspector Target Info
            // Shown only while the player is looking at a dead body.
            var body = PlayerCharacter.instance.PlayerLookat.currentLookAt as DeadBodyContainer;
            if (body != null)
            {
                ImGuiNET.ImGui.Text("Dead Body");
                ImGuiNET.ImGui.Indent();
                if (ImGuiNET.ImGui.Button("Revive"))
                {
                    // Calls Revive with true and false.
                    body.Revive(true, false);
                }
                if (ImGuiNET.ImGui.Button("Destroy"))
                {
                    Destroy(body.gameObject);
                }
                if (ImGuiNET.ImGui.TreeNode("Avatar"))
                {
                    ImGuiNET.ImGui.Text("Face Assets");
                    // Lists the names of the body's face assets and the full names of its equipped
                    // items.
                    foreach (var faceAsset in body.avatar.AvatarOwner.CharacterLooks.GetAssets())
                    {
                        ImGuiNET.ImGui.Text(faceAsset.asset.name);
                    }
                    ImGuiNET.ImGui.Text("Equipped Items");
                    foreach (var faceAsset in body.avatar.AvatarOwner.EquippedSlots.GetAllItems())
                    {
                        ImGuiNET.ImGui.Text(faceAsset.GetFullItemName());
                    }
                    ImGuiNET.ImGui.TreePop();
                }

                ImGuiNET.ImGui.Unindent();
            }

            #endregion


            #region Teleport to Location
            ImGuiNET.ImGui.Text("Teleport To Location");
            ImGuiNET.ImGui.Indent();
            // Each SearchableCombo gets a distinct identifier (0 to 3) so the search fields' ImGui
            // IDs do not collide.
            SearchableCombo("Location", locationNameList, 0, ref selectedLocation, ref locationSearch);

            if (ImGuiNET.ImGui.Button("Teleport"))
            {
                // For maps without a terrain cells prefab, the nearest cell to the target is
                // looked up and checked for portal records.
                var map = locationDataList[selectedLocation].map;
                if (map.terrainCellsPrefab == null)
                {
                    var cell = map.GetClosestCellByGlobalPosition(locationDataList[selectedLocation].position, false);
                    if (cell != null)
                    {
                        var portalRecords = cell.recordTable.RecordTable.GetRecords(typeof(PortalRecord));
                        if (portalRecords.Count > 0)
                        {
                            var portal = portalRecords[0];
                            portal.GetPosition();
                        }
                    }
                }
                // The teleport is handed to the debug screen, which performs it later with the
                // stored position and map.
                DearDebuggingScreenUI.DelayTeleport(locationDataList[selectedLocation].position, locationDataList[selectedLocation].map);
            }
            ImGuiNET.ImGui.Unindent();
            #endregion


            #region Spawn NPC
            ImGuiNET.ImGui.Text("Spawn NPC");
            ImGuiNET.ImGui.Indent();
            SearchableCombo("Character", characterDataNameList, 1, ref selectedCharacterData, ref characterSearch);
            ImGuiNET.ImGui.InputInt("Level", ref characterLevel);
            if (ImGuiNET.ImGui.Button("Spawn Character"))
            {
                // Spawns two units in front of the active camera.
                Vector3 pos = CameraManager.CurrentCamera.transform.position + CameraManager.CurrentCamera.transform.forward * 2;
                // The bounds check matters because characterDataList is empty in the editor.
                if (selectedCharacterData < characterDataList.Length)
                    NPCSpawningUtility.SpawnNPC(characterDataList[selectedCharacterData], new CharacterInstanceData(), pos, new LevelValue(characterLevel));
            }
            ImGuiNET.ImGui.Unindent();
            #endregion

            #region Spawn Item
            ImGuiNET.ImGui.Text("Spawn Item");
            ImGuiNET.ImGui.Indent();
            SearchableCombo("Item", allItemDataNameList, 2, ref selectedItemData, ref itemSearch);



            // The check comes after Button, so the button is still drawn, but a click does nothing
            // when the index is past the end of the list.
            if (ImGuiNET.ImGui.Button("Spawn Pickup") && selectedItemData < allItemDataList.Length)
            {
                Vector3 pos = CameraManager.CurrentCamera.transform.position + CameraManager.CurrentCamera.transform.forward * 2;
                var pickup = BaseItem.SpawnPickupItem(ItemData.CreateItemInstance(allItemDataList[selectedItemData]));
                pickup.transform.position = pos;
            }

            // The Give button appears only while the player is looking at an NPC.
            var character = PlayerCharacter.instance.PlayerLookat.currentLookAt as NonPlayerCharacter;

            ImGuiNET.ImGui.InputInt("Count", ref spawnItemCount);
            if (character != null)
            {
                if (ImGuiNET.ImGui.Button("Give to " + character.characterData.CharName) && selectedItemData < allItemDataList.Length)
                {
                    // Takes the first instance returned by AddItemData; if it is equippable, the
                    // NPC's AI equips it immediately.
                    var equipItem = character.Inventory.AddItemData(allItemDataList[selectedItemData], spawnItemCount, false, true)[0] as EquipItem;
                    if (equipItem != null)
                        character.AIEquipItem(equipItem, false);
                }
            }
            if (ImGuiNET.ImGui.Button("Add to Inventory") && selectedItemData < allItemDataList.Length)
            {
                PlayerCharacter.instance.Inventory.AddItemData(allItemDataList[selectedItemData], spawnItemCount, false, true);
            }
            ImGuiNET.ImGui.Unindent();
            #endregion


            #region Change player presets
            ImGuiNET.ImGui.Text("Player Preset");
            ImGuiNET.ImGui.Indent();
            SearchableCombo("Player Preset", playerPresetNames, 3, ref selectedPreset, ref presetSearch);

            var player = PlayerCharacter.instance;
            if (ImGuiNET.ImGui.Button("Switch To"))
            {
                // Copies the preset's attributes, recomputes stats at the player's current level,
                // forces the preset race, re-creates the looks for that race with a random face
                // (forcedFaceIndex -1), and schedules a clothing refresh. The race is overridden
                // before the looks are re-initialised so both use the same race.
                var preset = playerPresets[selectedPreset];
                player.characterData.startingAttributes.Set(preset.startingAttributes.Value);
                player.Stats.DebugModifyInitialLevel(player.Stats.Level);
                player.characterData.ForceOverrideRace(preset.Race);
                player.characterInstanceData.looks.Init(preset.Race);
                player.characterInstanceData.looks.forcedFaceIndex = -1;
                player.characterInstanceData.looks.CreateRandomState();
                player.avatar.ScheduleRefreshClothing();
            }
            if (ImGuiNET.ImGui.Button("Switch To + Inventory"))
            {
                var preset = playerPresets[selectedPreset];
                player.characterData.startingAttributes.Set(preset.startingAttributes.Value);
                player.Stats.DebugModifyInitialLevel(player.Stats.Level);
                player.characterData.ForceOverrideRace(preset.Race);
                player.characterInstanceData.looks.Init(preset.Race);
                player.characterInstanceData.looks.forcedFaceIndex = -1;
                player.characterInstanceData.looks.CreateRandomState();
                player.avatar.ScheduleRefreshClothing();
                // The stacks are copied first because RemoveItemData changes the inventory during
                // the loop; items whose AllowRemoval returns false are kept.
                foreach (var item in new List<ItemStack>(player.Inventory.Stacks))
                {
                    if(item.Item.AllowRemoval())
                        player.Inventory.RemoveItemData(item.Item.itemData, item.Count, false, true);
                }
                // Generates the preset's starting items at the player's current level, then equips
                // from the new inventory.
                player.Inventory.AddItems(preset.GenerateItemList(player.Stats.Level, player.characterInstanceData, true), false, true);
                player.AutoEquipInventory();
            }
            ImGuiNET.ImGui.Unindent();
            #endregion

            #region player races
            ImGuiNET.ImGui.Text("Change Player Race:");
            // Choices are the flat four-per-list array built in ScanScriptableObjects.
            ImGuiNET.ImGui.Combo("Race", ref selectedRace, playerRaceNames, playerRaceNames.Length);
            if (ImGuiNET.ImGui.Button("Apply Race"))
            {
                // An empty race slot logs an error and returns from Draw before anything is
                // changed.
                if (playerRaces[selectedRace] == null)
                {
                    Debug.LogError("Race does not exist");
                    return;
                }
                player.characterData.ForceOverrideRace(playerRaces[selectedRace]);
                player.characterInstanceData.looks.Init(playerRaces[selectedRace]);
                player.characterInstanceData.looks.forcedFaceIndex = -1;
                player.characterInstanceData.looks.CreateRandomState();
                player.avatar.ScheduleRefreshClothing();
            }
            #endregion
        }

        /// <summary>
        /// Walks itemDataList and adds count of each item that the filter accepts to the player's
        /// inventory.
        /// </summary>
        void AddItemsToPlayer(int count, Func<ItemData, bool> filter)
        {
            foreach (var item in itemDataList)
            {
                if (filter(item))
                {
                    PlayerCharacter.instance.Inventory.AddItemData(item, count, true, true);
                }
            }
        }

        /// <summary>
        /// Runs every frame while visualisation is on: draws a green ring of radius 1 and a name
        /// label at each character, skipping null entries.
        /// </summary>
        void NPCVisualizer()
        {

            foreach (var item in WorldSingleton<CharacterManager>.Instance.GetCharacters(false))
            {
                if (item == null)
                    continue;
                var text = item.characterData.CharName;
                // Level and health are added only for characters within 30 units of the camera, or
                // for every character while Left Shift is held.
                if (Vector3.Distance(CameraManager.CurrentCamera.transform.position, item.transform.position) < 30 || UnityEngine.Input.GetKey(KeyCode.LeftShift))
                {
                    text += "\nLevel:" + item.Stats.Level.ToString() + "\nHealth:" + (Mathf.RoundToInt(item.Stats.health.Value * 10) / 10).ToString() + "/" + (Mathf.RoundToInt(item.Stats.health.MaximumValue.Value * 10) / 10).ToString();
                }
                Drawing.Draw.ingame.CircleXZ(item.transform.position, 1, Color.green);
                Drawing.Draw.ingame.Label2D(item.transform.position, text, Color.green);
            }
        }

        /// <summary>
        /// Only NonPlayerCharacter instances have an AI controller to draw; other characters are
        /// skipped.
        /// </summary>
        void NPCAIVisualizer()
        {

            foreach (var item in WorldSingleton<CharacterManager>.Instance.GetCharacters(false))
            {
                if (item is NonPlayerCharacter npc)
                    npc.aiController.DrawStateGizmos();
            }
        }

        bool playerCollisionOff = false;

        /// <summary>
        /// Draws a search box and a combo over the items that match it, and stores the choice as an
        /// index into the full list. With a blank search the full list is shown and the index
        /// passes through unchanged. Otherwise the filter is a case-sensitive substring match.
        /// Example: items [Ann, Bob, Abe], selected 2 and search "A": one match comes before i = 2,
        /// so resultIndex is 1, which is Abe's place in [Ann, Abe].
        /// </summary>
        void SearchableCombo(string label, List<string> items, int identifier, ref int selected, ref string search)
        {
            // The ## suffix keeps the visible label "Search" while giving each box its own ID;
            // input is capped at 1000 characters.
            ImGuiNET.ImGui.InputText("Search##" + identifier, ref search, 1000);
            List<string> searchResults = new List<string>();
            int resultIndex = 0;

            if (Sirenix.Utilities.StringExtensions.IsNullOrWhitespace(search))
            {
                searchResults = new List<string>(items);
                resultIndex = selected;
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Records how many matches come before the selected item; that count is its
                    // position in the filtered list if it matches.
                    if (i == selected)
                    {
                        resultIndex = searchResults.Count;
                    }
                    if (items[i].Contains(search))
                    {
                        searchResults.Add(items[i]);
                    }
                }
            }
            ImGuiNET.ImGui.Combo(label, ref resultIndex, searchResults.ToArray(), searchResults.Count);
            // Guards against an empty result list, for example when nothing matches. The chosen
            // name is mapped back with IndexOf, so duplicate names resolve to their first
            // occurrence.
            if (searchResults.Count > resultIndex)
            {
                if (items.Contains(searchResults[resultIndex]))
                    selected = items.IndexOf(searchResults[resultIndex]);
            }
        }

        /// <summary>
        /// Schedules clothing and skinned-mesh refreshes on every avatar in the scene, then
        /// recalculates bone morphs on every morph component.
        /// </summary>
        void AvatarRefresh()
        {
            var avatars = FindObjectsOfType<CharacterAvatar>();
            foreach (var avatar in avatars)
            {
                avatar.ScheduleRefreshClothing();
                avatar.ScheduleRefreshSkinnedMeshes();
            }
            var npcIcons = FindObjectsOfType<AvatarBoneMorphComponent>();
            foreach (var icon in npcIcons)
            {
                icon.CalculateMorphs();
            }


        }

    }

}
