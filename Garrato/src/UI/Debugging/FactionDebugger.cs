/*
 * Registers a "Factions" tab with the debugging screen at priority 10, then caches every Faction
 * asset from BuiltLookupTable together with a name array of equal length, so index i in each
 * refers to the same faction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI.Debugging
{
public class FactionDebugger : MonoBehaviour
{
    DearDebuggingScreenUI.DearDebuggingTab tab;

    Faction[] factionArray;
    string[] factionNameArray;

    void Start()
    {
        tab = new DearDebuggingScreenUI.DearDebuggingTab("Factions", Draw);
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
            // The asset name fills the list, not the faction id.
            _factionNameList.Add(f.name);
        }

        factionArray = _factionList.ToArray();
        factionNameArray = _factionNameList.ToArray();
    }

    void Draw(bool lostFocus)
    {
    }
}
}
