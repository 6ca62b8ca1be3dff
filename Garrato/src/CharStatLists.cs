/*
 * Turns inspector data for attributes and skills into keyed CharStatValue collections.
 * CharAttributes and CharSkills fill the shared CharStatList dictionary and ordered list together,
 * using ids from CoreStats. CharStatList flattens base values into an "id,value;" string for
 * saving and reads it back. CharMajorSkillsDataList converts between boolean flags and a list of
 * the same ids. Loading needs the stats to exist already, so Init or the skills constructor must
 * run before LoadState.
 */
using System;
using System.Collections.Generic;
using Garrato;
using UnityEngine;
using Random = System.Random;

[Serializable]
public class CharAttributeDataList {
	public float endurance = 1;
	public float strength = 1;
	public float charisma = 1;
	public float agility = 1;
	public float intelligence = 1;

	public float healthMultiplier = 1;
	public float staminaMultiplier = 1;
	public float manaMultiplier = 1;
	public float speedMultiploer = 1;
	public float damageMultiplier = 1;

	/// <summary>
	/// Sums only the five attributes; the multiplier fields are not part of the total.
	/// </summary>
	public float GetTotal() {
		return endurance + strength + charisma + agility + intelligence;
	}

	/// <summary>
	/// An attribute above its default of 1 marks the data as hand-assigned points.
	/// CharAttributes.Init then stores them as they are instead of treating them as proportional
	/// weights.
	/// </summary>
	public bool IsPlayerCreation() {
		return endurance > 1 || strength > 1 || charisma > 1 || agility > 1 || intelligence > 1;
	}
}

[Serializable]
public class CharSkillsDataList {
	[Header("Physical")]
	public int heavyArmor = 1;
	public int lightArmor = 1;
	public int fineWeapon = 1;
	public int lightWeapon = 1;
	public int heavyWeapon = 1;

	[Header("Magic")]
	public int elementalMagic = 1;
	public int psychicMagic = 1;
	public int restorationMagic = 1;
	public int alterationMagic = 1;
	public int conjurationMagic = 1;

	/// <summary>
	/// CharSkills stores sneak under the CoreStats.stealth id.
	/// </summary>
	[Header("Other")]
	public int sneak = 1;
	public int thievery = 1;
	public int marksman = 1;
	public int speech = 1;
	public int alchemy = 1;
}

/// <summary>
/// Each flag maps to a CoreStats id. heavyWeapon is part of GetMajorSkills and SetMajorSkills.
/// </summary>
[Serializable]
public class CharMajorSkillsDataList {
	public bool heavyArmor = false;
	public bool lightArmor = false;
	public bool fineWeapon = false;
	public bool lightWeapon = false;
	public bool heavyWeapon = false;

	public bool alchemy = false;

	public bool stealth = false;
	public bool thievery = false;
	public bool marksman = false;
	public bool speech = false;

	public bool elementalMagic = false;
	public bool alterationMagic = false;
	public bool psychicMagic = false;
	public bool conjurationMagic = false;
	public bool restorationMagic = false;

	/// <summary>
	/// Builds the id list in a fixed order that differs slightly from the field order, with
	/// lightWeapon before fineWeapon. If every flag is false, the result is an empty list.
	/// </summary>
	public List<string> GetMajorSkills() {
		List<string> skills = new List<string>();
		
		if (heavyArmor) skills.Add(CoreStats.heavyArmor);
		if (lightArmor) skills.Add(CoreStats.lightArmor);
		if (lightWeapon) skills.Add(CoreStats.lightWeapon);
		if (fineWeapon) skills.Add(CoreStats.fineWeapon);
		if (heavyWeapon) skills.Add(CoreStats.heavyWeapon);
		if (alchemy) skills.Add(CoreStats.alchemy);
		if (stealth) skills.Add(CoreStats.stealth);
		if (thievery) skills.Add(CoreStats.thievery);
		if (marksman) skills.Add(CoreStats.marksman);
		if (speech) skills.Add(CoreStats.speech);
		if (elementalMagic) skills.Add(CoreStats.elementalMagic);
		if (alterationMagic) skills.Add(CoreStats.alterationMagic);
		if (psychicMagic) skills.Add(CoreStats.psychicMagic);
		if (conjurationMagic) skills.Add(CoreStats.conjurationMagic);
		if (restorationMagic) skills.Add(CoreStats.restorationMagic);

		return skills;
	}

