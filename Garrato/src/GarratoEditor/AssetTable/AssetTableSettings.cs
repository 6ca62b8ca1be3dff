/*
 * Editor settings asset describing asset tables. Each table names a base type, a category, a sort
 * field and its columns, with the widths and the field each column shows. An extra label names
 * assets to leave out.
 */
namespace GarratoEditor.AssetTable {
    using UnityEngine;
    using System.Collections.Generic;
    using Garrato;
    using Sirenix.OdinInspector;
    using Sirenix.Serialization;

    [CreateAssetMenu(menuName = "Garrato/Editor/Asset Table Settings")]
    public class AssetTableSettings : SerializedScriptableObject {
        private static AssetTableSettings tableSettings;

        /// <summary>
        /// Loads an asset named AssetTableSettings from Resources on first access and caches it. If
        /// none is found, the field stays null and the load is retried on the next access.
        /// </summary>
        public static AssetTableSettings Instance {
            get {
                if (tableSettings == null) {
                    tableSettings = Resources.Load<AssetTableSettings>("AssetTableSettings");
                }
                return tableSettings;
            }
        }
        [OdinSerialize] public List<AssetTableType> tables;
        public string ignoreLabel = "NoLibrary";
    }

    [System.Serializable]
    public class AssetTableType {
        public string name;
        public string category;
        public string sortByField;
        public ParameterizedObject baseType;
        public List<AssetTableColumn> columns;
    }

    [System.Serializable]
    public class AssetTableColumn {
        public string name;
        public float width;
        public float minWidth;
        public string fieldName;
    }

}
