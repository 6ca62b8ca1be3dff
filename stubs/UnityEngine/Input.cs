// Stand-in for Unity's legacy Input, answered from UnityEngine.StandIn.InputState (set by the host or a test).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKey(KeyCode key) => InputState.IsHeld(key);
        public static bool GetKeyDown(KeyCode key) => InputState.WentDown(key);
        public static bool GetKeyUp(KeyCode key) => InputState.WentUp(key);
        public static bool GetKey(string name) => GetKey(InputState.KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(InputState.KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(InputState.KeyFromName(name));

        public static bool GetMouseButton(int button) => GetKey(MouseKey(button));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(MouseKey(button));
        public static bool GetMouseButtonUp(int button) => GetKeyUp(MouseKey(button));

        public static bool GetButton(string buttonName) => InputState.Button(buttonName, 0);
        public static bool GetButtonDown(string buttonName) => InputState.Button(buttonName, 1);
        public static bool GetButtonUp(string buttonName) => InputState.Button(buttonName, 2);

        /// <summary>No smoothing: the same value as GetAxisRaw.</summary>
        public static float GetAxis(string axisName) => InputState.Axis(axisName);
        public static float GetAxisRaw(string axisName) => InputState.Axis(axisName);

        public static Vector3 mousePosition => InputState.MousePosition;
        public static Vector2 mouseScrollDelta => InputState.ScrollDelta;
        public static bool mousePresent => true;
        public static bool anyKey => InputState.AnyHeld;
        public static bool anyKeyDown => InputState.AnyDown;
        public static string inputString => InputState.TypedText;
        public static int touchCount => 0;
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool imeIsSelected => false;
        public static string compositionString => "";
        public static Vector2 compositionCursorPos { get; set; }
        public static IMECompositionMode imeCompositionMode { get; set; }
        public static string[] GetJoystickNames() => new string[0];
        public static void ResetInputAxes() => InputState.ReleaseAll();

        static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index " + button);
            return KeyCode.Mouse0 + button;
        }
    }

    public enum IMECompositionMode { Auto = 0, On = 1, Off = 2 }
}

namespace UnityEngine.StandIn
{
    /// <summary>
    /// The input the Input class reports. Nothing is pressed by default. A change made during
    /// frame N (by Time.frameCount, plus any NextFrame() calls) shows in GetKeyDown/GetKeyUp, the
    /// mouse and scroll deltas and inputString for exactly frame N + 1.
    /// Hosts without the core player loop call NextFrame() once per frame.
    /// </summary>
    public static class InputState
    {
        struct KeyRecord { public bool held; public int downFrame, upFrame; }

        static readonly Dictionary<KeyCode, KeyRecord> keys = new Dictionary<KeyCode, KeyRecord>();
        static readonly Dictionary<string, KeyRecord> buttons = new Dictionary<string, KeyRecord>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static int manualFrames;
        static Vector3 mousePosition;
        static Vector2 mouseDelta, scroll;
        static int mouseDeltaFrame = int.MinValue, scrollFrame = int.MinValue, textFrame = int.MinValue;
        static string text = "";

        static InputState() { PlayerLoop.OnReset += Reset; }

        /// <summary>The frame number the input answers for.</summary>
        public static int Frame => Time.frameCount + manualFrames;

        /// <summary>Advances the input by one frame for hosts that do not run the core loop.</summary>
        public static void NextFrame() { manualFrames++; }

        public static void Press(KeyCode key) { Set(keys, key, true); }
        public static void Release(KeyCode key) { Set(keys, key, false); }
        public static void Hold(KeyCode key, bool held) { Set(keys, key, held); }
        public static void Press(string keyName) => Press(KeyFromName(keyName));
        public static void Release(string keyName) => Release(KeyFromName(keyName));
        public static void PressMouseButton(int button) => Press(KeyCode.Mouse0 + button);
        public static void ReleaseMouseButton(int button) => Release(KeyCode.Mouse0 + button);
        /// <summary>Presses or releases a virtual button directly (besides its mapped keys).</summary>
        public static void PressButton(string name) { Set(buttons, name, true); }
        public static void ReleaseButton(string name) { Set(buttons, name, false); }

