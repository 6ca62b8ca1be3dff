/*
 * Spawns and despawns the auto-spawning instance records of a cell's record table as the cell's
 * scene loads or unloads. Loading runs as a coroutine: it waits five frames, spawns records
 * subtable by subtable, pauses for each record's requested frame count, then invokes the
 * completion callback. Unloading stops that coroutine and despawns the same set of records.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garrato.Utility;
using System;

namespace Garrato.RecordSystem
{
    [System.Serializable]
    public class CellRecordTableAsset : RecordTableAsset<InstanceRecord>
    {
        private Coroutine loadingCoroutine;

        /// <summary>
        /// onComplete runs only if the coroutine finishes, so stopping it from OnCellUnloadScene
        /// skips the callback.
        /// </summary>
        private IEnumerator LoadTask(SaveReason reason, Action onComplete)
        {
            // Wait for world to initialize
            for (int i = 0; i < 5; i++)
                yield return null;

            foreach (SubRecordTable<InstanceRecord> subtable in RecordTable.GetAllSubTables())
            {
                // Iterates a copy, so the subtable's record dictionary can change during a spawn
                // or during the frame waits without breaking the enumeration.
                Dictionary<string, InstanceRecord> copied = new Dictionary<string, InstanceRecord>(subtable.GetRecords());
                foreach (KeyValuePair<string, InstanceRecord> pair in copied)
                {
                    if(pair.Value.EnableAutoSpawning())
                    {
                        pair.Value.Spawn(reason);

                        // A record returning 3 makes the coroutine yield three frames before the
                        // next record spawns. A negative value skips the wait.
                        if(pair.Value.SpawnWaitFrames() != 0)
                        {
                            int frameToWait = pair.Value.SpawnWaitFrames();
                            while (frameToWait > 0)
                            {
                                frameToWait--;
                                yield return null;
                            }
                        }
                    }
                }
            }
            onComplete?.Invoke();
        }

        /// <summary>
        /// With no table or no subtables, the callback fires at once, inside this call.
        /// </summary>
        public void OnCellLoadScene(SaveReason reason, Action onComplete)
        {
            if(RecordTable == null 
                || RecordTable.GetAllSubTables() == null)
            {
                onComplete?.Invoke();
                return;
            }
            
            // loadingCoroutine is stored here so unloading can stop this task.
            loadingCoroutine = CoroutineManager.RunExternalCoroutine(LoadTask(reason, onComplete));
        }

        public void OnCellUnloadScene()
        {
            // Cell not set up in the editor
            if(RecordTable == null)
                return;

            if (RecordTable.GetAllSubTables() == null)
                return;

            // loadingCoroutine is not cleared after stopping. All auto-spawning records are then
            // despawned, including any the interrupted load had not reached.
            if (loadingCoroutine != null)
            {
                CoroutineManager.StopACoroutine(loadingCoroutine);
            }

            foreach (SubRecordTable<InstanceRecord> subtable in RecordTable.GetAllSubTables())
            {
                Dictionary<string, InstanceRecord> copied = new Dictionary<string, InstanceRecord>(subtable.GetRecords());
                foreach (KeyValuePair<string, InstanceRecord> pair in copied)
                {
                    if (pair.Value.EnableAutoSpawning())
                        pair.Value.Despawn();
                }
            }
        }
    }
}
