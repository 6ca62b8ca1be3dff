/*
 * Displays one mod's name and id beside an enable toggle, and reports toggle changes through
 * onToggle as the id and the toggle's new state.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class ModSlotUI : MonoBehaviour
    {
        #region Local Variables
        [SerializeField] private Toggle enableToggle;

        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI idText;

        public Action<string, bool> onToggle;

        #endregion

        #region Init Methods
        public void Init(string name, string id, bool interactable)
        {
            nameText.text = name;
            idText.text = id;
            enableToggle.interactable = interactable;
        }
        #endregion

        #region Callbacks

        protected void OnToggle()
        {
            // The id is read back from idText, so listeners receive the id string that Init
            // displayed.
            onToggle?.Invoke(idText.text, enableToggle.isOn);
        }
        #endregion
    }
}
