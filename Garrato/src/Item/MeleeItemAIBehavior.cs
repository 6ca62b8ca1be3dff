/*
 * Asset-menu data object holding melee AI tuning values. It has min/max ranges for attack delay,
 * aim time and parry durations, attack distance limits, and chances for hard attacks, waiting,
 * parrying and idle parrying. It contains no logic, so how the pairs are sampled is decided by
 * whatever reads it.
 */
using UnityEngine;

namespace Garrato.Item
{
    [CreateAssetMenu(menuName = "Garrato/Item/AI/Melee Item AI Behaviour")]
    public class MeleeItemAIBehavior : ItemAIBehaviour
    {
        [Header("Attack Delay")]
        public float attackDelayMin;
        public float attackDelayMax;

        [Header("Aim Time")]
        public float hardAttackChance;
        public float aimTimeMin;
        public float aimTimeMax;

        [Header("Attack Settings")]
        public float minAttackDistance = 0f;
        public float maxAttackDistance;
        public float attackAimOffset = 0.25f;
        public float attackTime;
        public float rotateSpeed;
        public float waitChance = 0f;

        [Header("Instant Parry")]
        [Range(0,1)]
        public float instantParryProbabilityLow;
        [Range(0,1)]
        public float instantParryProbabilityHigh;

        [Header("Parry")]
        public float parryChance = 1f;
        public float parryDistance = 1f;

        public float instantMinParryTime = 0.5f;
        public float instantMaxParryTime = 1f;

        public float idleMinParryTime = 0.5f;
        public float idleMaxParryTime = 1f;

        [Header("Idle Parrying")]
        public float idleParryProbability;

        public float pursueVoiceDelay = 5.0f;
    }
}
