using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Keeps references to shaders that are only found by name at runtime (debug views, cinematic
    /// effects), so builds include them.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Single/Shader Resources")]
    public class ShaderResourcesAsset : ScriptableObject
    {
        public List<Shader> shaders = new List<Shader>();

        /// <summary>
        /// The listed shader with this name, or null.
        /// </summary>
        public Shader GetShader(string shaderName)
        {
            foreach (Shader shader in shaders)
            {
                if (shader != null && shader.name == shaderName) return shader;
            }
            return null;
        }
    }
}
