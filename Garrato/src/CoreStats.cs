/*
 * Defines the string ids that key attributes and skills in CharStatList dictionaries and in saved
 * "id,value;" strings.
 */
using Sirenix.Serialization;
using UnityEngine;

public class CoreStats {
	/// <summary>
	/// Changing a string here breaks loading older saves, because LoadState looks up each saved id
	/// and throws on any it cannot find. Renaming only the field has no such effect.
	/// </summary>
	public static string endurance = "endurance";
	public static string strength = "strength";
	public static string agility = "agility";
	public static string intelligence = "intelligence";
	public static string charisma = "charisma";

	public static string heavyArmor = "heavy_armor";
	public static string lightArmor = "light_armor";

	public static string lightWeapon = "light_weapon";
	public static string heavyWeapon = "heavy_weapon";
	public static string fineWeapon = "fine_weapon";

	public static string stealth = "stealth";
	public static string thievery = "thievery";
	public static string marksman = "marksman";
	public static string alchemy = "alchemy";
	public static string speech = "speech";

	public static string elementalMagic = "elemental_magic";
	public static string alterationMagic = "alteration_magic";
	public static string psychicMagic = "psychic_magic";
	public static string conjurationMagic = "conjuring_magic";
	public static string restorationMagic = "restoration_magic";
}
