/*
 * Wraps a serialized RecordReference and resolves it to a typed record on first access. The result
 * is kept until SetReference swaps in a new reference. A null lookup result is not kept, so the
 * lookup is retried on each access until it succeeds.
 */
using System;
using UnityEngine;

namespace Garrato.RecordSystem
{
    /// <summary>
    /// Record reference that keeps the looked up record
    /// </summary>
    [Serializable]
    public class CachedRecordReference<T> where T : Record
    {
        [SerializeField]
        private RecordReference recordReference;

        private T cachedRecord;

        public T Record
        {
            get
            {
                if (recordReference == null)
                    return default(T);

                if (cachedRecord == null)
                    cachedRecord = recordReference.GetRecord<T>();

                return cachedRecord;
            }
        }

        public CachedRecordReference()
        {
        }

        public CachedRecordReference(RecordReference recordReference)
        {
            SetReference(recordReference);
        }

        public RecordReference GetReference()
        {
            return recordReference;
        }

        public void SetReference(RecordReference recordReference)
        {
            this.recordReference = recordReference;
            // Clearing the cached record makes the next Record access resolve the new reference.
            cachedRecord = default(T);
        }
    }
}
