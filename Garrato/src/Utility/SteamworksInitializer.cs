/*
 * Starts the Steam client with the inspector-set app id, keeps this object across scene loads, and
 * shuts Steam down when the object is destroyed.
 */
using UnityEngine;
using Steamworks;
using System;

namespace Garrato.Utility
{
	[ScanClassForReload]
	public class SteamworksInitializer : MonoBehaviour
	{
		[ClearOnReload]
		public static bool Initialized;
		public int appId = 0;
		private void Start()
		{
			DontDestroyOnLoad(gameObject);

			try
			{
				SteamClient.Init((uint)appId, true);
				// Reached only if Init did not throw, so Initialized stays false on failure.
				Initialized = true;
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to intialize Steam Client " + e.Message);
			}

		}

		private void OnDestroy()
		{
			SteamClient.Shutdown();
			Initialized = false;
		}
	}
}
