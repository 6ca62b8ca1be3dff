/*
 * Subclasses override StyleObject, and StyleAllObjects applies the style to every UIStyledObject
 * that points at this asset, including inactive ones.
 */
using UnityEngine;

namespace Garrato.UI
{
	public class UIStyle : ScriptableObject
	{
		public virtual void StyleObject(GameObject objectToStyle)
		{

		}

		public void StyleAllObjects()
		{
			foreach (UIStyledObject styleObj in Resources.FindObjectsOfTypeAll(typeof(UIStyledObject)))
			{
				if (styleObj.style == this)
				{
					StyleObject(styleObj.gameObject);
				}
			}
		}
	}
}
