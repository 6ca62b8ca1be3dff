using System;
using System.Collections;
using System.Collections.Generic;
using Garrato;
using Garrato.Sky;
using Garrato.UI;
using Garrato.Item;
using Garrato.Utility;
using UnityEngine;
using System.Linq;
using ImGuiNET.Unity;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using ImGuiNET;

namespace Garrato.UI.Debugging
{
public class EnchantmentDebugger : MonoBehaviour
{
    DearDebuggingScreenUI.DearDebuggingTab tab;
    EnchantmentData[] enchantmentDataList;
    string[] enchantmentDataNameList;
    int selectedEnchantmentData;

    int selectedItem;

    int addEnchantmentLevel = 1;

    EquipItem[] equippedItemList;
    string[] equippedItemDataList;

    EnchantmentInstance[] appliedEnchantmentList;
    string[] appliedEnchantmentNameList;

    string info;

    void Start()
    {
        // The tab registers at slot 5; RegisterTab pads the shared list with nulls up to that
        // index if fewer tabs exist yet.
        tab = new DearDebuggingScreenUI.DearDebuggingTab("Enchant", Draw);
        DearDebuggingScreenUI.RegisterTab(tab, 5);

        ScanScriptableObjects();
    }

    private void OnEnable()
    {
        // The equipped item list is rebuilt each time the component is enabled, so the item combo
        // reflects what was equipped at that moment, not live changes.
        ScanEquippedItems();
    }

    void ScanEquippedItems()
    {
        equippedItemList = PlayerCharacter.instance.equippedItems.GetAllItems().ToArray();
        equippedItemDataList = new string[equippedItemList.Length];

        for (int i = 0; i < equippedItemList.Length; i++)
        {
            equippedItemDataList[i] = equippedItemList[i].GetFullItemName();
        }
    }

    void ScanScriptableObjects()
    {
        List<EnchantmentData> _enchantmentDataList = new List<EnchantmentData>();
        List<string> _enchantDataNameList = new List<string>();

        _enchantmentDataList = BuiltLookupTable.GetAssetsOfType<EnchantmentData>();
        foreach (EnchantmentData ed in _enchantmentDataList)
        {
            _enchantDataNameList.Add(ed.name);
        }

        enchantmentDataList = _enchantmentDataList.ToArray();
        enchantmentDataNameList = _enchantDataNameList.ToArray();
    }

    private void OnDestroy()
    {
        // Unregistering removes the tab from the shared list so the overlay stops calling Draw on
        // a destroyed component.
        DearDebuggingScreenUI.UnregisterTab(tab);
    }

    void Draw(bool lostFocus)
    {
        ImGui.Text("Enchant Item");
        ImGui.Indent();
        // The old selections are kept so a change of item or enchantment in this frame can clear
        // the last result message.
        int oldSelectedItem = selectedItem;
        int oldSelectedEnchantmentData = selectedEnchantmentData;

        ImGui.Combo("Item", ref selectedItem, equippedItemDataList, equippedItemDataList.Length);

        ImGui.Text("Add Enchantment");
        ImGui.Indent();
        ImGui.Combo("Enchantment", ref selectedEnchantmentData, enchantmentDataNameList, enchantmentDataNameList.Length);
        ImGui.InputInt("Level", ref addEnchantmentLevel);

        if(oldSelectedItem != selectedItem || oldSelectedEnchantmentData != selectedEnchantmentData)
        {
            info = null;
        }

        if (ImGui.Button("Enchant Item"))
        {
            EquipItem item = equippedItemList[selectedItem];

            // Support is checked only against the selected item, but the enchantment is then
            // applied to every item in that item's inventory stack.
            if(!enchantmentDataList[selectedEnchantmentData].SupportsItem(item))
            {

                info = "Selected Item Type does not support selected Enchantment";
            }
            else
            {
                // The stack is looked up by the item's data, so every item sharing that data is
                // enchanted, not only the equipped one.
                foreach(var i in PlayerCharacter.instance.Inventory.GetStack(item.itemData).Items)
                {
                    // run this once per child to add seperate enchantments to each
                    ((EquipItem)i).AddEnchantment(enchantmentDataList[selectedEnchantmentData], addEnchantmentLevel, hidden: false, noSave: true);
                }
                // The level is shown as a Roman numeral, so a level of 3 reads as "III".
                info = "Enchanted Item Stack with " + enchantmentDataList[selectedEnchantmentData].enchantmentName + " " + RomanNumerals.ToRoman(addEnchantmentLevel);
            }
        }

        if (info != null)
        {
            ImGui.Text(info);
        }

        ImGui.Unindent();

        ImGui.Unindent();
    }
}

public class FactionDebugger : MonoBehaviour
{
    DearDebuggingScreenUI.DearDebuggingTab tab;

    Faction[] factionArray;
    string[] factionNameArray;

    void Start()
    {
        tab = new DearDebuggingScreenUI.DearDebuggingTab("Factions", Draw);
        // Registers at slot 10, after the Enchant tab at 5, padding with nulls as needed.
        DearDebuggingScreenUI.RegisterTab(tab, 10);

        ScanFactions();
    }

    void ScanFactions()
    {
        List<Faction> _factionList = new List<Faction>();
        List<string> _factionNameList = new List<string>();

        _factionList = BuiltLookupTable.GetAssetsOfType<Faction>();
        foreach (Faction f in _factionList)
        {
            _factionNameList.Add(f.name);
        }

        factionArray = _factionList.ToArray();
        factionNameArray = _factionNameList.ToArray();
    }

