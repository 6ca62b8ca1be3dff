using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Utility
{
    /// <summary>
    /// The default key bindings: one entry per input id with its keys. Loaded from Resources under
    /// "input-mappings".
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Single/Input Mappings")]
    [ScanClassForReload]
    public class InputMappingAsset : ScriptableObject
    {
        [ClearOnReload]
        private static InputMappingAsset instance;

        /// <summary>
        /// Null if no asset exists; the load is then retried on every access.
        /// </summary>
        public static InputMappingAsset Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<InputMappingAsset>("input-mappings");
                }
                return instance;
            }
        }

        [SerializeField]
        private List<InputMapping> inputMappings = new List<InputMapping>();

        public List<InputMapping> InputMappings => inputMappings;

        /// <summary>
        /// The mapping with this id, or null.
        /// </summary>
        public InputMapping GetInputMapping(string inputID)
        {
            foreach (InputMapping mapping in inputMappings)
            {
                if (mapping.inputID == inputID) return mapping;
            }
            return null;
        }

        [Serializable]
        public class InputMapping
        {
            public string inputID;
            public string displayName;
            public List<KeyCode> keyCodes = new List<KeyCode>();
            /// <summary>
            /// Hidden inputs get no row in the options menu and cannot be remapped there.
            /// </summary>
            public bool hideInUI;
        }
    }

    /// <summary>
    /// A player's key binding for one input id, stored in the game settings.
    /// </summary>
    [Serializable]
    public class InputMappingSetting
    {
        public string inputID;
        public List<KeyCode> keyCodes = new List<KeyCode>();
    }
}
