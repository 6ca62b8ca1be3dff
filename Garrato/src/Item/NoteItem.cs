/*
 * Lets a note be read in two ways: from its pickup's alternate "Read" interaction, or by selecting
 * it in the inventory. Both ways open the game UI's note-reading layer with this item and then
 * raise the static OnReadNote event. NoteContents and NoteSection are serializable shapes for
 * text, image and separator sections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    [ScanClassForReload]
    public class NoteItem : BaseItem
    {
        /// <summary>
        /// One static event shared by all notes; subscribers receive the note that was opened.
        /// </summary>
        [ClearOnReload] public static Action<NoteItem> OnReadNote;
        
        public NoteItemData itemData => (NoteItemData) m_itemData;

        [Serializable]
        public class NoteContents
        {
            public List<NoteSection> sections;
        }
        
        [Serializable]
        public class NoteSection
        {
            [TextArea(10, 10000)]
            public string textContent;
            public Sprite imageContent;
            public bool separator;
        }
        
        public override InteractionData GetAltPickupInteractionData(ItemPickup pickup, CharacterBase interactor)
        {
            var interactionData = new InteractionData
            {
                enabled = true,
                value = "Read",
                onInteract = (inter) =>
                {
                    GarratoGame.instance.gameUI.readNoteLayer.Open(this);
                    OnReadNote?.Invoke(this);
                }
            };

            return interactionData;
        }

        /// <summary>
        /// Opens the note and reports the selection as handled, whatever the mouse value.
        /// </summary>
        public override bool OnInventorySelect(int mouse)
        {
            GarratoGame.instance.gameUI.readNoteLayer.Open(this);
            OnReadNote?.Invoke(this);
            return true;
        }
    }
}
