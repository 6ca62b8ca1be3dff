// Stand-in for Unity's Screen (host-settable size, default 1920x1080), Resolution, Cursor and ScreenCapture.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Keeps screen size, cursor and capture state in static properties that host code sets
    /// directly; SetResolution updates size, mode and current resolution together, and captures
    /// return all-black textures sized from Screen.width and height.
    /// </summary>
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public RefreshRate refreshRateRatio { get => new RefreshRate { numerator = (uint)refreshRate, denominator = 1 }; set => refreshRate = (int)Math.Round(value.value); }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        private static int s_Width = 1920, s_Height = 1080;

        /// <summary>Settable so a host can pick the window size.</summary>
        public static int width { get => s_Width; set => s_Width = Math.Max(1, value); }
        /// <summary>
        /// Width and height can be set here and are raised to at least 1, whereas in Unity both are
        /// read-only.
        /// </summary>
        public static int height { get => s_Height; set => s_Height = Math.Max(1, value); }
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = -2;
        /// <summary>
        /// Always the whole screen here; Unity can return a smaller area on devices with notches.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, s_Width, s_Height);
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
            new Resolution { width = 3840, height = 2160, refreshRate = 60 },
        };

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, 0);
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) => SetResolution(width, height, fullscreenMode, 0);

        /// <summary>
        /// This takes effect at once, while Unity applies a resolution change when the current
        /// frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode;
            currentResolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : currentResolution.refreshRate };
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; Cursor.hotspot = hotspot; }
    }

    /// <summary>Nothing is rendered, so captures are opaque black images at the screen size.</summary>
    public static class ScreenCapture
    {
        public enum StereoScreenCaptureMode { LeftEye = 1, RightEye = 2, BothEyes = 3 }

        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);

        public static void CaptureScreenshot(string filename, int superSize)
        {
            var tex = Capture(Math.Max(1, superSize));
            var dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(filename, tex.EncodeToPNG());
        }

        public static Texture2D CaptureScreenshotAsTexture() => Capture(1);
        public static Texture2D CaptureScreenshotAsTexture(int superSize) => Capture(Math.Max(1, superSize));

        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture)
        {
            var p = renderTexture.Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = new Color(0f, 0f, 0f, 1f);
        }

        private static Texture2D Capture(int superSize)
        {
            var tex = new Texture2D(Screen.width * superSize, Screen.height * superSize, TextureFormat.RGBA32, false);
            var p = tex.Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = new Color(0f, 0f, 0f, 1f);
            return tex;
        }
    }
}
