/*
 * Rebuilds the journal list each time the UI is enabled. Previously spawned rows go back to the
 * pool, then one pooled row per quest manager journal entry is parented under entryList and
 * initialised, in list order.
 */
using System.Collections.Generic;
using Garrato.Questing;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.UI
{
    public class JournalUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject entryPrefab;

        [SerializeField]
        private GameObject entryList;

        private List<GameObject> spawnedEntries;

        private void OnEnable()
        {
            ClearPool();

            // ClearPool already leaves a fresh list after releasing, so this covers only the first
            // enable, when there is nothing to release.
            if (spawnedEntries == null)
                spawnedEntries = new List<GameObject>();

            BuildEntryList(QuestManager.Instance.journalEntries);
        }

        void BuildEntryList(List<JournalEntry> entries)
        {
            foreach (var entry in entries)
            {
                var obj = (GameObject)PoolManager.CreateObject(entryPrefab);
                obj.transform.SetParent(entryList.transform);
                obj.SetActive(true);
                obj.GetComponent<JournalEntryUI>().Init(entry);
                spawnedEntries.Add(obj);
            }
        }

        void ClearPool()
        {
            if (spawnedEntries == null)
                return;

            foreach (var spawned in spawnedEntries)
                PoolManager.ReleaseObject(spawned);

            // Replacing the list means the released objects are not released again on the next
            // clear.
            spawnedEntries = new List<GameObject>();
        }
    }
}
