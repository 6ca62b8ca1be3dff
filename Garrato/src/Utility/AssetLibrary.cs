/*
 * Loads the single asset named "assetlibrary" from Resources on first access and caches it; the
 * asset holds folder and label lists.
 */
using UnityEngine;

namespace Garrato.Utility
{
    public class AssetLibrary : ScriptableObject
    {
        static AssetLibrary instance;

        public static AssetLibrary Instance
        {
            get
            {
                // Unity's bool check also treats a destroyed instance as missing, so it is
                // reloaded; if the load finds nothing, every access tries again.
                if (!instance)
                {
                    instance = Resources.Load<AssetLibrary>("assetlibrary");
                }

                return instance;
            }
        }

        public string[] rootFolders;
        public string[] blacklistFolders;
        public string[] blacklistLabels;
    }
}
