/*
 * Drives a row of tab buttons, where clicks and SetIndex both end in OnSelect. OnSelect records
 * the index, makes the current tab and disabled tabs non-interactable, and raises the UnityEvent
 * and the C# event. It then shows the matching switcher child and title if those options are on,
 * and updates the previous and next buttons. On enable the default tab is chosen, unless the state
 * is kept from an earlier opening.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class TabsUI : MonoBehaviour
	{
		[SerializeField]
		private List<Button> buttons;
		[SerializeField]
		private int defaultIndex;
		[SerializeField]
		private bool enableDefault = true;
		[SerializeField]
		private bool saveStateOnClose;
		[SerializeField]
		private UnityEvent<int> onTabSelect;

		[Header("Animations")]
		[SerializeField]
		private bool enableAnimation;
		[SerializeField]
		private AnimationClip selectedAnimation;
		[SerializeField]
		private AnimationClip unSelectedAnimation;

		[Header("Toggle Switcher")]
		[SerializeField]
		private bool enableToggleSwitcher;
		[SerializeField]
		private List<Transform> switcherTransforms;

		[Header("Title")]
		[SerializeField]
		private bool enableTitle;
		[SerializeField]
		private TMP_Text titleText;
		[SerializeField]
		private List<string> titleStrings;

		[Header("Buttons")]
		[SerializeField]
		private Transform previousButton;
		[SerializeField]
		private Transform nextButton;
		[SerializeField]
		private Transform firstBackButton;
		[SerializeField]
		private Transform lastForwardButton;

		public Action<int> OnSelectEvent;

		/// <summary>
		/// Starts at -1, so the first SetIndex(defaultIndex) always differs from it and fires
		/// OnSelect.
		/// </summary>
		private int currentValue = -1;

		private List<int> disabledTabs = new List<int>();

		private bool initialized = false;

		private bool listenersAdded = false;

		public int CurrentTabIndex { get => currentValue; }

		public void AddDisabledTab(int index)
		{
			if (!disabledTabs.Contains(index))
			{
				disabledTabs.Add(index);
			}
			UpdateInteractivity();
		}

		public void RemoveDisabledTab(int index)
		{
			disabledTabs.Remove(index);
			UpdateInteractivity();
		}

		/// <summary>
		/// There is no bounds check here; UpdateButtons hides the previous and next buttons at the
		/// first and last tab.
		/// </summary>
		public void Back()
		{
			SetIndex(currentValue - 1);
		}

		public void Forward()
		{
			SetIndex(currentValue + 1);
		}

		private UnityEngine.Animation GetAnimation(Transform owner)
		{
			UnityEngine.Animation animation = owner.GetComponent<UnityEngine.Animation>();
			if (animation == null)
			{
				// Clips are registered only when the Animation component is created here, under
				// the names that UpdateInteractivity plays.
				animation = owner.gameObject.AddComponent<UnityEngine.Animation>();
				animation.AddClip(selectedAnimation, "select");
				animation.AddClip(unSelectedAnimation, "unselect");
			}
			return animation;
		}

		private void OnEnable()
		{
			// The flag stops listeners from being added again on each re-enable.
			if (!listenersAdded)
			{
				listenersAdded = true;
				for (int i = 0; i < buttons.Count; i++)
				{
					// The copy gives each closure its own index; capturing i would give every
					// listener the final loop value.
					int index = i;
					buttons[i].onClick.AddListener(() => OnSelect(index));
				}
			}

			if (enableDefault)
			{
				// With saveStateOnClose, a tab chosen earlier is kept on reopen; otherwise the
				// default is applied again, though SetIndex does nothing if that tab is already
				// current.
				if (!initialized || !saveStateOnClose)
				{
					SetIndex(defaultIndex);
				}
			}
		}

		private void UpdateButtons()
		{
			// Example with 3 tabs: index 0 hides previous and shows firstBackButton, and index 2
			// hides next and shows lastForwardButton. A single tab triggers both.
			if (currentValue == 0)
			{
				if (previousButton != null)
				{
					previousButton.gameObject.SetActive(false);
				}

				if (firstBackButton != null)
				{
					firstBackButton.gameObject.SetActive(true);
				}
			}
			else
			{
				if (previousButton != null)
				{
					previousButton.gameObject.SetActive(true);
				}

				if (firstBackButton != null)
				{
					firstBackButton.gameObject.SetActive(false);
				}
			}

			if (currentValue == buttons.Count - 1)
			{
				if (nextButton != null)
				{
					nextButton?.gameObject.SetActive(false);
				}

				if (lastForwardButton != null)
				{
					lastForwardButton.gameObject.SetActive(true);
				}
			}
			else
			{
				if (nextButton != null)
				{
					nextButton.gameObject.SetActive(true);
				}

				if (lastForwardButton != null)
				{
					lastForwardButton.gameObject.SetActive(false);
				}
			}
		}

		private void UpdateSwitcher()
		{
			for (int i = 0; i < switcherTransforms.Count; i++)
			{
				// Switcher child i is active only while tab i is selected.
				switcherTransforms[i].gameObject.SetActive(currentValue == i);
			}
		}

		private void UpdateTitle()
		{
			titleText.text = titleStrings[currentValue];
		}

		public void SetIndex(int index)
		{
			initialized = true;
			if (index != currentValue)
			{
				OnSelect(index);
			}
		}

		private void UpdateInteractivity()
		{
			for (int i = 0; i < buttons.Count; i++)
			{
				// The selected tab and any disabled tabs are non-interactable, so the current tab
				// cannot be clicked again.
				bool newInteractable = currentValue != i && !disabledTabs.Contains(i);

				if (enableAnimation && buttons[i].interactable != newInteractable)
				{
					// The clip is chosen from the old state: a button losing interactability plays
					// "select", and one regaining it plays "unselect".
					GetAnimation(buttons[i].transform).Play(buttons[i].interactable ? "select" : "unselect");
				}

				buttons[i].interactable = newInteractable;
			}
		}

		private void OnSelect(int index)
		{
			currentValue = index;

			UpdateInteractivity();

			onTabSelect?.Invoke(index);
			OnSelectEvent?.Invoke(index);

			if (enableToggleSwitcher)
			{
				UpdateSwitcher();
			}

			if (enableTitle)
			{
				UpdateTitle();
			}

			UpdateButtons();
		}
	}
}
