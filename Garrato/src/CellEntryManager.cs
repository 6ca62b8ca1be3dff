/*
 * Records which cell ids have been visited on each map and announces cell changes. Update polls
 * the world manager's current cell every frame; when it changes while the game is neither loading
 * nor time-stopped, the id is added to that map's list and an OnEnterCellMessage says whether it
 * was new. The discovered dictionary goes into saved state as is and is replaced on load, after
 * which the next cell change is recorded but not announced.
 */
using UnityEngine;

namespace Garrato
{
	public class CellEntryManager : MonoBehaviour, IComponentSaver
	{
		public static CellEntryManager Instance;

		public class OnEnterCellMessage
		{
			public string mapId;
			public string cellId;
			public bool completelyNew;
		}

		/// <summary>
		/// Keyed by map; each list holds ids without duplicates because both adders check Contains
		/// first.
		/// </summary>
		private System.Collections.Generic.Dictionary<MapData, System.Collections.Generic.List<string>> discoveredCellIds = new System.Collections.Generic.Dictionary<MapData, System.Collections.Generic.List<string>>();

		/// <summary>
		/// An unknown map gets a fresh empty list that is not stored; a known map returns the live
		/// list, so caller edits change this state.
		/// </summary>
		public System.Collections.Generic.List<string> GetDiscoveredCellIdsForMap(MapData map)
		{
			if (!discoveredCellIds.ContainsKey(map))
				return new System.Collections.Generic.List<string>();

			return discoveredCellIds[map];
		}

		public void ForceCellEntered(CellData cell)
		{
			MapData map = cell.map;

			if (!discoveredCellIds.ContainsKey(map))
				discoveredCellIds[map] = new System.Collections.Generic.List<string>();

			if (!discoveredCellIds[map].Contains(cell.id))
				discoveredCellIds[map].Add(cell.id);
		}

		#region IComponentSaver
		void IComponentSaver.Init()
		{
		}

		void IComponentSaver.CreateState()
		{
		}

		ComponentState IComponentSaver.SaveState(SaveReason reason)
		{
			ComponentState state = new ComponentState();
			// The live dictionary is placed in the state object.
			state.basicdata = discoveredCellIds;
			return state;
		}

		bool silencedFirstMessage = false;
		/// <summary>
		/// Silences the next cell-change message; if basicdata is not of the expected type, the
		/// current dictionary is kept.
		/// </summary>
		void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason)
		{
			silencedFirstMessage = true;

			if (saveData.basicdata is System.Collections.Generic.Dictionary<MapData, System.Collections.Generic.List<string>>)
				discoveredCellIds = (System.Collections.Generic.Dictionary<MapData, System.Collections.Generic.List<string>>)saveData.basicdata;
		}

		float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
		{
			return 0;
		}
		#endregion
		private void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Last cell seen by Update, compared each frame to detect a change.
		/// </summary>
		CellData currentCell = null;
		private void Update()
		{
			var cell = WorldManager.instance.currentCell;

			// While loading or time-stopped the change is left unconsumed and is handled on the
			// first frame after.
			if (currentCell != cell && !GarratoGame.instance.IsLoadingOrTimeStopped)
			{
				var map = WorldManager.instance.currentMap;

				// The map's list is created even when the new cell turns out to be null.
				if (!discoveredCellIds.ContainsKey(map))
					discoveredCellIds[map] = new System.Collections.Generic.List<string>();

				// Reads cell.id below, so a null current cell is recorded and skipped here first.
				if (cell == null)
				{
					currentCell = null;
					return;
				}
				bool completelyNew = !discoveredCellIds[map].Contains(cell.id);
				if (completelyNew)
					discoveredCellIds[map].Add(cell.id);

				currentCell = WorldManager.instance.currentCell;

				if (currentCell == null)
					return;

				// The discovery has already been recorded by this point; only the message is
				// skipped.
				if (silencedFirstMessage)
				{
					silencedFirstMessage = false;
					return;
				}

				MessagingSystem.SendLegacyMessage(new OnEnterCellMessage() { cellId = cell.id, completelyNew = completelyNew, mapId = map.id });
			}
		}
	}
}
