/*
 * Describes an inspector layout for the shader named by shaderId. Property boxes contain groups
 * and groups contain properties, each pairing an id with a display name. Boxes and groups may each
 * carry a toggle, marked by hasToggle, with its own id and a keyword flag.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Editor/Garrato Shader Editor Asset")]
    public class GarratoShaderEditorAsset : ScriptableObject
    {
        [System.Serializable]
        public class Property
        {
            public string id;
            public string name;
        }

        [System.Serializable]
        public class PropertyGroup
        {
            public string groupTitle;

            public bool hasToggle;
            public string toggleId;
            public bool isKeywordToggle;

            public Property[] properties;
        }

        [System.Serializable]
        public class PropertyBox
        {
            public string name;

            public bool hasToggle;
            public string toggleName;
            public string toggleId;
            public bool isKeywordToggle;

            public PropertyGroup[] groups;
        }

        public string shaderId;
        public PropertyBox[] propertyBoxes;
    }
}
