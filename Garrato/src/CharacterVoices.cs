/*
 * Asset mapping each voice kind to its clips and play chance, with optional audio source settings.
 * Both lookups scan voices in order and return the first matching entry, so later duplicates are
 * ignored. They return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Character/VoiceList")]
    public class CharacterVoices : ScriptableObject
	{
		public enum CharacterVoice
		{
			greeting,
			investigateStart,
			investigateSuccess,
			investigateFailure,
			death,
			attack,
			attackStart,
			damage,
			hearSound,
			seeAttack,
			seeSteal,
			pursue,
			idle,
			jump
		}

		[Serializable]
		public class Voice
		{
			public CharacterVoice voice;
			public List<RaltadexAudioClip> clips;
			/// <summary>
			/// Chance from 0 to 1, used when the caller passes no chance of its own; defaults to 1.
			/// </summary>
			public float probability = 1f;
		}

		/// <summary>
		/// When true, settings is handed to the audio source for this list's voices.
		/// </summary>
		public bool customSettings;

		public AudioSourceSettings settings;

		public List<Voice> voices;

		public Voice GetVoice(CharacterVoice voice)
		{
			foreach (Voice entry in voices)
			{
				if (entry.voice == voice)
				{
					return entry;
				}
			}
			return null;
		}

		public List<RaltadexAudioClip> GetVoiceClips(CharacterVoice voice)
		{
			foreach (Voice entry in voices)
			{
				if (entry.voice == voice)
				{
					return entry.clips;
				}
			}
			return null;
		}
	}
}
