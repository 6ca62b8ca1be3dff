using System;
using System.Collections.Generic;
using Garrato.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    /// <summary>
    /// One row of the input options: the input's name and a button per key slot. Clicking a slot
    /// waits for the next key press and binds it there (Escape cancels, Backspace or Delete clears
    /// the slot). A key can be bound to one input only, so binding it takes it away from the other
    /// inputs in the shared list. Every change is announced with <see cref="OnRemapInputMessage"/>.
    /// </summary>
    public class InputEditUI : MonoBehaviour
    {
        /// <summary>
        /// Sent after any row changed the bindings; rows refresh and the options menu marks itself
        /// modified.
        /// </summary>
        public class OnRemapInputMessage : IMessage { }

        [Serializable]
        public class KeySlot
        {
            public Button button;
            public TMP_Text label;
        }

        [SerializeField]
        private TMP_Text inputName;
        [SerializeField]
        private List<KeySlot> keySlots = new List<KeySlot>();
        [SerializeField]
        private string unboundText = "-";
        [SerializeField]
        private string listeningText = "...";

        /// <summary>
        /// True while any row waits for a key, so other key handling can stay out of the way.
        /// </summary>
        public static bool IsListening => listeningRow != null;
        private static InputEditUI listeningRow;

        private static KeyCode[] allKeys;

        private InputMappingSetting mapping;
        private List<InputMappingSetting> allMappings;
        private int listeningSlot = -1;
        private int listenStartFrame;
        // One delegate instance, so the listener added in OnEnable is the one removed in OnDisable.
        private Action refreshAction;

        public InputMappingSetting Mapping => mapping;

        /// <summary>
        /// Shows and edits mapping; allMappings is the whole working list the row edits in place
        /// (it must contain mapping).
        /// </summary>
        public void Init(InputMappingSetting mapping, List<InputMappingSetting> allMappings)
        {
            this.mapping = mapping;
            this.allMappings = allMappings;

            for (int i = 0; i < keySlots.Count; i++)
            {
                int slot = i;
                if (keySlots[i].button != null)
                {
                    keySlots[i].button.onClick.RemoveAllListeners();
                    keySlots[i].button.onClick.AddListener(() => StartListening(slot));
                }
            }

            Refresh();
        }

        private void OnEnable()
        {
            if (refreshAction == null)
                refreshAction = Refresh;
            MessagingSystem.AddListener<OnRemapInputMessage>(refreshAction);
        }

        private void OnDisable()
        {
            MessagingSystem.RemoveListener<OnRemapInputMessage>(refreshAction);
            StopListening();
        }

        public void StartListening(int slot)
        {
            if (mapping == null || slot < 0 || slot >= keySlots.Count)
                return;

            if (listeningRow != null && listeningRow != this)
                listeningRow.StopListening();

            listeningRow = this;
            listeningSlot = slot;
            // The click that started listening must not be taken as the new key.
            listenStartFrame = Time.frameCount;
            Refresh();
        }

        public void StopListening()
        {
            if (listeningRow == this)
                listeningRow = null;
            listeningSlot = -1;
            if (mapping != null)
                Refresh();
        }

        private void Update()
        {
            if (listeningSlot < 0 || Time.frameCount == listenStartFrame || !Input.anyKeyDown)
                return;

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                StopListening();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
            {
                int slot = listeningSlot;
                StopListening();
                ClearKey(slot);
                return;
            }

            if (allKeys == null)
                allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

            foreach (KeyCode key in allKeys)
            {
                if (key != KeyCode.None && Input.GetKeyDown(key))
                {
                    int slot = listeningSlot;
                    StopListening();
                    SetKey(slot, key);
                    return;
                }
            }
        }

        /// <summary>
        /// Binds key to the slot, removing it from every other input and from this input's other
        /// slots.
        /// </summary>
        public void SetKey(int slot, KeyCode key)
        {
            if (mapping == null || slot < 0)
                return;

            if (allMappings != null)
            {
                foreach (InputMappingSetting other in allMappings)
                {
                    if (other != mapping && other.keyCodes != null)
                        other.keyCodes.RemoveAll(k => k == key);
                }
            }

            if (mapping.keyCodes == null)
                mapping.keyCodes = new List<KeyCode>();

            int existing = mapping.keyCodes.IndexOf(key);
            if (existing >= 0 && existing != slot)
            {
                mapping.keyCodes.RemoveAt(existing);
                if (existing < slot)
                    slot--;
            }

            if (slot < mapping.keyCodes.Count)
                mapping.keyCodes[slot] = key;
            else
                mapping.keyCodes.Add(key);

            MessagingSystem.SendMessage<OnRemapInputMessage>();
        }

        public void ClearKey(int slot)
        {
            if (mapping == null || mapping.keyCodes == null || slot < 0 || slot >= mapping.keyCodes.Count)
                return;

            mapping.keyCodes.RemoveAt(slot);
            MessagingSystem.SendMessage<OnRemapInputMessage>();
        }

        private void Refresh()
        {
            if (mapping == null || this == null)
                return;

            if (inputName != null)
            {
                InputMappingAsset.InputMapping defaults = InputMappingAsset.Instance != null
                    ? InputMappingAsset.Instance.GetInputMapping(mapping.inputID)
                    : null;
                inputName.text = defaults != null && !string.IsNullOrEmpty(defaults.displayName) ? defaults.displayName : mapping.inputID;
            }

            for (int i = 0; i < keySlots.Count; i++)
            {
                if (keySlots[i].label == null)
                    continue;

                if (i == listeningSlot)
                    keySlots[i].label.text = listeningText;
                else if (mapping.keyCodes != null && i < mapping.keyCodes.Count)
                    keySlots[i].label.text = InputKeySpritesAsset.GetKeyName(mapping.keyCodes[i]);
                else
                    keySlots[i].label.text = unboundText;
            }
        }
    }
}
