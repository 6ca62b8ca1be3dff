/*
 * An asset that holds journal entries keyed by string id, serialized through Odin because Unity
 * does not serialize dictionaries itself.
 */
using System.Collections.Generic;
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Quest/Journal Entry Asset")]
    public class JournalEntryAsset : SerializedScriptableObject
    {
        [OdinSerialize] Dictionary<string, JournalEntry> journalEntries;

        /// <summary>
        /// Returns null both when the dictionary was never filled and when the id is absent. A null
        /// id throws from ContainsKey.
        /// </summary>
        public JournalEntry GetJournalEntry(string id)
        {
            if(journalEntries == null)
            {
                return null;
            }

            if (journalEntries.ContainsKey(id))
            {
                return journalEntries[id];
            }

            return null;
        }
    }
}
