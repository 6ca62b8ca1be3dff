/*
 * Component save contract with Init and CreateState, saving and loading of a ComponentState tagged
 * with a SaveReason, and an async cost per stack mode.
 */
using Garrato.Utility;
using UnityEngine;

namespace Garrato
{
	public interface IComponentSaver
	{
		void Init();
		public void CreateState();
		public ComponentState SaveState(SaveReason reason);
		public void LoadState(ComponentState saveData, SaveReason reason);
		float GetAsyncCost(SceneSaver.StackMode mode);
	}
}
