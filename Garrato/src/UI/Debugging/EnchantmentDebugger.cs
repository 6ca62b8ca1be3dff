/*
 * Adds an "Enchant" tab at slot 5 of the debugger that applies a chosen enchantment asset to the
 * player's inventory stack matching an equipped item. Enchantment assets are read once in Start,
 * while the equipped item list is rebuilt on every OnEnable, so the combo indexes refer to that
 * snapshot. Draw shows both combos and a level field, and keeps a status line until the selection
 * changes.
 */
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

    /// <summary>
    /// Status text from the last Enchant press; null hides it.
    /// </summary>
    string info;

    void Start()
    {
        tab = new DearDebuggingScreenUI.DearDebuggingTab("Enchant", Draw);
        // Index 5 fixes this tab's slot; RegisterTab pads earlier slots with nulls if fewer tabs
        // exist.
        DearDebuggingScreenUI.RegisterTab(tab, 5);

        ScanScriptableObjects();
    }

    private void OnEnable()
    {
        ScanEquippedItems();
    }

    void ScanEquippedItems()
    {
        equippedItemList = PlayerCharacter.instance.equippedItems.GetAllItems().ToArray();
        equippedItemDataList = new string[equippedItemList.Length];

        // Names are built in the same order as equippedItemList, so a combo index selects the
        // matching item.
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

        // The two arrays are parallel: index i of the name list labels enchantmentDataList[i].
        enchantmentDataList = _enchantmentDataList.ToArray();
        enchantmentDataNameList = _enchantDataNameList.ToArray();
    }

    private void OnDestroy()
    {
        DearDebuggingScreenUI.UnregisterTab(tab);
    }

    void Draw(bool lostFocus)
    {
        ImGui.Text("Enchant Item");
        ImGui.Indent();
        int oldSelectedItem = selectedItem;
        int oldSelectedEnchantmentData = selectedEnchantmentData;

        ImGui.Combo("Item", ref selectedItem, equippedItemDataList, equippedItemDataList.Length);

        ImGui.Text("Add Enchantment");
        ImGui.Indent();
        ImGui.Combo("Enchantment", ref selectedEnchantmentData, enchantmentDataNameList, enchantmentDataNameList.Length);
        ImGui.InputInt("Level", ref addEnchantmentLevel);

        // Clears the previous result once either combo changes, so a message never describes a
        // different selection.
        if(oldSelectedItem != selectedItem || oldSelectedEnchantmentData != selectedEnchantmentData)
        {
            info = null;
        }

        if (ImGui.Button("Enchant Item"))
        {
            EquipItem item = equippedItemList[selectedItem];

            if(!enchantmentDataList[selectedEnchantmentData].SupportsItem(item))
            {

                info = "Selected Item Type does not support selected Enchantment";
            }
            else
            {
                // Enchants every item in the inventory stack sharing the selected item's data, not
                // just the equipped one, passing noSave: true on each call.
                foreach(var i in PlayerCharacter.instance.Inventory.GetStack(item.itemData).Items)
                {
                    // run this once per child to add seperate enchantments to each
                    ((EquipItem)i).AddEnchantment(enchantmentDataList[selectedEnchantmentData], addEnchantmentLevel, hidden: false, noSave: true);
                }
                // Example: a level of 3 shows as III after the enchantment name.
                info = "Enchanted Item Stack with " + enchantmentDataList[selectedEnchantmentData].enchantmentName + " " + RomanNumerals.ToRoman(addEnchantmentLevel);
            }
        }

        if (info != null)
        {
            ImGui.Text(info);
        }

        // The two Unindent calls balance the two Indent calls above.
        ImGui.Unindent();

        ImGui.Unindent();
    }
}
}
