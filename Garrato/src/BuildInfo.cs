using System;
using System.IO;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Facts about the build that the build step writes next to the player as buildinfo.json.
    /// </summary>
    [Serializable]
    public class BuildInfo
    {
        public const string FileName = "buildinfo.json";

        public bool enableOcclusion;

        /// <summary>
        /// Returns null when the build wrote no build info.
        /// </summary>
        public static BuildInfo ReadBuildInfoFromFile()
        {
            string path = Path.Combine(Application.streamingAssetsPath, FileName);
            if (!File.Exists(path))
            {
                return null;
            }
            return JsonUtility.FromJson<BuildInfo>(File.ReadAllText(path));
        }
    }

    /// <summary>
    /// Settings of the build that the build step writes next to the player as buildsettings.json;
    /// without that file every setting keeps its default.
    /// </summary>
    [Serializable]
    public class BuildSettingsFile
    {
        public const string FileName = "buildsettings.json";

        private static BuildSettingsFile instance;

        public static BuildSettingsFile Instance => instance ?? ReadBuildSettingsFromFile();

        public bool enableDebugTools;
        public bool showcaseMode;
        /// <summary>
        /// 0 is the normal difficulty; its sign makes characters' health higher or lower.
        /// </summary>
        public float difficultyScale;

        public static BuildSettingsFile ReadBuildSettingsFromFile()
        {
            string path = Path.Combine(Application.streamingAssetsPath, FileName);
            instance = File.Exists(path) ? JsonUtility.FromJson<BuildSettingsFile>(File.ReadAllText(path)) : new BuildSettingsFile();
            return instance;
        }
    }
}
