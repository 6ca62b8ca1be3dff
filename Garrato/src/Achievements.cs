/*
 * Wraps Steam user stats and achievements. Every call returns early when Steamworks is not
 * initialized, and each change is followed by StoreStats so it is committed at once. Stat changes
 * are also gated by CanModifyStat.
 */
using System;
using System.Linq;
using Garrato.Utility;
using Garrato;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

/// <summary>
/// Central point for all achievements & stats
/// </summary>
public static class Achievements
{
	/// <summary>
	/// True when debug tools are off in the build settings, or when running a debug build.
	/// </summary>
	public static bool CanModifyStat => !MonoBehaviourSingleton<GarratoMaster>.Instance
		.buildSettings.enableDebugTools || Debug.isDebugBuild;

	// Stats
	public static void AddStat (string id, float value)
	{
		if (!SteamworksInitializer.Initialized) return;
		if (CanModifyStat)
		{
			SteamUserStats.AddStat (id, value);
			SteamUserStats.StoreStats ();
		}
	}

	public static void SetStat (string id, float value)
	{
		if (!SteamworksInitializer.Initialized) return;
		if (CanModifyStat)
		{
			SteamUserStats.SetStat (id, value);
			SteamUserStats.StoreStats ();
		}
	}
	
	// Achievements
	public static void WipeAchievements(bool wipeAchievements)
	{
		Debug.Log ("Wiping Achievements");
		if (!SteamworksInitializer.Initialized) {
			Debug.Log ("Steamworks not Initialized");
			return;
		}
		SteamUserStats.ResetAll (wipeAchievements);
		SteamUserStats.StoreStats ();
	}

	public static void TriggerAchievement(string id)
	{
		Debug.Log ("Triggering Achievement " + id);
		if (!SteamworksInitializer.Initialized) {
			Debug.Log ("Steamworks not Initialized");
			return;
		}
		GetAchievement (id).Trigger (true);
		SteamUserStats.StoreStats ();
	}
	/// <summary>
	/// Searches the achievement list by identifier. A result whose Name is null is treated as no
	/// match and throws, so TriggerAchievement fails on an unknown id.
	/// </summary>
	private static Achievement GetAchievement(string id)
	{
		Achievement achv = SteamUserStats.Achievements.ToList ().FirstOrDefault (d => d.Identifier == id);
		if (achv.Name == null) {
			throw new Exception ("Achievement with ID " + id + " does not exist");
		} else {
			return achv;
		}
	}

}
