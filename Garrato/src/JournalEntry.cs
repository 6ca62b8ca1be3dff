/*
 * A serializable record of one journal entry, holding quest and category ids, a title, body text
 * and its WorldDate, all set by the constructor.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace Garrato
{
    [Serializable]
    public class JournalEntry
    {
        public WorldDate date;
        public string questID;
        public string categoryID;
        public string title;
        public string content;

        public JournalEntry(string questID, string categoryID, string title, string content, WorldDate date)
        {
            this.questID = questID;
            this.categoryID = categoryID;
            this.title = title;
            this.content = content;
            this.date = date;
        }
    }
}