        /// <summary>Overrides an axis (-1..1 for keys, a delta for mouse axes) until ClearAxis.</summary>
        public static void SetAxis(string name, float value) { axes[name] = value; }
        public static void ClearAxis(string name) { axes.Remove(name); }

        /// <summary>Moves the mouse; the move is the "Mouse X"/"Mouse Y" delta for the next frame.</summary>
        public static void SetMousePosition(Vector3 position)
        {
            Vector3 d = position - mousePosition;
            mouseDelta = (mouseDeltaFrame == Frame ? mouseDelta : Vector2.zero) + new Vector2(d.x, d.y);
            mouseDeltaFrame = Frame;
            mousePosition = position;
        }
        public static void SetMousePosition(float x, float y) => SetMousePosition(new Vector3(x, y, 0f));

        /// <summary>Scroll wheel delta reported for the next frame.</summary>
        public static void Scroll(Vector2 delta)
        {
            scroll = (scrollFrame == Frame ? scroll : Vector2.zero) + delta;
            scrollFrame = Frame;
        }
        public static void Scroll(float y) => Scroll(new Vector2(0f, y));

        /// <summary>Characters reported by Input.inputString for the next frame.</summary>
        public static void Type(string chars)
        {
            text = (textFrame == Frame ? text : "") + chars;
            textFrame = Frame;
        }

        /// <summary>Releases every key and button and clears axes, deltas and text.</summary>
        public static void Reset()
        {
            keys.Clear(); buttons.Clear(); axes.Clear();
            mousePosition = Vector3.zero; mouseDelta = Vector2.zero; scroll = Vector2.zero; text = "";
            mouseDeltaFrame = scrollFrame = textFrame = int.MinValue;
        }

        internal static void ReleaseAll()
        {
            foreach (KeyCode k in new List<KeyCode>(keys.Keys)) Release(k);
            foreach (string b in new List<string>(buttons.Keys)) ReleaseButton(b);
            axes.Clear();
        }

        static void Set<T>(Dictionary<T, KeyRecord> map, T key, bool held)
        {
            if (!map.TryGetValue(key, out KeyRecord r)) r = new KeyRecord { downFrame = int.MinValue, upFrame = int.MinValue };
            if (r.held == held) return;
            r.held = held;
            if (held) r.downFrame = Frame; else r.upFrame = Frame;
            map[key] = r;
        }

        static bool Pending(int frame) => frame + 1 == Frame;

        // ---- answers ----

        public static bool IsHeld(KeyCode key) => keys.TryGetValue(key, out KeyRecord r) && r.held;
        // A press and release within one frame report both Down and Up in the next.
        public static bool WentDown(KeyCode key) => keys.TryGetValue(key, out KeyRecord r) && Pending(r.downFrame);
        public static bool WentUp(KeyCode key) => keys.TryGetValue(key, out KeyRecord r) && Pending(r.upFrame);
        static bool ButtonHeld(string b) => buttons.TryGetValue(b, out KeyRecord r) && r.held;
        static bool ButtonDown(string b) => buttons.TryGetValue(b, out KeyRecord r) && Pending(r.downFrame);
        static bool ButtonUp(string b) => buttons.TryGetValue(b, out KeyRecord r) && Pending(r.upFrame);

        public static bool AnyHeld
        {
            get { foreach (var kv in keys) if (kv.Value.held) return true; foreach (var kv in buttons) if (kv.Value.held) return true; return false; }
        }
        public static bool AnyDown
        {
            get { foreach (var kv in keys) if (WentDown(kv.Key)) return true; foreach (var kv in buttons) if (ButtonDown(kv.Key)) return true; return false; }
        }

        public static Vector3 MousePosition => mousePosition;
        public static Vector2 ScrollDelta => Pending(scrollFrame) ? scroll : Vector2.zero;
        public static Vector2 MouseDelta => Pending(mouseDeltaFrame) ? mouseDelta : Vector2.zero;
        public static string TypedText => Pending(textFrame) ? text : "";

