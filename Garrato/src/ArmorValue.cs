/*
 * Adds every extra armor entry to the flat base armor and returns one total, whatever the damage
 * type of each entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ArmorValue {
	public float baseArmorValue;
	public List<DamageValue> extraArmorValues;

	public float GetTotalArmor() {
		float armor = baseArmorValue;

		foreach (var extraArmor in extraArmorValues) {
			armor += extraArmor.value;
		}

		return armor;
	}
}
