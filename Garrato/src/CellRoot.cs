/*
 * Scene component holding a cell id and its CellData.
 */
using UnityEngine;

namespace Garrato
{
	public class CellRoot : MonoBehaviour
	{
		public string id;
		public CellData cell;
	}
}