	/// <summary>
	/// Only switches flags on. Ids missing from the list leave flags as they were, and unknown ids
	/// and duplicates have no effect, so clearing needs a new instance or manual resets.
	/// </summary>
	public void SetMajorSkills(List<string> skills) {
		foreach (var skill in skills) {
			if (skill == CoreStats.heavyArmor) heavyArmor = true;
			if (skill == CoreStats.lightArmor) lightArmor = true;
			if (skill == CoreStats.lightWeapon) lightWeapon = true;
			if (skill == CoreStats.fineWeapon) fineWeapon = true;
			if (skill == CoreStats.heavyWeapon) heavyWeapon = true;
			if (skill == CoreStats.alchemy) alchemy = true;
			if (skill == CoreStats.stealth) stealth = true;
			if (skill == CoreStats.thievery) thievery = true;
			if (skill == CoreStats.marksman) marksman = true;
			if (skill == CoreStats.speech) speech = true;
			if (skill == CoreStats.elementalMagic) elementalMagic = true;
			if (skill == CoreStats.alterationMagic) alterationMagic = true;
			if (skill == CoreStats.psychicMagic) psychicMagic = true;
			if (skill == CoreStats.conjurationMagic) conjurationMagic = true;
			if (skill == CoreStats.restorationMagic) restorationMagic = true;
		}
	}
}

public class CharStatList {
	public Dictionary<string, CharStatValue> stats { get; protected set; }
	public List<CharStatValue> statList { get; protected set; }

	/// <summary>
	/// An unknown id throws KeyNotFoundException from the dictionary indexer; AddOrGetGetStat
	/// creates the stat instead.
	/// </summary>
	public CharStatValue GetStat(string id) {
		return stats[id];
	}

	/// <summary>
	/// A missing stat is created with the given default and a cap of -1, which leaves its BaseValue
	/// uncapped.
	/// </summary>
	public CharStatValue AddOrGetGetStat(string id, int defaultValue = 0) {
		if (!stats.ContainsKey(id)) {
			AddStat(new CharStatValue(defaultValue, id, -1));
		}
		return stats[id];
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate id before the list is touched, so the dictionary and
	/// the ordered list stay in step.
	/// </summary>
	public void AddStat(CharStatValue stat) {
		stats.Add(stat.id, stat);
		statList.Add(stat);
	}

	/// <summary>
	/// Saves base values only and drops mods. Two stats give, for example, "strength,5;agility,3;"
	/// with a trailing separator.
	/// </summary>
	public string SaveState() {
		string valueString = "";

		foreach (var stat in stats) {
			CharStatValue.CharStatValueState val = stat.Value.SaveState();
			
			valueString += string.Format("{0},{1};", stat.Key, val.baseValue);
		}

		return valueString;
	}

	public void LoadState(string state) {
		// Splitting on ';' leaves an empty last piece, which splits into one element and fails the
		// length check.
		foreach (var valueState in state.Split(';')) {
			string[] splitVals = valueState.Split(',');

			if (splitVals.Length == 2) {
				CharStatValue.CharStatValueState value = new CharStatValue.CharStatValueState();
				value.baseValue = float.Parse(splitVals[1]);
			
				// Every saved id must already exist or GetStat throws. The value passes through
				// BaseValue, so the stat's cap applies on load.
				GetStat(splitVals[0]).LoadState(value);
			}
		}
	}
}

public class CharAttributes : CharStatList {
	/// <summary>
	/// Creates empty collections only. Init must run once to add the five attributes, and a second
	/// call throws on the duplicate ids.
	/// </summary>
	public CharAttributes() {
		stats = new Dictionary<string, CharStatValue>();
		statList = new List<CharStatValue>();
	}

