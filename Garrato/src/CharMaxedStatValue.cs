/*
 * Keeps a current value between zero and a modded maximum held in a CharStatValue, and snapshots
 * both for saving. Each setter clamps again, so lowering the maximum pulls the current value down
 * with it.
 */
using System;
using Garrato;
using UnityEngine;

[Serializable]
public class CharMaxedStatValue {
	public struct CharMaxedStatValueState {
		public CharStatValue.CharStatValueState maximumValueState;
		public float value;
		public void FillValue() {
			value = maximumValueState.baseValue;
		}
	}

	public CharStatValue MaximumValue {
		get { return maximumValue; }
		set {
			maximumValue = value;
			UpdateValue();
		}
	}
	private CharStatValue maximumValue;
    
	public float Value {
		get { return value; }
		set {
			this.value = value;
			UpdateValue();
		}
	}
	private float value;

	public float Percentage => maximumValue.Value == 0 ? 0 : value / maximumValue.Value;

	public EventStack<float> FutureDelta { get; private set; } = new EventStack<float>();

	/// <summary>
	/// The maximum is set before the value so the first clamp measures against it. A value above
	/// the maximum starts at the maximum.
	/// </summary>
	public CharMaxedStatValue(float value, float maximumValue) {
		MaximumValue = new CharStatValue(maximumValue, "");
		Value = value;
	}

	private void UpdateValue() {
		if (value > maximumValue.Value) {
			value = maximumValue.Value;
		}

		if (value < 0) {
			value = 0;
		}
	}

	public CharMaxedStatValueState SaveState() {
		return new CharMaxedStatValueState() {
			maximumValueState = maximumValue.SaveState(),
			value = value,
		};
	}

	/// <summary>
	/// The maximum's base is restored first and the value then goes through the setter, so it is
	/// clamped to the restored maximum.
	/// </summary>
	public void LoadState(CharMaxedStatValueState state) {
		MaximumValue.LoadState(state.maximumValueState);
		Value = state.value;
	}
}