    void Draw(bool lostFocus)
    {
    }
}

public class GeneralDebugger : MonoBehaviour
{
    DearDebuggingScreenUI.DearDebuggingTab tab;

    // Start is called before the first frame update
    void Start()
    {
        tab = new DearDebuggingScreenUI.DearDebuggingTab("General", Draw);
        // -1 appends, so this tab lands after any slotted tabs already registered and can shift
        // with registration order.
        DearDebuggingScreenUI.RegisterTab(tab, -1);
    }

    void Draw(bool lostFocus)
    {
        DrawBasicInfo();
        DrawWorldInfo();
        DrawWeatherInfo();
        DrawSoundManagerInfo();
        DrawMusicInfo();
        DrawLightInfo();
        DrawPlayerInfo();
        DrawAIInfo();
    }

    void DrawAIInfo()
    {
        // Without an active pathfinder there is nothing to report, so this section is skipped.
        if(AstarPath.active == null) return;
        ImGui.Text("Nav Work Item in Progress: " + AstarPath.active.IsAnyWorkItemInProgress.ToString());
        ImGui.Text("Nav Thread Count: " + AstarPath.active.threadCount.ToString());
    }

    void DrawBasicInfo()
    {
        if(PlayerCharacter.instance != null)
        {
            ImGui.Text("Player Pos: " + PlayerCharacter.instance.Transform.position.ToString());
        }
        

        if(CameraManager.CurrentCamera != null)
        {
            ImGui.Text("Camera Pos: " + CameraManager.CurrentCamera.transform.position.ToString());
            ImGui.Text("Camera Occlusion Culling: " + CameraManager.CurrentCamera.useOcclusionCulling.ToString());
        }

        if(WorldSingleton<CharacterManager>.Instance != null )
        {
            ImGui.Text("# of Characters: " + WorldSingleton<CharacterManager>.Instance.CharacterCount().ToString());
        }
        
        
        

        if(TimeManager.Instance != null)
        {
            ImGui.Text("Time: " + TimeManager.Instance.GetTime().ToString());
            // The same time value is shown a second time cast to WorldTime, for the readable form.
            ImGui.Text((WorldTime)TimeManager.Instance.GetTime() + "");
        }

        
    }

    void DrawWorldInfo()
    {
        if(WorldManager.instance == null) return;

        ImGui.Text("World: " + WorldManager.instance.worldData.id);
        ImGui.Text("Map: " + WorldManager.instance.currentMap.id);
        ImGui.Text("Cell: " + WorldManager.instance.currentCell.id);
        ImGui.Text("# of Cells:" + WorldManager.instance.loadedCells.Count.ToString());
        ImGui.Text("# of Distant Cells: " + WorldManager.instance.distantCells.Count.ToString());
        // A missing region prints "NULL" instead of throwing.
        ImGui.Text("Region: " + (WorldManager.instance.regionManager.currentRegion?.name ?? "NULL"));
    }

    void DrawLightInfo()
    {
        // This scans the whole scene for lights on every frame the tab is drawn, and counts only
        // enabled ones.
        int _numOfActiveLights = FindObjectsOfType(typeof(Light)).Where( li => (li as Light).enabled).ToList().Count;
        ImGui.Text("Active Lights: " + _numOfActiveLights.ToString());
    }

    void DrawMusicInfo()
    {
        if(MusicManager.Instance == null) return;

        string songInfo;
        if(MusicManager.Instance.CurrentMusicClip != null)
        {
            songInfo = "Current Song:" + MusicManager.Instance.CurrentMusicClip.name;
        }
        else
        {
            songInfo = "Current Song: Silence";
        }

        if (ImGui.TreeNode(songInfo))
        {
            if(ImGui.Button("Next Song"))
            {
                MusicManager.Instance.CurrentMusicPlayer.PlayNextSong();
            }
            ImGui.TreePop();
        }
    }

    void DrawWeatherInfo()
    {
        if(WeatherManager.instance == null)
        {
            ImGui.Text("Weather: None");
            ImGui.Text("\nTemperature: None");
            return;
        }
            

        if(WeatherManager.instance.GetCurrentWeather() != null)
        {
            // While a transition is running, both the current and the target weather are shown.
            if(WeatherManager.instance.weatherTransitionEnabled)
            {
                ImGui.Text("Weather:" + WeatherManager.instance.GetCurrentWeather().weatherData.name + " to " + WeatherManager.instance.GetTransitioningWeather().weatherData.name);
            }
            else
            {
                ImGui.Text("Weather: " + WeatherManager.instance.GetCurrentWeather().weatherData.name);
            }
        }
        else
        {
            ImGui.Text("Weather: None");
        }

        ImGui.Text("Temperature: " + WeatherManager.instance.temperature.ToString());
    }
    void DrawSoundManagerInfo()
    {
        if(SoundManager.Instance != null )
        {
            ImGui.Text("Active Raltadex Audio: " + SoundManager.Instance.GetActiveCount().ToString());
            ImGui.Text("Pooled Raltadex Audio: " + SoundManager.Instance.GetPooledCount().ToString());
        }
    }
    void DrawPlayerInfo()
    {
        if(PlayerCharacter.instance == null) return;

        PlayerCharacter player = PlayerCharacter.instance;

        string text = "Player Factions: ";
        foreach (Faction faction in player.Relationships.Factions)
        {
            // Each id is followed by ", ", so the line keeps a trailing separator; with no
            // factions only the label is shown.
            text += faction.id + ", ";
        }
        
        ImGui.Text(text);
    }
}
}
