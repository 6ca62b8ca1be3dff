using System;
using Garrato.Avatar;
using Garrato.Item;
using Animancer;
using UnityEngine;

namespace Garrato.Animation
{	
	/// <summary>
	/// Controls playing animation clips, effects and music cues in-sync.
	/// </summary>
	public class CharacterAnimator : MonoBehaviour
	{
		/// <summary>
		/// Multiply the animation speed by this number. Bigger number is faster animation.
		/// </summary>
		public EventStack<float> ModifyAnimationSpeed = new EventStack<float>();

		/// <summary>
		/// Set by Init. Update and every other method here read character.avatar, so calling them
		/// before Init throws.
		/// </summary>
		public CharacterBase character;
		/// <summary>
		/// Written on every play and cleared on every stop, so it tracks the latest override
		/// request and not what is actually still fading.
		/// </summary>
		private AnimationClipSelection overridingAnimation; // The current override animation that is playing
		private bool isPaused;
		private Coroutine stunRoutine;

		public void Init(CharacterBase character)
		{
			this.character = character;
		}

		/// <summary>
		/// A combined speed of exactly zero pauses the whole playable graph. Any other value
		/// resumes it.
		/// </summary>
		private void Update() 
		{
			// The stack starts from 1, so with no modifiers the animation runs at normal speed.
			float speed = ModifyAnimationSpeed.RunStack (1f);
			if (speed == 0) 
			{
				// isPaused makes sure pausing and unpausing run only once for each change.
				if(!isPaused)
				{
					// The graph is evaluated once before pausing, so the pose at the moment of the
					// pause is applied.
					character.avatar.characterAnimator.animancer.Playable.Evaluate();
					character.avatar.characterAnimator.animancer.Playable.PauseGraph();
					isPaused = true;
				}
			}
			else 
			{
				if(isPaused)
				{
					character.avatar.characterAnimator.animancer.Playable.UnpauseGraph();
					// Evaluating right after unpausing applies the current pose in the same frame.
					character.avatar.characterAnimator.animancer.Playable.Evaluate();
					isPaused = false;
				}
			}
		}

		/// <summary>
		/// Ends the character's stunned state after the provided time.
		/// </summary>
		/// <param name="stunTime">How long to be in this state in seconds</param>
		public void StartStun(float stunTime)
		{
			if (stunRoutine != null)
				StopCoroutine (stunRoutine);
			stunRoutine = StartCoroutine (StunTimer (stunTime));
		}

		/// <summary>
		/// The timer belongs to this component, so disabling or destroying it stops the coroutine
		/// and OnStunStop is never called.
		/// </summary>
		private System.Collections.IEnumerator StunTimer(float stunTime)
		{
			yield return new WaitForSeconds (stunTime);
			character.OnStunStop ();
		}

		/// <summary>
		/// Plays an animation on top of the main animation, which will override the main animations on layers that the override is using.
		/// </summary>
		/// <param name="animation">The name of the animation to play</param>
		/// <param name="fadeSpeed">The time, in seconds, this animation should blend in. Put a full second for weapon animations, 0.5 for other ones</param>
		public void PlayOverridingAnimation(AnimationClipSelection animation, float fadeSpeed, bool sheathWeapon = true, Action onReady = null, Action onComplete = null, AvatarMask mask = null)
		{
			// Only an ItemHandStateHandler can be forced to sheath. For any other handler the
			// override starts straight away.
			var weapon = character.CurrentHandStateHandler as ItemHandStateHandler;
			if (sheathWeapon && weapon != null)
            {
				// When a sheath is needed, the override starts and onReady runs only once
				// ForceSheath calls back, so both may happen some frames later.
				weapon.ForceSheath(() =>
				{
					overridingAnimation = animation;
					// Passing true lets the avatar animator fade the override out by itself when
					// the clip ends, and then run onComplete.
					character.avatar.characterAnimator.PlayOverridingAnimation(animation, fadeSpeed, true, onComplete, mask);
					onReady?.Invoke();
				});
            }
			else
            {
				overridingAnimation = animation;
				character.avatar.characterAnimator.PlayOverridingAnimation(animation, fadeSpeed, true, onComplete, mask);
				onReady?.Invoke();
			}
		}

		/// <summary>
		/// Plays an animation on top of the main animation, which will override the main animations on layers that the override is using.
		/// </summary>
		/// <param name="animation">The name of the animation to play</param>
		/// <param name="fadeSpeed">The time, in seconds, this animation should blend in. Put a full second for weapon animations, 0.5 for other ones</param>
		public void PlayLoopedOverridingAnimation(AnimationClipSelection animation, float fadeSpeed, bool sheathWeapon = true, Action onReady = null, AvatarMask mask = null)
		{
			var weapon = character.CurrentHandStateHandler as ItemHandStateHandler;
			if (sheathWeapon && weapon != null)
			{
				weapon.ForceSheath(() =>
				{
					overridingAnimation = animation;
					// Passing false keeps the override playing until one of the
					// StopOverridingAnimation overloads is called.
					character.avatar.characterAnimator.PlayOverridingAnimation(animation, fadeSpeed, false, null, mask);
					onReady?.Invoke();
				});
			}
			else
			{
				overridingAnimation = animation;
				character.avatar.characterAnimator.PlayOverridingAnimation(animation, fadeSpeed, false, null, mask);
				onReady?.Invoke();
			}
		}

		/// <summary>
		/// Stop an overriding animation on layers that the override is using.
		/// </summary>
		/// <param name="animation">The animation to stop</param>
		/// <param name="fadeSpeed">The time, in seconds, this animation should blend out from full strength. Put the same value that was used when playing this animation</param>
		public void StopOverridingAnimation(AnimationClipSelection animation, float fadeSpeed)
		{
			// The avatar animator only fades out when the playing clip matches this one, but the
			// local reference is cleared either way.
			character.avatar.characterAnimator.StopOverridingAnimation(fadeSpeed, animation);
			overridingAnimation = null;
		}

		/// <summary>
		/// Stop an overriding animation on layers that the override is using.
		/// </summary>
		/// <param name="fadeSpeed">The time, in seconds, this animation should blend out from full strength. Put the same value that was used when playing this animation</param>
		public void StopOverridingAnimation(float fadeSpeed)
		{
			character.avatar.characterAnimator.StopOverridingAnimation(fadeSpeed);
			overridingAnimation = null;
		}
	}
}
