/*
 * Shows a fraction by scaling barValue on x: 0.5 halves its width and 1 is full.
 */
using UnityEngine;

namespace Garrato.UI
{
	public class BarUI : MonoBehaviour 
	{
		public GameObject barValue;

		public void SetValue(float percentage)
		{
			barValue.transform.localScale = new Vector3(percentage, 1, 1);
		}
	}
}
