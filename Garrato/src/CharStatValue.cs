/*
 * Derives an integer stat from a float base and a set of mods keyed by GUID. The stat is
 * recomputed after every change, and OnValueChange is raised only when the rounded result changes.
 * Callers keep the GUID from AddMod to edit or remove that mod later. Saved state carries the base
 * value only.
 */
using System;
using System.Collections.Generic;
using Sirenix.Serialization;
using UnityEngine;

[Serializable]
public class CharStatValue {
	public delegate void OnValueChangeEvent();
	public event OnValueChangeEvent OnValueChange;
	
	[Serializable]
	public struct CharStatValueState {
		public float baseValue;
	}
	
	[SerializeField]
	protected float baseValue;

	public string id;

	public float valueCap;

	private int calculatedValue;

	[OdinSerialize]
	private Dictionary<string, CharStatMod> mods;


	public CharStatValue(float baseValue, string id, float valueCap = -1) {
		this.baseValue = baseValue;
		this.id = id;
		this.valueCap = valueCap;

		RecalculateValue();
	}

	/// <summary>
	/// Copies the reference to the source's mods dictionary, so both instances share one mod set. A
	/// change made through one shows in the other's Value only after that one recalculates.
	/// </summary>
	public CharStatValue(CharStatValue value) {
		this.baseValue = value.baseValue;
		this.mods = value.mods;
		this.id = value.id;
		this.valueCap = value.valueCap;

		RecalculateValue();
	}

	private void RecalculateValue() {
		float currentVal = calculatedValue;
		
		if (mods == null)
			mods = new Dictionary<string, CharStatMod>();

		float val = baseValue;

		// Mods apply in dictionary enumeration order, which matters when kinds mix. Base 10 with
		// +5 then ×2 gives 30; with ×2 then +5 it gives 25.
		foreach (var mod in mods) {
			val = ApplyModValue(mod.Value, val);
		}

		// A negative result becomes 0 before it is rounded to the int that Value exposes.
		if (val < 0) val = 0;

		calculatedValue = Mathf.RoundToInt(val);

		if (OnValueChange != null && currentVal != calculatedValue) {
			OnValueChange();
		}
	}

	/// <summary>
	/// Gets the value after mods.
	/// </summary>
	public int Value => calculatedValue;

	/// <summary>
	/// Gets or sets the base value.
	/// </summary>
	public float BaseValue {
		get => baseValue;
		set {
			// A cap of zero or below, such as the default -1, means no cap. With a cap of 100,
			// setting 120 stores 100; there is no lower bound on the base itself.
			baseValue = valueCap > 0 ? Mathf.Min(value, valueCap) : value;
			RecalculateValue();
		}
	}

	/// <summary>
	/// Gets a list of value mods.
	/// </summary>
	public Dictionary<string, CharStatMod> Mods {
		get {
			if (mods == null)
				mods = new Dictionary<string, CharStatMod>();
			
			return mods;
		}
	}

	/// <summary>
	/// Adds a mod.
	/// </summary>
	public string AddMod(CharStatMod mod) {
		string guid = Guid.NewGuid().ToString();
		
		Mods.Add(guid, mod);
		
		RecalculateValue();

		return guid;
	}

	/// <summary>
	/// Gets a mod via a guid.
	/// </summary>
	public CharStatMod GetMod(string guid) {
		if (Mods.ContainsKey(guid)) {
			return Mods[guid];
		}

		return null;
	}

	/// <summary>
	/// Edits a mod via a guid.
	/// </summary>
	public void EditMod(string guid, float value) {
		// An unknown guid changes nothing. Only the value field is changed, so editing a function
		// mod leaves its result the same.
		if (Mods.ContainsKey(guid)) {
			Mods[guid].value = value;
		}
		
		RecalculateValue();
	}

	/// <summary>
	/// Removes a mod via a guid.
	/// </summary>
	public void RemoveMod(string guid) {
		if (Mods.ContainsKey(guid)) {
			Mods.Remove(guid);
		}

		RecalculateValue();
	}

	/// <summary>
	/// Removes all mods.
	/// </summary>
	public void RemoveAllMods() {
		mods = new Dictionary<string, CharStatMod>();
		RecalculateValue();
	}

	/// <summary>
	/// Any type other than addition or multiplication runs the function, which such a mod must
	/// carry.
	/// </summary>
	private static float ApplyModValue(CharStatMod mod, float val) {
		if (mod.modType == CharStatMod.ModType.addition) return val + mod.value;
		if (mod.modType == CharStatMod.ModType.multiplication) return val * mod.value;

		return mod.function(val);
	}

	public CharStatValueState SaveState() {
		return new CharStatValueState() {
			baseValue = baseValue
		};
	}

	public void LoadState(CharStatValueState state) {
		BaseValue = state.baseValue;
	}
}

[Serializable]
public class CharStatMod {
	public enum ModType {
		addition,
		multiplication,
		function,
		// Other names callers use for the same kinds.
		Add = addition,
		ADDITION = addition,
		/// <summary>
		/// Aliases share the underlying values, so a Percent mod multiplies by value directly: 1.1
		/// raises the stat by 10%.
		/// </summary>
		Percent = multiplication,
		MULTIPLICATION = multiplication
	}

	public ModType modType;
	public float value;
	public Func<float, float> function;
	public string tooltip;

	public CharStatMod(ModType modType, float value, string tooltip = null) {
		this.modType = modType;
		this.value = value;
		this.tooltip = tooltip;
	}

	public CharStatMod(ModType modType, Func<float, float> function, string tooltip = null) {
		this.modType = modType;
		this.function = function;
		this.tooltip = tooltip;
	}
}
