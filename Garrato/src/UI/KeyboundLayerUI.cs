using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    /// <summary>
    /// Links a layer to the keys that open and close it and the conditions under which those keys
    /// act.
    /// </summary>
    [System.Serializable]
    public class KeyboundLayerUI
    {
        /// <summary>
        /// If true, the layer can be opened if the PlayerCharacter component is present on an object
        /// that is receiving input (either the parent of the GUIManager or any children)
        /// </summary>
        public bool onlyActivateForPlayer = true;
        public List<string> activateKeys;
        public List<string> deactivateKeys;
        public bool onlyActivateOnBaseLayer;
        /// <summary>
        /// Suggests opening this layer through its keys should clear the layer stack first.
        /// </summary>
        public bool resetLayerStack;
        public bool whitelistInDemoMode;
        public bool blacklistInDemoMode;
        /// <summary>
        /// Used for pause menu and options menu
        /// </summary>
        [Tooltip("Used for pause menu and options menu")]
        public bool settingsLayer;
        public LayerUI layer;
    }
}
