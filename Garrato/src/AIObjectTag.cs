/*
 * Editor-created tag asset that lists required factions and marks whether it is position-based.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/AI Object Tag")]
    public class AIObjectTag : ScriptableObject
    {
        public List<Faction> requiredMatchingFactions;

        public bool isPositionBased = true;
    }
}
