/*
 * Serializable group of audio source distance, rolloff, pitch and pan values. The copy constructor
 * copies every field, so the new instance can be edited without changing its source.
 */
using System;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class AudioSourceSettings
    {
        public float minDistance = 1f;
        public float maxDistance = 500f;

        public AudioRolloffMode rolloffMode;

        public float pitch = 1f;
        public float stereoPan;

        public AudioSourceSettings()
        {
            
        }
        
        public AudioSourceSettings(AudioSourceSettings copy)
        {
            rolloffMode = copy.rolloffMode;
            minDistance = copy.minDistance;
            maxDistance = copy.maxDistance;
            pitch = copy.pitch;
            stereoPan = copy.stereoPan;
        }
    }
}
