/*
 * Asset holding a plain list of material sound assets, with no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Audio
{
    [CreateAssetMenu(menuName = "Garrato/Audio/Material Sound List")]
    public class MaterialSoundList : ScriptableObject
    {
        public List<MaterialSound> materialSounds;
    }
}
