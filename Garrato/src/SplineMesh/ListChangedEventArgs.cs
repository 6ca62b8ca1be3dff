/*
 * Describes a list change: its kind, the items added or removed, and their positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SplineMesh {
	public class ListChangedEventArgs<T> : EventArgs
	{
		public ListChangeType type;

		public List<T> newItems;

		public List<T> removedItems;

		public int insertIndex;

		public int removeIndex;
	}
}
