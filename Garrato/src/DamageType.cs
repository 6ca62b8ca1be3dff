/*
 * Identifies damage kinds as assets and pairs them with amounts. A null type counts as a match
 * only for a damage type marked normal.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Garrato/Item/Damage Type")]
public class DamageType : ScriptableObject {
	public string damageName;

	public bool isNormal;

	public bool MatchesDamageType(DamageType damageType) {
		if (damageType != null) return damageType == this;
		return isNormal;
	}
}

[Serializable]
public class DamageValue {
	public DamageType damageType;
	public float value;
}
