// Stand-in for Unity's Application (and the player's log, Player.log), ThreadPriority, RuntimePlatform and SystemInfo, with host settings in UnityEngine.StandIn.App.
using System;
using System.IO;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { English = 10, Unknown = 43 }
    public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        internal static string s_PersistentDataPath;
        internal static string s_DataPath;
        // The player's log, Player.log in the persistent data folder, as Unity's player writes it on Windows and Linux.
        static StreamWriter s_Log;
        static readonly object s_LogLock = new object();

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event Action lowMemory;

        internal static void RaiseLog(string msg, string stack, LogType type)
        {
            logMessageReceived?.Invoke(msg, stack, type);
            logMessageReceivedThreaded?.Invoke(msg, stack, type);
        }

        public static string persistentDataPath
        {
            get
            {
                // The path here is a folder named PersistentData under the working directory,
                // created on every read, unlike Unity, whose path depends on the platform and the
                // company and product names.
                if (s_PersistentDataPath == null) s_PersistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
        }
        public static string dataPath => s_DataPath ?? (s_DataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data"));
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), productName);
        public static string consoleLogPath => s_Log != null ? Path.Combine(s_PersistentDataPath, "Player.log") : "";
        public static string absoluteURL => "";

        public static bool isEditor => false;
        public static bool isPlaying { get; internal set; } = true;
        public static bool isFocused { get; internal set; } = true;
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is true only when the player was
        /// started in batch mode.
        /// </summary>
        public static bool isBatchMode => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool runInBackground { get; set; } = true;
        public static bool isQuitting { get; internal set; }
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2021.3.0f1";
        public static string productName { get; set; } = "Garrato";
        public static string companyName { get; set; } = "";
        public static string identifier { get; set; } = "";
        public static string buildGUID => "";
        public static string cloudProjectId => "";
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static ApplicationInstallMode installMode => ApplicationInstallMode.DeveloperBuild;
        /// <summary>
        /// Always NotReachable here, unlike Unity, which reports the device's actual network state.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static bool isLoadingLevel => false;
        public static string lastOpenedURL { get; private set; }
        public static int quitExitCode { get; private set; } = -1;

        /// <summary>
        /// Only records the URL; unlike Unity, nothing is opened.
        /// </summary>
        public static void OpenURL(string url) { lastOpenedURL = url; }
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            isQuitting = true;
            quitExitCode = exitCode;
            StandIn.PlayerLoop.Quit();
            quitting?.Invoke();
            // Unity writes the PlayerPrefs to disk as the player quits.
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it unloads the engine runtime while the
        /// process keeps running.
        /// </summary>
        public static void Unload() { }
        internal static void RaiseFocus(bool f) { isFocused = f; focusChanged?.Invoke(f); }
        internal static void RaiseLowMemory() => lowMemory?.Invoke();
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneRegistry.EntryByName(levelName) != null;
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => SceneRegistry.EntryByIndex(levelIndex) != null;
        public static bool HasProLicense() => true;

        // A player started in this data folder begins its log there. The game reads it as player.log, as on Windows, whose
        // file names ignore case; where the file system tells case apart, that name is a link to the log.
        internal static void StartLog(string folder)
        {
            lock (s_LogLock)
            {
                s_Log?.Dispose();
                Directory.CreateDirectory(folder);
                s_Log = new StreamWriter(new FileStream(Path.Combine(folder, "Player.log"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true };
                if (!File.Exists(Path.Combine(folder, "player.log"))) File.CreateSymbolicLink(Path.Combine(folder, "player.log"), "Player.log");
            }
        }
        internal static void WriteLog(string msg, string stack)
        {
            lock (s_LogLock) s_Log?.Write(msg + "\n" + (stack.Length > 0 ? stack + "\n" : "") + "\n");
        }

        internal static void Reset()
        {
            isQuitting = false;
            quitExitCode = -1;
            targetFrameRate = -1;
            backgroundLoadingPriority = ThreadPriority.BelowNormal;
        }
    }
}

namespace UnityEngine.StandIn
{
    // Host settings for Application.
    public static class App
    {
        public static string persistentDataPath { get => Application.persistentDataPath; set { Application.s_PersistentDataPath = value; Application.StartLog(value); } }
        public static string dataPath { get => Application.dataPath; set => Application.s_DataPath = value; }
        // Whether Application.Quit was called, and with which exit code.
        public static bool quitRequested => Application.isQuitting;
        public static int exitCode => Application.quitExitCode;
        public static void SetFocus(bool focused) => Application.RaiseFocus(focused);
    }
}
