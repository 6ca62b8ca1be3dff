/*
 * Creates, loads and saves faction state as part of the scene save system. Init collects every
 * Faction asset from the lookup table, and each later lifecycle call then goes through that static
 * list only. The saved payload is a dictionary keyed by faction asset. A faction that is absent
 * from a loaded save gets fresh empty state.
 */
using Garrato;
using Garrato.RecordSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato
{
    [ScanClassForReload]
    public class FactionManager : WorldSingleton<FactionManager>, IComponentSaver
    {
        List<Faction> registeredStaticFactions = new List<Faction>();
        /// <summary>
        /// Runtime factions are kept free of duplicates, but the create, load and save steps below
        /// iterate only the static list.
        /// </summary>
        List<Faction> registeredRuntimeFactions = new List<Faction>();


        public void RegisterRuntimeFaction(Faction factionInstance)
        {
            if (!registeredRuntimeFactions.Contains(factionInstance))
            {
                registeredRuntimeFactions.Add(factionInstance);
            }
        }

        /// <summary>
        /// Must run before the state calls, because it fills the list they iterate.
        /// </summary>
        void IComponentSaver.Init()
        {
            registeredStaticFactions = new List<Faction>();
            foreach (var item in BuiltLookupTable.GetAssetsOfType<Faction>())
            {
                registeredStaticFactions.Add(item);
            }

        }

        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0;
        }

        void IComponentSaver.CreateState()
        {
            foreach (var faction in registeredStaticFactions)
            {
                faction.CreateState();
            }
        }

        /// <summary>
        /// Expects basicdata to be the dictionary written by SaveState.
        /// </summary>
        void IComponentSaver.LoadState(ComponentState state, SaveReason reason)
        {
            Dictionary<Faction, Faction.FactionState> data = (Dictionary<Faction, Faction.FactionState>)state.basicdata;

            foreach (var faction in registeredStaticFactions)
            {
                if (data.ContainsKey(faction))
                {
                    faction.LoadState(data[faction]);
                }
                else
                {
                    faction.CreateState();
                }
            }
        }

        ComponentState IComponentSaver.SaveState(SaveReason reason)
        {
            var state = new ComponentState();
            Dictionary<Faction, Faction.FactionState> data = new Dictionary<Faction, Faction.FactionState>();

            foreach (var faction in registeredStaticFactions)
            {
                data[faction] = faction.SaveState();
            }
            state.basicdata = data;

            return state;
        }
    }
}
