/*
 * Holds inspector-set height, radius and offset for a character's shield and particle volumes, and
 * exposes them read-only. The shield offset is a single float, while the particle offset is a full
 * vector that defaults to one unit up.
 */
using UnityEngine;

namespace Garrato
{
    public class CharacterBoundsComponent : MonoBehaviour
    {
        [Header("Shield (green)")]
        [SerializeField] private float shieldHeight = 0f;
        [SerializeField] private float shieldRadius = 0f;
        [SerializeField] private float shieldOffset = 0f;

        public float ShieldHeight => shieldHeight;
        public float ShieldRadius => shieldRadius;
        public float ShieldOffset => shieldOffset;


        [Header("Particle (red)")]
        [SerializeField] private float particleHeight = 2.0f;
        [SerializeField] private float particleRadius = 0.5f;
        [SerializeField] private Vector3 particleOffset = Vector3.up;

        public float ParticleHeight => particleHeight;
        public float ParticleRadius => particleRadius;
        public Vector3 ParticleOffset => particleOffset;
    }
}
