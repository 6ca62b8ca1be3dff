/*
 * Asset describing a named world location: its in-game map icon and position, fast-travel
 * settings, and a set of boxes used to test whether a position lies inside it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/World/Location")]
	public class Location : ScriptableObject
	{
		[System.Serializable]
		public class Volume
		{
			public Vector3 center;
			public Vector3 size;
		}
		
		public string locationName;
		public string locationID;

		[Header("In-game Map")]
		public bool showOnMap;
		public bool showOnMapDebugOnly;
		public Sprite icon;
		public Vector3 mapPosition;

		public bool allowFastTravel;
		public bool debugFastTravelOnly;
		public Vector3 fastTravelPosition;
		public List<Volume> volumes = new List<Volume>();

		public bool displayOnEnterVolume;

		public bool IsInside(Vector3 worldPosition)
		{
			if (volumes == null)
				return false;

			// Each volume is an axis-aligned box compared directly with the given world position,
			// with no rotation or transform applied. A null or empty list gives false. For
			// example, center (0,0,0) and size (10,4,10) span x and z from -5 to 5.
			foreach (var volume in volumes)
			{
				Bounds bounds = new Bounds();
				bounds.center = volume.center;
				bounds.size = volume.size;
				if (bounds.Contains(worldPosition))
				{
					return true;
				}
			}
			
			return false;
		}
	}
}
