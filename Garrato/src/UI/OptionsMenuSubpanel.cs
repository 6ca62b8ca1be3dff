/*
 * Base for options panels. Every hook is empty except OnModify, which triggers an instant settings
 * change, so overrides must call the base method to keep that behaviour.
 */
using System;
using UnityEngine;

namespace Garrato.UI {
    public class OptionsMenuSubpanel : MonoBehaviour {
        public OptionsMenuUI optionsMenu;
        [NonSerialized] public bool hasOpened = false;

        public virtual void UpdateVisual() { }

        public virtual void OnOpen() { }
        public virtual void OnModify() { GarratoSettings.TriggerInstantChange(); }
        public virtual void OnCancel() { }
        public virtual void OnApply() { }
    }
}
