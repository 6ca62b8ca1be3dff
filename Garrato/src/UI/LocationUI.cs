/*
 * Fills a single location entry with a name and icon and, in two of the three Init overloads,
 * wires its button to report the clicked item back to the caller.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class LocationUI : MonoBehaviour
	{
		public TextMeshProUGUI locationNameText;
		public Image locationImage;
		public Button button;

		public void Init(string locationName, Sprite locationSprite)
		{
			locationNameText.text = locationName;
			locationImage.sprite = locationSprite;
		}
		public void Init(Location location, System.Action<Location> onClick)
		{
			locationNameText.text = location.locationName;
			locationImage.sprite = location.icon;
			// The delegate captures this location, so every click passes back the item given here;
			// each Init call adds another listener without removing earlier ones.
			button.onClick.AddListener(delegate
			{
				onClick.Invoke(location);
			});
		}
		public void Init(CustomMapMarkerManager.MapMarkerState location, System.Action<CustomMapMarkerManager.MapMarkerState> onClick, Sprite simpleSprite)
		{
			locationNameText.text = location.markerName;
			locationImage.sprite = simpleSprite;
			button.onClick.AddListener(delegate
			{
				onClick.Invoke(location);
			});
		}
	}
}
