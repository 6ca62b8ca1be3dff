// Stand-in for the UnityEditor namespace: the game only imports it outside #if UNITY_EDITOR, so a player build sees a plain, inactive editor.
using System;

namespace UnityEditor
{
    public static class EditorApplication
    {
        public static bool isPlaying => true;
        public static bool isPaused { get; set; }
        public static bool isCompiling => false;
        public static bool isPlayingOrWillChangePlaymode => true;
        public static Action update;
        public static Action delayCall;
    }

    public static class EditorUtility
    {
        public static void SetDirty(UnityEngine.Object target) { }
        /// <summary>
        /// Both DisplayDialog overloads return true without showing anything; Unity shows a modal
        /// dialog and returns whether ok was pressed.
        /// </summary>
        public static bool DisplayDialog(string title, string message, string ok) => true;
        public static bool DisplayDialog(string title, string message, string ok, string cancel) => true;
        public static void DisplayProgressBar(string title, string info, float progress) { }
        public static void ClearProgressBar() { }
    }

    public static class AssetDatabase
    {
        public static T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object => null;
        public static string GetAssetPath(UnityEngine.Object assetObject) => string.Empty;
        public static void SaveAssets() { }
        public static void Refresh() { }
    }
}
