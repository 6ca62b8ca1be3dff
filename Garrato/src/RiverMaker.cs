/*
 * Stores a river layout as a serialized list of pieces, each a centre and a width, plus a material
 * and grid options. SelectionBase makes clicks on children in the Scene view select this object.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Garrato
{
[SelectionBase]
public class RiverMaker : MonoBehaviour
{
	public Material material;
	public bool enableGrid;
	public Vector3Int gridSize;
	[SerializeField]
	public List<Piece> pieces;
	[SerializeField, HideInInspector]
	public int guid;

	[System.Serializable]
	public class Piece
	{
		public Vector3 center;
		public float width;

		public Piece(Vector3 center, float width)
		{
			this.center = center;
			this.width = width;
		}
	}
}
}
