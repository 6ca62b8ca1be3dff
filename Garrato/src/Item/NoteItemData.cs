using System;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Item data for NoteItem types. These are items that bring up the "Note" screen when collected
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Item/Note")]
    [Serializable]
    public class NoteItemData : ItemData
    {
        /// <summary>
        /// noteContents holds the text shown on the note screen, and notePrefab is the visual used
        /// for it.
        /// </summary>
        public Parameter<NoteItem.NoteContents> noteContents = new Parameter<NoteItem.NoteContents>();
        public Parameter<GameObject> notePrefab = new Parameter<GameObject>();

        /// <summary>
        /// Note assets create NoteItem instances.
        /// </summary>
        public override Type GetItemType()
        {
            return typeof(NoteItem);
        }
    }
}
