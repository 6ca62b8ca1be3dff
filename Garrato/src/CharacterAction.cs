/*
 * Base for per-character behaviours. Initialize binds the character, StartAction marks it running,
 * Update is polled and returns true when finished, and OnStop clears the flag and fires
 * OnComplete. ForceStopAction only clears the flag.
 */
using System;
using Animancer;
using UnityEngine;

namespace Garrato
{
	public abstract class CharacterAction : ScriptableObject
	{
		protected bool isRunning;
		protected CharacterBase character;
		public Action OnComplete;

		public virtual void Initialize(CharacterBase character)
		{
			this.character = character;
		}

		public virtual bool CanRun(CharacterBase character)
		{
			return true;
		}

		public virtual void StartAction()
		{
			isRunning = true;
		}

		public virtual bool Update()
		{
			return true;
		}

		public virtual void OnStop()
		{
			isRunning = false;
			OnComplete?.Invoke();
		}

		public virtual void ForceStopAction()
		{
			isRunning = false;
		}
	}
}