	public void Init(CharAttributeDataList data) {
		int levelCap = RPGBalance.Instance.attributeLevelCap;

		// Hand-assigned values are stored directly. The constructor does not apply the cap; only
		// later BaseValue writes do.
		if (data.IsPlayerCreation()) {
			AddStat(new CharStatValue(data.endurance, CoreStats.endurance, levelCap));
			AddStat(new CharStatValue(data.strength, CoreStats.strength, levelCap));
			AddStat(new CharStatValue(data.charisma, CoreStats.charisma, levelCap));
			AddStat(new CharStatValue(data.agility, CoreStats.agility, levelCap));
			AddStat(new CharStatValue(data.intelligence, CoreStats.intelligence, levelCap));
		} else {
			// Otherwise each attribute gets a share of the level cap in proportion to its weight.
			float totalMultiplier = data.GetTotal();

			int endurance = CalcInitVal(data.endurance, totalMultiplier);
			int strength = CalcInitVal(data.strength, totalMultiplier);
			int charisma = CalcInitVal(data.charisma, totalMultiplier);
			int agility = CalcInitVal(data.agility, totalMultiplier);
			int intelligence = CalcInitVal(data.intelligence, totalMultiplier);

			AddStat(new CharStatValue(endurance, CoreStats.endurance, levelCap));
			AddStat(new CharStatValue(strength, CoreStats.strength, levelCap));
			AddStat(new CharStatValue(charisma, CoreStats.charisma, levelCap));
			AddStat(new CharStatValue(agility, CoreStats.agility, levelCap));
			AddStat(new CharStatValue(intelligence, CoreStats.intelligence, levelCap));
		}
	}

	/// <summary>
	/// Example with a cap of 100 and 10 starting points: weights 1, 1, 0.5, 0.5 and 0 total 3.
	/// Endurance gets round(1/3 × 100) + 10 = 43, charisma gets round(0.5/3 × 100) + 10 = 27, and
	/// each is then limited to the cap.
	/// </summary>
	private int CalcInitVal(float amount, float totalAmount) {
		int levelCap = RPGBalance.Instance.attributeLevelCap;
		int multiplier = RPGCalculations.attStartingPoints;
		return Mathf.Min(Mathf.RoundToInt(((amount / totalAmount) * levelCap)) + multiplier, levelCap);
	}
}

public class CharSkills : CharStatList {
	/// <summary>
	/// The default data gives every skill a base of 1.
	/// </summary>
	public CharSkills() : this(new CharSkillsDataList()) { }

	public CharSkills(CharSkillsDataList skillData) {
		stats = new Dictionary<string, CharStatValue>();
		statList = new List<CharStatValue>();
		
		int levelCap = RPGBalance.Instance.skillLevelCap;

		// Armor
		AddStat(new CharStatValue(skillData.heavyArmor, CoreStats.heavyArmor, levelCap));
		AddStat(new CharStatValue(skillData.lightArmor, CoreStats.lightArmor, levelCap));
		
		// Weapon
		AddStat(new CharStatValue(skillData.fineWeapon, CoreStats.fineWeapon, levelCap));
		AddStat(new CharStatValue(skillData.lightWeapon, CoreStats.lightWeapon, levelCap));
		AddStat(new CharStatValue(skillData.heavyWeapon, CoreStats.heavyWeapon, levelCap));

		// Misc
		AddStat(new CharStatValue(skillData.alchemy, CoreStats.alchemy, levelCap));
		// The sneak field feeds the stealth id, so the field name and the stored id differ.
		AddStat(new CharStatValue(skillData.sneak, CoreStats.stealth, levelCap));
		AddStat(new CharStatValue(skillData.thievery, CoreStats.thievery, levelCap));
		AddStat(new CharStatValue(skillData.marksman, CoreStats.marksman, levelCap));
		AddStat(new CharStatValue(skillData.speech, CoreStats.speech, levelCap));
		
		// Magic
		AddStat(new CharStatValue(skillData.elementalMagic, CoreStats.elementalMagic, levelCap));
		AddStat(new CharStatValue(skillData.alterationMagic, CoreStats.alterationMagic, levelCap));
		AddStat(new CharStatValue(skillData.psychicMagic, CoreStats.psychicMagic, levelCap));
		AddStat(new CharStatValue(skillData.restorationMagic, CoreStats.restorationMagic, levelCap));
		AddStat(new CharStatValue(skillData.conjurationMagic, CoreStats.conjurationMagic, levelCap));
	}
}
