/*
 * Asset-menu data object holding ranged AI tuning: min/max attack delay, min/max aim time and a
 * single attack time. It has no logic of its own.
 */
using UnityEngine;

namespace Garrato.Item
{
    [CreateAssetMenu(menuName = "Garrato/Item/AI/Ranged Item AI Behaviour")]
    public class RangedItemAIBehavior : ItemAIBehaviour
    {
        [Header("Attack Delay")]
        public float attackDelayMin;
        public float attackDelayMax;

        [Header("Aim Time")]
        public float aimTimeMin;
        public float aimTimeMax;

        [Header("Base Settings")]
        public float attackTime;
    }
}
