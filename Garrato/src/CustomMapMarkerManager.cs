/*
 * Keeps the player's custom map markers in a list that the save system creates, saves and
 * restores, with the static instance set in Awake. The list has no starting value, so AddMarker
 * and DeleteMarker need CreateState or LoadState to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	[ScanClassForReload]

	public class CustomMapMarkerManager : MonoBehaviour, IComponentSaver
	{
		[ClearOnReload]
		public static CustomMapMarkerManager instance;

		[System.Serializable]
		public class MapMarkerState
		{
			public string markerName;

			public Vector3 worldPosition;
		}

		private List<MapMarkerState> mapMarkers;

		/// <summary>
		/// Exposes the live list, so callers can change it directly.
		/// </summary>
		public List<MapMarkerState> MapMarkers { get => mapMarkers; }

		public void DeleteMarker(MapMarkerState marker)
		{
			mapMarkers.Remove(marker);
		}

		public void AddMarker(MapMarkerState marker)
		{
			mapMarkers.Add(marker);
		}

		private void Awake()
		{
			instance = this;
		}

		#region IComponentSaver
		void IComponentSaver.Init()
		{
		}
		void IComponentSaver.CreateState()
		{
			mapMarkers = new List<MapMarkerState>();
		}

		ComponentState IComponentSaver.SaveState(SaveReason reason)
		{
			ComponentState state = new ComponentState();
			// The live list is placed in the state object.
			state.basicdata = mapMarkers;
			return state;
		}

		void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason)
		{
			// A direct cast: basicdata of any other type throws InvalidCastException, and null
			// leaves the list null.
			mapMarkers = (List<MapMarkerState>)saveData.basicdata;
		}

		float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
		{
			return 0;
		}
		#endregion
	}
}
