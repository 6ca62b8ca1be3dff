/*
 * Tracks which locations of the current map the player stands in, sends a message on each entry,
 * and records the time of the last entry or exit per map and location. Each frame, Update first
 * drops locations the player has left, then enters any location that now contains the player. A
 * map change exits every location held for the previous map. The saver interface persists only
 * which locations were ever entered. Init must run before Update or any query, because it creates
 * both collections.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	public class MapLocationEntryManager : MonoBehaviour, IComponentSaver
	{
		/// <summary>
		/// Set in Awake, so the last instance to wake is the one referenced.
		/// </summary>
		public static MapLocationEntryManager Instance;
		[SerializeField] int recentlyNewDelay = 10;

		/// <summary>
		/// Maps each map id to its location ids, each with the Time.time of the most recent entry
		/// or exit there.
		/// </summary>
		Dictionary<string, Dictionary<string, float>> enteredLocations;
		/// <summary>
		/// Holds location ids only, without their map.
		/// </summary>
		List<string> currentlyInsideLocations;

		string currentMap;

		// Events

		public class OnEnterMapLocationMessage
		{
			public string locationId;
			public string mapId;
			public bool recentlyNew;
			public bool completelyNew;
		}

		// Init

		void IComponentSaver.Init()
		{
			enteredLocations = new Dictionary<string, Dictionary<string, float>>();
			currentlyInsideLocations = new List<string>();
		}

		void IComponentSaver.CreateState()
		{
		}

		ComponentState IComponentSaver.SaveState(SaveReason reason)
		{
			MapLocationEntryState state = new MapLocationEntryState();

			foreach (var mapEntries in enteredLocations)
			{
				foreach (var entry in mapEntries.Value)
				{
					state.enteredLocations.Add(new MapLocationEntryState.EnteredLocation()
					{
						mapId = mapEntries.Key,
						locationId = entry.Key
					});
				}
			}

			return state;
		}

		void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason)
		{
			// Saved entries carry no times, so each one is stamped with the load time. A location
			// re-entered within recentlyNewDelay seconds of loading is therefore not reported as
			// recently new.
			foreach (var location in (saveData as MapLocationEntryState).enteredLocations)
			{
				if (!enteredLocations.ContainsKey(location.mapId))
				{
					enteredLocations.Add(location.mapId, new Dictionary<string, float>());
				}
				enteredLocations[location.mapId][location.locationId] = Time.time;
			}
		}

		// Getters

		float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
		{
			return 0f;
		}

		[System.Serializable]
		public class MapLocationEntryState : ComponentState
		{
			[System.Serializable]
			public class EnteredLocation
			{
				public string mapId;
				public string locationId;
			}

			public List<EnteredLocation> enteredLocations = new List<EnteredLocation>();
		}


		public void ForceLocationEntered(MapData map, Location location)
		{
			if (!enteredLocations.ContainsKey(map.id))
			{
				enteredLocations.Add(map.id, new Dictionary<string, float>());
			}
			enteredLocations[map.id][location.locationID] = Time.time;
		}

		public bool IsLocationEntered(Location location)
		{
			// Matches the id on any map, not only the current one.
			foreach (var mapEntries in enteredLocations)
			{
				if (mapEntries.Value.ContainsKey(location.locationID))
					return true;
			}

			return false;
		}

		public bool IsLocationInside(Location location)
		{
			return currentlyInsideLocations.Contains(location.locationID);
		}

		// Testers

		void Awake()
		{
			Instance = this;
		}

		void Start()
		{
			GarratoGame.OnMapChange += OnMapChange;
		}

		void OnDestroy()
		{
			GarratoGame.OnMapChange -= OnMapChange;
		}

		void Update()
		{
			if (PlayerCharacter.instance == null || WorldManager.instance.currentMap == null)
				return;

			string currentMapId = WorldManager.instance.currentMap.id;

			// Walks backwards because OnLeaveLocation removes from this list. Ids the current map
			// cannot resolve stay in the list.
			for (var i = currentlyInsideLocations.Count - 1; i >= 0; i--)
			{
				var locationId = currentlyInsideLocations[i];
				var location = WorldManager.instance.currentMap.GetLocationById(locationId);

				if (location != null)
				{
					if (!location.IsInside(PlayerCharacter.instance.transform.position))
					{
						OnLeaveLocation(currentMapId, locationId);
					}
				}
			}

			foreach (var location in WorldManager.instance.currentMap.locations)
			{
				if (location.IsInside(PlayerCharacter.instance.transform.position))
				{
					if (!currentlyInsideLocations.Contains(location.locationID))
					{
						OnEnterLocation(currentMapId, location);
					}
				}
			}
		}

		// Map Change

		void OnMapChange()
		{
			if (currentMap != null)
			{
				// Exits are recorded under the previous map id kept in currentMap. On the first
				// change it is null, so nothing is exited.
				for (var i = currentlyInsideLocations.Count - 1; i >= 0; i--)
				{
					OnLeaveLocation(currentMap, currentlyInsideLocations[i]);
				}
			}
			currentMap = WorldManager.instance.currentMap.id;
		}

		// Enter / Leave Events

		void OnLeaveLocation(string map, string id)
		{
			currentlyInsideLocations.Remove(id);
			// The entry for this map exists, because OnEnterLocation created it when the id was
			// added.
			enteredLocations[map][id] = Time.time;
		}

		void OnEnterLocation(string map, Location location)
		{
			string id = location.locationID;
			bool completelyNew = (!enteredLocations.ContainsKey(map) || !enteredLocations[map].ContainsKey(id));
			// True when the last recorded entry or exit is more than recentlyNewDelay seconds old.
			// For example, with an exit at 100 and a delay of 10, re-entering at 105 gives false
			// and at 115 gives true. The message also sets recentlyNew whenever completelyNew is
			// true.
			bool recentlyNew = (enteredLocations.ContainsKey(map) && enteredLocations[map].ContainsKey(id) && enteredLocations[map][id] + recentlyNewDelay < Time.time);

			// Send Message, Update Lists
			MessagingSystem.SendLegacyMessage(new OnEnterMapLocationMessage()
			{
				locationId = id,
				mapId = map,
				completelyNew = completelyNew,
				recentlyNew = (completelyNew || recentlyNew)
			});
			currentlyInsideLocations.Add(id);
			if (!enteredLocations.ContainsKey(map))
			{
				enteredLocations[map] = new Dictionary<string, float>();
			}
			enteredLocations[map][id] = Time.time;
		}
	}

}
