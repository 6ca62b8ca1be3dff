/*
 * Shows a row of tabs for a fixed set of in-game layers and keeps it in step with whichever layer
 * is open. It subscribes to the GUI manager's layer-change event and syncs the tab index; moveLeft
 * and moveRight step through the tabs with wrap-around, and clicking a tab opens that layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garrato.Utility;

namespace Garrato.UI
{
	public class MainUISwitcher : MonoBehaviour
	{
		public GameObject buttonParent;
		public TabsUI buttonTabs;
		public List<LayerUI> layers;

		[NonSerialized]
		public bool enableInput = true;

		GameGUIManager manager;

		private void Awake()
		{
			manager = GetComponentInParent<GameGUIManager>();
			manager.OnLayerChange += new Action(OnLayerChange);
			// Called once straight away so the buttons match the layer already open when this
			// component wakes.
			OnLayerChange();
		}

		private void Update()
		{
			if (!ShowButtons || !enableInput)
				return;

			int shift = 0;
			if (InputManager.GetKeyDown("moveLeft"))
			{
				shift = -1;
			}
			if (InputManager.GetKeyDown("moveRight"))
			{
				// If both keys go down in the same frame, right wins because it is checked last.
				shift = 1;
			}

			if (shift == 0)
				return;

			// Wrap-around: with three layers, stepping left from index 0 gives -1 and jumps to
			// index 2, and stepping right from index 2 gives 3 and returns to index 0.
			if (shift + buttonTabs.CurrentTabIndex == -1)
			{
				buttonTabs.SetIndex(layers.Count - 1);
			}
			else if (shift + buttonTabs.CurrentTabIndex >= layers.Count)
			{
				buttonTabs.SetIndex(0);
			}
			else
			{
				buttonTabs.SetIndex(shift + buttonTabs.CurrentTabIndex);
			}
		}

		bool ShowButtons
		{
			get
			{
				LayerUI cur = GarratoGame.instance?.gameUI?.CurrentLayer;

				if (cur == null)
					return false;

				if (layers.Contains(cur))
					return true;
				return false;
			}
		}

		private void OnLayerChange()
		{
			buttonParent.SetActive(ShowButtons);
			if (ShowButtons)
			{
				buttonTabs.SetIndex(layers.IndexOf(GarratoGame.instance?.gameUI?.CurrentLayer));
			}
		}

		public void OnTabClick(int value)
		{
			// Clicking the tab of the layer already open does nothing, so that layer isn't
			// reopened.
			if (layers[value] == GarratoGame.instance?.gameUI?.CurrentLayer)
				return;

			layers[value].OpenLayer();
		}
	}
}
