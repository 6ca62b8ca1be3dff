/*
 * Displays one keybind row. The key code text is set once at Init, while the row's visibility and
 * name are re-read from the keybind's delegates every frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class LayerKeybindItemUI : MonoBehaviour
    {
        public GameObject enableContainer;
        public TMP_Text keybindName;
        public TMP_Text keybindCode;

        private LayerUI.LayerKeybind keybind;

        public void Init(LayerUI.LayerKeybind keybind)
        {
            this.keybind = keybind;
            keybindCode.text = keybind.keyCode.ToString();
            // Calling Update right away makes the row correct on its first rendered frame.
            Update();
        }

        void Update()
        {
            // A missing enabled delegate counts as enabled; the name delegate is invoked only for
            // visible rows.
            bool enabled = keybind.keybindEnabled?.Invoke() ?? true;
            enableContainer.SetActive(enabled);
            
            if(enabled) 
                keybindName.text = keybind.keybindName.Invoke();
        }
    }
}
