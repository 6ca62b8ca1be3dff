/*
 * Component that tags an object with a material and returns the clips that material defines for a
 * given external material.
 */
using UnityEngine;
using System.Collections.Generic;
using Garrato.Audio;

namespace Garrato.Audio
{
    public class MaterialSoundObject : MonoBehaviour
    {
        public MaterialSound material;

        protected virtual bool ShowMaterialSlot()
        {
            return true;
        }

        public virtual List<RaltadexAudioClip> GetFootstep(MaterialSound external, Vector3 position)
        {
            // Returns null rather than an empty list when either material is missing or no pairing
            // exists; the position argument is not used here.
            if (external == null || material == null) return null;

            MaterialSound.MaterialInteraction interaction = material.GetInteraction(external);
            if (interaction == null) return null;

            return interaction.sounds;
        }
    }

}
