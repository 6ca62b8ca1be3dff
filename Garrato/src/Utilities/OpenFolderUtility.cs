using System.IO;
using UnityEngine;

namespace Garrato.Utilities
{
    /// <summary>
    /// Opens folders of the game's files (saves, logs, screenshots) in the system's file browser.
    /// </summary>
    public static class OpenFolderUtility
    {
        /// <summary>
        /// Opens <paramref name="path"/> in the file browser. A file path opens its folder; a path
        /// that does not exist only logs a warning.
        /// </summary>
        public static void OpenInFileBrowser(string path)
        {
            if (string.IsNullOrEmpty(path)) return;

            string folder = path.Replace('\\', '/');
            if (File.Exists(folder)) folder = Path.GetDirectoryName(folder).Replace('\\', '/');
            if (!Directory.Exists(folder))
            {
                Debug.LogWarning("Cannot open folder, it does not exist: " + folder);
                return;
            }

            Application.OpenURL("file:///" + folder.TrimStart('/'));
        }
    }
}
