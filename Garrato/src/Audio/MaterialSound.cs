/*
 * Asset that maps another material to the clips played when the two meet; each entry pairs one
 * material with its sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Audio
{
    [CreateAssetMenu(menuName = "Garrato/Audio/Material Sound")]
    public class MaterialSound : ScriptableObject
    {
        public List<MaterialInteraction> interactions;

        public MaterialInteraction GetInteraction(MaterialSound material)
        {
            // Matches by asset reference and returns the first matching entry, or null when none
            // matches.
            return interactions.Find(i => i.material == material);
        }

        [Serializable]
        public class MaterialInteraction
        {
            public MaterialSound material;
            public List<RaltadexAudioClip> sounds;
        }
    }
}