        // Unity's default input manager buttons and their keys.
        static readonly Dictionary<string, KeyCode[]> buttonKeys = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
            { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } },
            { "Jump", new[] { KeyCode.Space } },
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space } },
            { "Cancel", new[] { KeyCode.Escape } },
            { "Horizontal", new[] { KeyCode.A, KeyCode.D, KeyCode.LeftArrow, KeyCode.RightArrow } },
            { "Vertical", new[] { KeyCode.W, KeyCode.S, KeyCode.UpArrow, KeyCode.DownArrow } },
        };

        /// <summary>mode 0 = held, 1 = went down, 2 = went up; true for the button itself or any of its keys.</summary>
        internal static bool Button(string name, int mode)
        {
            // Only a null name throws here. A name that is neither a default button nor pressed
            // through PressButton just reports false, whereas Unity throws for any button that is
            // not set up in its input manager.
            if (name == null) throw new ArgumentException("Input Button is not setup.");
            if (buttonKeys.TryGetValue(name, out KeyCode[] ks))
                foreach (KeyCode k in ks) if (mode == 0 ? IsHeld(k) : mode == 1 ? WentDown(k) : WentUp(k)) return true;
            return mode == 0 ? ButtonHeld(name) : mode == 1 ? ButtonDown(name) : ButtonUp(name);
        }

        internal static float Axis(string name)
        {
            if (axes.TryGetValue(name, out float v)) return v;
            switch (name)
            {
                case "Horizontal": return KeyAxis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return KeyAxis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return MouseDelta.x;
                case "Mouse Y": return MouseDelta.y;
                case "Mouse ScrollWheel": return ScrollDelta.y;
                case "Fire1": case "Fire2": case "Fire3": case "Jump": case "Submit": case "Cancel":
                    return Button(name, 0) ? 1f : 0f;
            }
            // Unknown axis names read 0 here, whereas Unity throws an ArgumentException for an
            // axis that is not set up.
            return 0f;
        }

        static float KeyAxis(KeyCode pos, KeyCode altPos, KeyCode neg, KeyCode altNeg)
            => ((IsHeld(pos) || IsHeld(altPos)) ? 1f : 0f) - ((IsHeld(neg) || IsHeld(altNeg)) ? 1f : 0f);

        /// <summary>Unity's key names for the string overloads ("a", "1", "space", "left shift", "[1]", "mouse 0"...).</summary>
        public static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Input Key named: " + name + " is unknown");
            string n = name.ToLowerInvariant();
            if (n.Length == 1)
            {
                char c = n[0];
                if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
                if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
                if (c >= 33 && c <= 126 && Enum.IsDefined(typeof(KeyCode), (int)c)) return (KeyCode)c;
            }
            if (n.Length >= 2 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9') return KeyCode.Keypad0 + (n[1] - '0');
            if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out int m) && m >= 0 && m <= 6) return KeyCode.Mouse0 + m;
            switch (n)
            {
                case "space": return KeyCode.Space;
                case "return": case "enter": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
                case "insert": return KeyCode.Insert;
                case "home": return KeyCode.Home;
                case "end": return KeyCode.End;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "left cmd": return KeyCode.LeftCommand;
                case "right cmd": return KeyCode.RightCommand;
                case "caps lock": return KeyCode.CapsLock;
                case "numlock": return KeyCode.Numlock;
                case "[.]": return KeyCode.KeypadPeriod;
                case "[/]": return KeyCode.KeypadDivide;
                case "[*]": return KeyCode.KeypadMultiply;
                case "[-]": return KeyCode.KeypadMinus;
                case "[+]": return KeyCode.KeypadPlus;
                case "[=]": return KeyCode.KeypadEquals;
                case "[enter]": return KeyCode.KeypadEnter;
            }
            // This fallback also accepts KeyCode member names in any case, such as "LeftShift". It
            // also accepts any integer string, even one that matches no KeyCode. Unity's key-name
            // lookup rejects such names.
            if (Enum.TryParse(name, true, out KeyCode parsed)) return parsed;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
