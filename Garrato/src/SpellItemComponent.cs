/*
 * Exposes a scene-assigned transform that marks where a spell item's particles appear.
 */
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    public class SpellItemComponent : MonoBehaviour
    {
        [SerializeField]
        private Transform particlesSpawnTransform;

        public Transform ParticlesSpawnTransform => particlesSpawnTransform;
    }
}
