/*
 * Holds particle systems scaled by weapon size: applySize by start Y size, applyEmissionScale by
 * shape scale.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    public class ParticleEchantmentEffectComponent : MonoBehaviour
    {
        public List<ParticleSystem> applySize;
        public List<ParticleSystem> applyEmissionScale;
    }
}
