/*
 * Fills a tooltip with an owner's name and one text row per tooltip string. When moveOnMouse is
 * set, it keeps the tooltip at the mouse position plus offset.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using Garrato.Item;

namespace Garrato.UI
{
	public class TooltipUI : MonoBehaviour
	{
		public GameObject tooltipStringPrefab;
		public Vector3 offset;

		public TMP_Text headerName;
		public Transform listParent;

		public bool showName = true;
		public bool moveOnMouse = true;

		[System.NonSerialized]
		public List<GameObject> children = new List<GameObject>();

		[System.NonSerialized]
		public ITooltipOwner owner;

		public void SetTooltipOwner(ITooltipOwner owner)
		{
			// Setting the same owner again keeps the existing rows, so repeated calls do not
			// rebuild them.
			if (this.owner == owner)
			{
				return;
			}

			foreach (GameObject child in children) // Clear all old children first
			{
				Destroy(child);
			}
			children.Clear();

			this.owner = owner;

			List<string> result = owner.GetTooltipData();

			if (showName)
			{
				headerName.text = owner.GetTooltipName();
			}
			else
			{
				headerName.text = "";
			}

			foreach (string str in result)
			{
				if (str == null)
				{
					continue;
				}

				GameObject newObject = Instantiate(tooltipStringPrefab);
				newObject.GetComponent<TMP_Text>().text = str;
				// Rows go under listParent if it is set, and under this object otherwise; scale is
				// reset because SetParent keeps world scale.
				newObject.transform.SetParent(listParent ? listParent : transform);
				newObject.transform.localScale = Vector3.one;

				children.Add(newObject);
			}

			// Moves the tooltip to the mouse at once instead of waiting for the next frame.
			Update();
		}

		private void Update()
		{
			if (moveOnMouse)
			{
				transform.position = Input.mousePosition + offset;
			}
		}
	}
}
