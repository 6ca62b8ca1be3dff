/*
 * Shows or hides this object on each map change according to the current map's showMap.
 * Subscribing in Awake keeps it listening while it is hidden.
 */
using UnityEngine;

namespace Garrato.UI
{
	public class MinimapHiderUI : MonoBehaviour
	{

		void Awake()
		{	
			GarratoGame.OnMapChange += OnMapChange;
		}

		void OnDestroy()
		{
			GarratoGame.OnMapChange -= OnMapChange;
		}

		void OnMapChange()
		{
			gameObject.SetActive(WorldManager.instance.currentMap.mapSettings.showMap);
		}

	}
}
