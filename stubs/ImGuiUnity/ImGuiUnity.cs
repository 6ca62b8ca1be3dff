// Stand-in for the Dear ImGui Unity integration (ImGuiNET.Unity, RG.ImGui): the component runs ImGui.NET frames that raise the layout event; nothing renders.
using System;
using UnityEngine;

namespace ImGuiNET.Unity
{
    /// <summary>The per-frame ImGui layout hook, raised inside each enabled DearImGui's frame.</summary>
    public static class ImGuiUn
    {
        public static event Action Layout;

        internal static void DoLayout() => Layout?.Invoke();
    }

    /// <summary>
    /// The ImGui context component: keeps the camera, assets and render feature it is given. While
    /// enabled it owns an ImGui.NET context and runs a frame of it each Update (screen size, unscaled
    /// delta time, NewFrame, the Layout event, Render); the draw data is not drawn and no input is fed.
    /// </summary>
    public class DearImGui : MonoBehaviour
    {
        IntPtr _context;

        [SerializeField] public Camera _camera;
        [SerializeField] public RenderImGuiFeature _renderFeature;
        [SerializeField] public ShaderResourcesAsset _shaders;
        [SerializeField] public StyleAsset _style;
        [SerializeField] public CursorShapesAsset _cursorShapes;
        [SerializeField] public bool _doGlobalLayout = true;

        public Camera Camera => _camera;

        void OnEnable()
        {
            _context = ImGui.CreateContext();
            ImGui.SetCurrentContext(_context);
            // NewFrame needs a built font atlas; its pixels are never uploaded.
            ImGui.GetIO().Fonts.GetTexDataAsRGBA32(out IntPtr _, out int _, out int _);
        }

        void OnDisable()
        {
            ImGui.DestroyContext(_context);
            _context = IntPtr.Zero;
        }

        void Update()
        {
            ImGui.SetCurrentContext(_context);
            ImGuiIOPtr io = ImGui.GetIO();
            io.DisplaySize = new Vector2(Screen.width, Screen.height);
            // ImGui needs a positive step; a paused or first frame gives the smallest.
            io.DeltaTime = Math.Max(Time.unscaledDeltaTime, 1e-4f);
            ImGui.NewFrame();
            try
            {
                if (_doGlobalLayout) ImGuiUn.DoLayout();
            }
            finally { ImGui.Render(); }
        }

        public void SetCamera(Camera camera)
        {
            _camera = camera;
        }

        public void SetAssetCustomization(ShaderResourcesAsset shaders, StyleAsset style, CursorShapesAsset cursorShapes)
        {
            _shaders = shaders;
            _style = style;
            _cursorShapes = cursorShapes;
        }

        /// <summary>Fills the assets that were not given with empty defaults.</summary>
        public void SetDefaults()
        {
            if (_shaders == null) _shaders = ScriptableObject.CreateInstance<ShaderResourcesAsset>();
            if (_style == null) _style = ScriptableObject.CreateInstance<StyleAsset>();
            if (_cursorShapes == null) _cursorShapes = ScriptableObject.CreateInstance<CursorShapesAsset>();
        }
    }

    /// <summary>The render-pipeline feature that would draw ImGui into a camera.</summary>
    public class RenderImGuiFeature : ScriptableObject
    {
        public bool isActive = true;
    }

    public class ShaderResourcesAsset : ScriptableObject
    {
        public Shader mesh;
        public Shader procedural;
    }

    public class StyleAsset : ScriptableObject
    {
        public float Alpha = 1f;
        public Vector2 WindowPadding = new Vector2(8f, 8f);
        public float WindowRounding = 7f;
        public float FrameRounding;
        public float ScrollbarSize = 14f;
        public Color[] Colors = new Color[0];
    }

    public class CursorShapesAsset : ScriptableObject
    {
        [Serializable]
        public struct CursorShape
        {
            public Texture2D texture;
            public Vector2 hotspot;
        }

        public CursorShape Arrow;
        public CursorShape TextInput;
        public CursorShape ResizeAll;
        public CursorShape ResizeNS;
        public CursorShape ResizeEW;
        public CursorShape ResizeNESW;
        public CursorShape ResizeNWSE;
        public CursorShape Hand;
        public CursorShape NotAllowed;
    }
}

namespace RG.ImGui
{
    // The integration's helper namespace the game imports; nothing in it is used.
    internal static class IntegrationNamespace
    {
    }
}
