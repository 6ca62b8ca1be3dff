using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A shared list of clips kept as one asset, so animation events and item data can point at it.
    /// One clip is picked at random when it is played.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Audio/Audio Clip List")]
    public class RaltadexAudioClipList : ScriptableObject
    {
        public List<RaltadexAudioClip> audioClips = new List<RaltadexAudioClip>();
    }
}
