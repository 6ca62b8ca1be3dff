/*
 * Applies its assigned style asset to this object when UpdateObject is called.
 */
using UnityEngine;

namespace Garrato.UI
{
	public class UIStyledObject : MonoBehaviour
	{
		public UIStyle style;

		public void UpdateObject()
		{
			style.StyleObject(gameObject);
		}
	}
}
