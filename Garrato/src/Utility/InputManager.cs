using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Garrato.Utility
{
    /// <summary>
    /// Reads input by id ("jump", "interact"...) through the bindings: the defaults of the
    /// <see cref="InputMappingAsset"/> with the player's overrides on top. An input can be marked
    /// used for the current frame so that only one listener acts on a press.
    /// </summary>
    [ScanClassForReload]
    public static class InputManager
    {
        [ClearOnReload(true)]
        private static List<InputMappingSetting> overrides = new List<InputMappingSetting>();

        [ClearOnReload(true)]
        private static Dictionary<string, int> usedInputs = new Dictionary<string, int>();

        private static readonly Regex KeyToken = new Regex(@"\{([A-Za-z0-9_]+)\}");

        /// <summary>
        /// The active bindings: each default mapping, replaced by its override when there is one.
        /// Overrides for ids the defaults do not have are added as well.
        /// </summary>
        public static List<InputMappingSetting> GetMappings()
        {
            var result = new List<InputMappingSetting>();
            InputMappingAsset asset = InputMappingAsset.Instance;
            if (asset != null)
            {
                foreach (InputMappingAsset.InputMapping mapping in asset.InputMappings)
                {
                    result.Add(FindOverride(mapping.inputID) ?? new InputMappingSetting
                    {
                        inputID = mapping.inputID,
                        keyCodes = mapping.keyCodes
                    });
                }
            }
            foreach (InputMappingSetting setting in overrides)
            {
                if (!result.Exists(m => m.inputID == setting.inputID)) result.Add(setting);
            }
            return result;
        }

        /// <summary>
        /// Replaces all overrides with copies of the given bindings (null clears them).
        /// </summary>
        public static void OverrideMappings(List<InputMappingSetting> mappings)
        {
            overrides = new List<InputMappingSetting>();
            if (mappings == null) return;
            foreach (InputMappingSetting mapping in mappings)
            {
                if (mapping == null || mapping.inputID == null) continue;
                overrides.RemoveAll(o => o.inputID == mapping.inputID);
                overrides.Add(new InputMappingSetting
                {
                    inputID = mapping.inputID,
                    keyCodes = mapping.keyCodes != null ? new List<KeyCode>(mapping.keyCodes) : new List<KeyCode>()
                });
            }
        }

        /// <summary>
        /// Copies of the current overrides, for saving in the settings.
        /// </summary>
        public static List<InputMappingSetting> GetOverrideMappings()
        {
            var result = new List<InputMappingSetting>();
            foreach (InputMappingSetting mapping in overrides)
            {
                result.Add(new InputMappingSetting { inputID = mapping.inputID, keyCodes = new List<KeyCode>(mapping.keyCodes) });
            }
            return result;
        }

        /// <summary>
        /// The keys bound to an input id; empty if the id is unknown.
        /// </summary>
        public static List<KeyCode> GetKeyCodes(string inputID)
        {
            InputMappingSetting setting = FindOverride(inputID);
            if (setting != null) return setting.keyCodes;
            InputMappingAsset.InputMapping mapping = InputMappingAsset.Instance != null ? InputMappingAsset.Instance.GetInputMapping(inputID) : null;
            return mapping != null ? mapping.keyCodes : new List<KeyCode>();
        }

        /// <summary>
        /// True in the frame any bound key went down.
        /// </summary>
        public static bool GetKeyDown(string inputID)
        {
            foreach (KeyCode key in GetKeyCodes(inputID))
            {
                if (Input.GetKeyDown(key)) return true;
            }
            return false;
        }

        /// <summary>
        /// True in the frame any bound key was released.
        /// </summary>
        public static bool GetKeyUp(string inputID)
        {
            foreach (KeyCode key in GetKeyCodes(inputID))
            {
                if (Input.GetKeyUp(key)) return true;
            }
            return false;
        }

        /// <summary>
        /// True while any bound key is held.
        /// </summary>
        public static bool IsKeyDown(string inputID)
        {
            foreach (KeyCode key in GetKeyCodes(inputID))
            {
                if (Input.GetKey(key)) return true;
            }
            return false;
        }

        /// <summary>
        /// True in the frame any bound input went down; inputID is the first such input.
        /// </summary>
        public static bool IsAnyInputDown(out string inputID)
        {
            foreach (InputMappingSetting mapping in GetMappings())
            {
                foreach (KeyCode key in mapping.keyCodes)
                {
                    if (Input.GetKeyDown(key))
                    {
                        inputID = mapping.inputID;
                        return true;
                    }
                }
            }
            inputID = null;
            return false;
        }

        /// <summary>
        /// Marks the input as handled for the rest of this frame.
        /// </summary>
        public static void UseInputButton(string inputID)
        {
            if (inputID == null) return;
            usedInputs[inputID] = Time.frameCount;
        }

        /// <summary>
        /// True if the input was marked handled in this frame.
        /// </summary>
        public static bool IsInputButtonUsed(string inputID)
        {
            return inputID != null && usedInputs.TryGetValue(inputID, out int frame) && frame == Time.frameCount;
        }

        /// <summary>
        /// x from moveLeft/moveRight and y from moveBackward/moveForward, each -1, 0 or 1.
        /// </summary>
        public static Vector2 GetMovementAxis()
        {
            float x = (IsKeyDown("moveRight") ? 1f : 0f) - (IsKeyDown("moveLeft") ? 1f : 0f);
            float y = (IsKeyDown("moveForward") ? 1f : 0f) - (IsKeyDown("moveBackward") ? 1f : 0f);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Replaces every {inputID} in the text with the first key bound to it: a TextMeshPro sprite
        /// tag when the sprite asset has that key, otherwise the key's name in brackets. Unknown
        /// ids are left as written.
        /// </summary>
        public static string ReplaceKeyCodeString(string text, InputKeySpritesAsset sprites)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return KeyToken.Replace(text, match =>
            {
                List<KeyCode> keys = GetKeyCodes(match.Groups[1].Value);
                if (keys.Count == 0) return match.Value;
                KeyCode key = keys[0];
                if (sprites != null && sprites.GetSprite(key) != null)
                {
                    return "<sprite name=\"" + sprites.GetSprite(key).name + "\">";
                }
                return "[" + InputKeySpritesAsset.GetKeyName(key) + "]";
            });
        }

        private static InputMappingSetting FindOverride(string inputID)
        {
            foreach (InputMappingSetting setting in overrides)
            {
                if (setting.inputID == inputID) return setting;
            }
            return null;
        }
    }
}
