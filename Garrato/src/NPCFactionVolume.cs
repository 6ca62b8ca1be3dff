/*
 * Adjusts a character's starting factions for this volume: ApplyToCharacterData reads the current
 * list, appends each add faction not already present, removes each remove faction, then writes the
 * list back through Set.
 */
using Garrato.RecordSystem;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato
{
    [RequireComponent(typeof(VolumeVisual))]
    [RequireComponent(typeof(VolumeReferenceComponent))]
    public class NPCFactionVolume : SerializedMonoBehaviour, VolumeVisual.IVolumeVisual, IStaticNPCAffectorVolume
    {
        public Color VolumeColor => Color.cyan;

        [SerializeField]
        private List<Faction> addFactions;
        [SerializeField]
        private List<Faction> removeFactions;

        public void ApplyToRecord(CharacterRecord characterRecord)
        {

        }

        public void ApplyToCharacterData(CharacterData data)
        {
            //Get and modify for remove
            List<Faction> factions = data.startingFactions.Get();
            foreach (Faction faction in addFactions)
            {
                if (!factions.Contains(faction))
                {
                    factions.Add(faction);
                }
            }
            // Removal runs after adding, so a faction listed in both ends up absent.
            foreach (Faction faction in removeFactions)
            {
                factions.Remove(faction);
            }
            data.startingFactions.Set(factions);
        }
    }
}
