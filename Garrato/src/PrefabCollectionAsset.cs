using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Asset holding a prefab list plus rotation settings, created from the Garrato/Editor menu.
    /// </summary>
    [CreateAssetMenu(menuName ="Garrato/Editor/PrefabCollectionAsset")]
    public class PrefabCollectionAsset : ScriptableObject
    {
        public List<GameObject> prefabs;

        [Header("Rotation")]
        public Vector3 rotationOrigin;
        public float rotationAmount = 90f;
    }
}
