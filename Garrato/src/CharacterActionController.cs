/*
 * Keeps one main action and any number of background actions for the character on the same
 * GameObject. It ticks all of them each frame and tears down any action whose Update returns true
 * by calling OnStop, raising onActionStop and destroying it. Background actions come from the
 * character data and its modules at Awake and run alongside the main slot. Starting either kind
 * instantiates asset actions first, then calls Initialize, StartAction and onActionStart in that
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	[RequireComponent(typeof(CharacterBase))]
	public class CharacterActionController : MonoBehaviour
	{
		public Action<CharacterAction> onActionStart;
		public Action<CharacterAction> onActionStop;

		private CharacterBase character;
		private CharacterAction currentMainAction;
		private List<CharacterAction> backgroundActions = new List<CharacterAction>();

		public bool IsPlayingMainAction => currentMainAction != null;

		private void Awake()
		{
			character = GetComponent<CharacterBase>();

			foreach(CharacterAction action in character.characterData.backgroundActions.Get())
			{
				StartBackgroundAction(action, true);
			}

			foreach(CharacterModule module in character.characterData.modules.Get())
			{
				foreach(CharacterAction action in module.backgroundActions.Get())
				{
					StartBackgroundAction(action, true);
				}
			}
		}

		public void StartBackgroundAction(CharacterAction action, bool actionIsAsset)
		{
			if(actionIsAsset)
			{
				action = Instantiate(action);
			}
			action.Initialize(character);
			action.StartAction();
			onActionStart?.Invoke(action);			
			backgroundActions.Add(action);
		}

		/// <summary>
		/// Returns false with no side effects while a main action runs and force is false. With
		/// force, the running action goes through the full stop and destroy sequence before the new
		/// one starts.
		/// </summary>
		public bool StartMainAction(CharacterAction action, bool actionIsAsset, bool force)
		{
			// Ignore if already playing an action.
			if(currentMainAction != null)
			{
				if(force)
				{
					ForceStopCurrentAction();
				}
				else
				{
					return false;
				}
			}
			if(actionIsAsset)
			{
				action = Instantiate(action);
			}
			action.Initialize(character);
			action.StartAction();
			onActionStart?.Invoke(action);			
			currentMainAction = action;
			return true;
		}

		public void ForceStopCurrentAction()
		{
			if(currentMainAction == null)
			{
				return;
			}
			currentMainAction.ForceStopAction();
			currentMainAction.OnStop();
			onActionStop?.Invoke(currentMainAction);
			Destroy(currentMainAction);
			currentMainAction = null;
		}

		void Update()
		{
			if(currentMainAction != null)
			{
				if(currentMainAction.Update())
				{
					currentMainAction.OnStop();
					onActionStop?.Invoke(currentMainAction);
					Destroy(currentMainAction);
					currentMainAction = null;
				}
			}

			for(int i = 0; i < backgroundActions.Count; i++)
			{
				if(backgroundActions[i].Update())
				{
					backgroundActions[i].OnStop();
					onActionStop?.Invoke(backgroundActions[i]);
					Destroy(backgroundActions[i]);
					backgroundActions.RemoveAt(i);
					// Stepping the index back keeps the element that shifted into slot i from
					// being skipped this frame.
					i--;
				}
			}
		}
	}
}
