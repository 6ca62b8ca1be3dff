/*
 * Spreads added objects over row containers in turn. currentRow picks the parent, then advances
 * and wraps to 0 at maxRows. RemoveObject reparents only when given a transform and steps the
 * index back, clamped at 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
	public class AutoLayoutGroup : MonoBehaviour 
	{
		public List<GameObject> rows;
		public int maxRows;
		private int currentRow;

		public void AddObject(GameObject obj)
		{
			obj.transform.SetParent(rows[currentRow].transform);
			currentRow++;
			if(currentRow >= maxRows)
			{
				currentRow = 0;
			}
		}
			
		public void RemoveObject(GameObject obj, Transform newTransform = null)
		{
			if (newTransform != null)
			{
				obj.transform.parent = newTransform;
			}
			currentRow--;
			if(currentRow < 0)
			{
				currentRow = 0;
			}
		}

		public void RemoveAll()
		{
			currentRow = 0;
		}
	}
}
