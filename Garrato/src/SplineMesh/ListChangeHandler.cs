/*
 * Generic event handler that takes a sender and list change arguments of T.
 */
using UnityEngine;

namespace SplineMesh {
	public delegate void ListChangeHandler<T>(object sender, ListChangedEventArgs<T> args);
}
