/*
 * Holds per-variant data as a ScriptableObject asset: how collision is built, rendering and static
 * flags, an optional material list with a flag to apply it, tags, and where the result is saved.
 */
using System.Collections.Generic;
using UnityEngine;

using Garrato.Audio;

namespace Garrato
{
    /// <summary>
    /// Per-variant settings asset created from the Garrato menu.
    /// </summary>
    [CreateAssetMenu(fileName = "variant settings", menuName = "Garrato/VariantSettings")]
    public class VariantSettings : ScriptableObject
    {
        /// <summary>
        /// None, BoxCollision or MeshCollision selects the collider kind; castShadows and
        /// autoSavePath default to true, the other flags to false.
        /// </summary>
        public enum CollisionType { None, BoxCollision, MeshCollision }
        public CollisionType collisionType;
        public bool distantObject;
        public MaterialSound materialSound;
        public bool enableStatic;
        public bool castShadows = true;
        public bool applyMaterials;
        public List<Material> materials = new List<Material>();
        public List<string> tags;
        public bool autoSavePath = true;
        public string savePath;
    }
}
