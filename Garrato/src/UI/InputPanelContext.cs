/*
 * Serializable data for an input hint panel: a list of label and key-id pairs, plus a message
 * asking listeners to add or remove one context. The panel removes contexts with List.Remove, and
 * this class defines no equality of its own, so removal must pass the same instance that was
 * added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garrato.Utility;
using TMPro;

namespace Garrato.UI
{
    [Serializable]
    public class InputPanelContext
    {
        [Serializable]
        public class InputPanelOption {
            public string text;
            public string keyId;
        }
        
        public List<InputPanelOption> options = new List<InputPanelOption>();
    }

    public class InputPanelContextMessage : MessageBase {
        public InputPanelContext context;
        public bool add;
    }
}
