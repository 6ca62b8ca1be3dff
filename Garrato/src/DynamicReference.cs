/*
 * Stores an id string together with a map and a cell reference.
 */
using UnityEngine;

namespace Garrato
{
	[System.Serializable]
	public class DynamicReference
	{
		public string id;
		public MapData map;
		public CellData cell;
	}
}
