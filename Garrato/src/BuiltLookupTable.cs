using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// The table of every game asset that saves and serialized data refer to by GUID string
    /// (character and item data, quests, factions, weather, prefabs...). It is built in the editor
    /// from the folders of the <see cref="Utility.AssetLibrary"/> and shipped as the "lookup-table"
    /// resource, so builds can resolve asset references without the asset database.
    /// </summary>
    [ScanClassForReload]
    public class BuiltLookupTable : ScriptableObject
    {
        [ClearOnReload]
        private static BuiltLookupTable instance;

        /// <summary>
        /// Asset GUIDs, paired by index with <see cref="assets"/>.
        /// </summary>
        public List<string> guids = new List<string>();
        public List<Object> assets = new List<Object>();

        private Dictionary<string, Object> assetsByGuid;
        private Dictionary<Object, string> guidsByAsset;
        private int builtGuidCount;
        private int builtAssetCount;

        /// <summary>
        /// The loaded table: the one most recently enabled, otherwise the "lookup-table" resource.
        /// Null when neither exists.
        /// </summary>
        public static BuiltLookupTable Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<BuiltLookupTable>("lookup-table");
                }
                return instance;
            }
        }

        private void OnEnable()
        {
            instance = this;
            assetsByGuid = null;
            guidsByAsset = null;
        }

        /// <summary>
        /// Whether <paramref name="asset"/> has a GUID in the table.
        /// </summary>
        public bool IsInTable(Object asset)
        {
            if (asset == null) return false;
            BuildMaps();
            return guidsByAsset.ContainsKey(asset);
        }

        /// <summary>
        /// The GUID of <paramref name="asset"/>, or null when it is not in the table.
        /// </summary>
        public string GetGuid(Object asset)
        {
            if (asset == null) return null;
            BuildMaps();
            string guid;
            return guidsByAsset.TryGetValue(asset, out guid) ? guid : null;
        }

        /// <summary>
        /// The asset with GUID <paramref name="guid"/>, or null when there is none.
        /// </summary>
        public Object GetValue(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return null;
            BuildMaps();
            Object asset;
            return assetsByGuid.TryGetValue(guid, out asset) ? asset : null;
        }

        /// <summary>
        /// Every entry of the table, GUID to asset.
        /// </summary>
        public Dictionary<string, Object> GetAssets()
        {
            BuildMaps();
            return assetsByGuid;
        }

        /// <summary>
        /// Every asset of type <typeparamref name="T"/> in the loaded table, in table order; empty
        /// when no table is loaded.
        /// </summary>
        public static List<T> GetAssetsOfType<T>() where T : Object
        {
            var result = new List<T>();
            BuiltLookupTable table = Instance;
            if (table == null) return result;
            foreach (Object asset in table.assets)
            {
                T typed = asset as T;
                if (typed != null) result.Add(typed);
            }
            return result;
        }

        /// <summary>
        /// Builds the GUID and asset maps from the lists, again whenever the lists changed size.
        /// </summary>
        private void BuildMaps()
        {
            if (assetsByGuid != null && builtGuidCount == guids.Count && builtAssetCount == assets.Count) return;

            assetsByGuid = new Dictionary<string, Object>();
            guidsByAsset = new Dictionary<Object, string>();
            builtGuidCount = guids.Count;
            builtAssetCount = assets.Count;
            int count = Mathf.Min(guids.Count, assets.Count);
            for (int i = 0; i < count; i++)
            {
                string guid = guids[i];
                Object asset = assets[i];
                if (string.IsNullOrEmpty(guid) || asset == null) continue;
                assetsByGuid[guid] = asset;
                if (!guidsByAsset.ContainsKey(asset)) guidsByAsset[asset] = guid;
            }
        }
    }
}
