/*
 * Options subpanel for key bindings. It edits a working list, mappingOverride, cloned either from
 * InputManager's current mappings on first build or from the asset defaults on reset. Each
 * keyCodes list is copied, so edits leave the source unchanged. BuildInputs replaces the rows with
 * one InputEditUI per mapping not hidden in the UI, each given the shared list to edit. While the
 * panel is enabled, remap messages mark the menu as modified. OnApply hands the list to
 * InputManager and stores the resulting overrides in the game settings. OnCancel drops the list so
 * the next build starts again from InputManager.
 */
using Garrato.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Garrato.Utility.InputManager;
using static Garrato.Utility.InputMappingAsset;

namespace Garrato.UI {
    public class OptionsInputPanel : OptionsMenuSubpanel {
        [SerializeField]
        private GameObject inputPrefab;
        [SerializeField]
        private Transform inputListTransform;

        private List<InputMappingSetting> mappingOverride;

        public void ResetMapping() {
            mappingOverride = new List<InputMappingSetting>();

            foreach (var mapping in InputMappingAsset.Instance.InputMappings) {
                mappingOverride.Add(new InputMappingSetting {
                    inputID = mapping.inputID,
                    keyCodes = new List<KeyCode>(mapping.keyCodes)
                });
            }

            BuildInputs();
            // A reset counts as a modification, so Apply becomes available.
            OnKeyModify();
        }

        private void OnEnable() {
            MessagingSystem.AddListener<InputEditUI.OnRemapInputMessage>((System.Action) OnKeyModify);
        }

        private void OnDisable() {
            MessagingSystem.RemoveListener<InputEditUI.OnRemapInputMessage>((System.Action) OnKeyModify);
        }

        public override void OnOpen() {
            base.OnOpen();
        }

        public override void UpdateVisual() {
            BuildInputs();
        }

        public override void OnApply() {
            InputManager.OverrideMappings(mappingOverride);
            optionsMenu.currentGameSettings.inputMappings = InputManager.GetOverrideMappings();
        }

        public override void OnCancel() {
            mappingOverride = null;
        }

        private void OnKeyModify() {
            FindObjectOfType<OptionsMenuUI>().OnModify();
        }

        private void BuildInputs() {
            if (mappingOverride == null) {
                mappingOverride = new List<InputMappingSetting>(InputManager.GetMappings().Select(m => new InputMappingSetting {
                    inputID = m.inputID,
                    keyCodes = new List<KeyCode>(m.keyCodes)
                }));
            }

            // Destroy takes effect after the current frame, so old rows stay in the hierarchy
            // briefly alongside the new ones.
            for (int i = 0; i < inputListTransform.childCount; i++) {
                Destroy(inputListTransform.GetChild(i).gameObject);
            }

            foreach (var mapping in mappingOverride) {
                if (!InputMappingAsset.Instance.GetInputMapping(mapping.inputID).hideInUI) {
                    GameObject inputObj = Instantiate(inputPrefab, inputListTransform);
                    inputObj.GetComponent<InputEditUI>().Init(mapping, mappingOverride);
                }
            }
        }
    }
}
