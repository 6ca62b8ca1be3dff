/*
 * Per-cell options; region here wins over the map default in CellData.GetRegion.
 */
using System;
using UnityEngine;

namespace Garrato
{
	[Serializable]
	public class CellSettings
	{
		public string cellname;
		public int level;
		public bool disableWater;
		public bool disableTerrain;
        public bool oceanTerrain;
		public GameObject overrideWaterPrefab;
		public Region region;
		public float mapUIScaling;
		public Sprite mapIcon;
	}
}
