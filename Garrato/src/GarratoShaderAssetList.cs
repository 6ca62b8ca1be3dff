/*
 * Loads the shader editor list asset from a Resources folder on first access and caches it in a
 * static field. If the asset is missing, Resources.Load returns null, and loading is retried on
 * the next access.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Editor/Garrato Shader Asset List")]
    public class GarratoShaderAssetList : ScriptableObject
    {
        static GarratoShaderAssetList instance;

        public static GarratoShaderAssetList Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<GarratoShaderAssetList>("shader-editors");
                }
                return instance;
            }
        }

        public System.Collections.Generic.List<GarratoShaderEditorAsset> editors;
    }
}
