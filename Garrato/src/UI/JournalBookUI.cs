/*
 * Shows journal entries as a two-page book. BuildPageString joins the entries (all of them in
 * History mode, or only the selected quest's in Quest mode) into one rich-text string, gives it to
 * both text components and reads TMP's page count. RenderPages then shows consecutive pages on the
 * left and right. Tab selection and quest clicks change the mode or filter and rebuild, and
 * opening jumps to the last spread. Event handlers are added in OnOpen and removed in OnClose.
 */
using Garrato.Questing;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Garrato.Utility;
using System.Collections.Generic;
using Garrato.UI;

namespace Garrato.UI
{
public class JournalBookUI : LayerUI
{
	[Header("References")]
	public TMP_Text leftPage;
	public TMP_Text rightPage;
	public GameObject leftArrow;
	public GameObject rightArrow;
	public GameObject filterObject;
	public TMP_Text filterText;
	public TMP_Text leftPageNumberText;
	public TMP_Text rightPageNumberText;
	public QuestUI questUI;
	public TabsUI tabs;
	public TMP_Text timeText;

	[Header("Colors")]
	public Color titleColor;
	public Color dateColor;
	public Color contentColor;

	[Header("Sounds")]
	public List <RaltadexAudioClip> pageTurnSounds;
	public List<RaltadexAudioClip> questSelectSound;
	public List<RaltadexAudioClip> historySelectSound;

	[Header("Misc")]
	public string filterTextString;
	public string pageTextString;
	public string titleString;
	public string titleNoQuestTitleString;

	/// <summary>
	/// Zero-based index of the left page; it is kept even, so the right page is always the next
	/// one.
	/// </summary>
	private int currentLeftPage;
	private int pageCount;
	private string fullPageContent;
	private QuestInstance selectedQuest;


	private JournalMode mode = JournalMode.History;

	public enum JournalMode
	{
		Quest = 0, History = 1
	}

	public override void OnOpen()
	{
		base.OnOpen();
		BuildPageString();
        // Opens on the last spread: with 5 pages the left page index is 4; fewer than 3 pages
        // gives 0.
        currentLeftPage = ((pageCount - 1) / 2) * 2;
        if (currentLeftPage < 0)
        {
			currentLeftPage = 0;
        }

		filterObject.SetActive(false);
		RenderPages();
		questUI.OnQuestClickEvent += OnQuestClick;
		tabs.OnSelectEvent += OnTabSelect;

		timeText.text = TimeManager.FormatDate(TimeManager.Instance.GetWorldDate());
	}
	public override void OnClose(bool hidden)
	{
		base.OnClose(hidden);
		questUI.OnQuestClickEvent -= OnQuestClick;
		tabs.OnSelectEvent -= OnTabSelect;
	}

	/// <summary>
	/// Each entry becomes a formatted title line (titleString, or titleNoQuestTitleString for an
	/// empty title, with the date as {0} and the title as {1}). It is followed by its content with
	/// surrounding newlines trimmed, wrapped in a TMP color tag built from contentColor. In Quest
	/// mode with no quest selected, nothing matches and the text is empty.
	/// </summary>
	private void BuildPageString()
	{
		fullPageContent = "";
		for (int i = 0; i < QuestManager.Instance.journalEntries.Count; i++)
		{
			JournalEntry entry = QuestManager.Instance.journalEntries[i];
			if (mode != JournalMode.Quest || 
				(selectedQuest != null && entry.questID == selectedQuest.questData.questID))
			{
				string content = "";
				string datedString = TimeManager.FormatDate(entry.date);
				string pageTitle = string.IsNullOrEmpty(entry.title) ? titleNoQuestTitleString : titleString;
				content += string.Format(pageTitle, datedString, entry.title);
				content += "\n<#" + ColorUtility.ToHtmlStringRGB(contentColor) + ">" + entry.content.Trim('\n') + "</color>\n";

				if (i < QuestManager.Instance.journalEntries.Count - 1)
				{
					content += "\n";
				}

				fullPageContent += content;
			}
		}

		leftPage.text = fullPageContent;
		rightPage.text = fullPageContent;

		// The layout rebuild and ForceMeshUpdate make TMP compute the page split now, so pageCount
		// is current before RenderPages uses it.
		LayoutRebuilder.ForceRebuildLayoutImmediate(leftPage.GetComponent<RectTransform>());
		leftPage.ForceMeshUpdate();

		LayoutRebuilder.ForceRebuildLayoutImmediate(rightPage.GetComponent<RectTransform>());
		rightPage.ForceMeshUpdate();

		pageCount = leftPage.textInfo.pageCount;
	}

	/// <summary>
	/// pageToDisplay is one-based, so left index 0 shows pages 1 and 2. The right arrow appears
	/// while a page exists beyond the right one: with pageCount 5 and left index 4, 6 &lt; 5 is
	/// false and the arrow hides. The displayed page numbers and the total are one higher than
	/// pageToDisplay and pageCount.
	/// </summary>
	private void RenderPages()
	{
		leftPage.pageToDisplay = currentLeftPage + 1;
		rightPage.pageToDisplay = currentLeftPage + 2;

		rightArrow.gameObject.SetActive((currentLeftPage + 2) < pageCount);
		leftArrow.gameObject.SetActive((currentLeftPage - 1) >= 0);

		leftPageNumberText.text = string.Format(pageTextString, currentLeftPage + 2, pageCount + 1);
		rightPageNumberText.text = string.Format(pageTextString, currentLeftPage + 3, pageCount + 1);
	}
	
	


	/// <summary>
	/// Steps by two to keep the spread aligned; the sound plays only when the page actually turns.
	/// </summary>
	public void NextPage()
	{
		if ((currentLeftPage + 2) < pageCount)
		{
			currentLeftPage += 2;
			RenderPages();
			SoundManager.PlayAudio(pageTurnSounds, MixerGroup.ui);
		}
	}

	public void PreviousPage()
	{
		if (currentLeftPage > 0)
		{
			currentLeftPage -= 2;
			RenderPages();
			SoundManager.PlayAudio(pageTurnSounds, MixerGroup.ui);
		}
	}


	private void OnTabSelect(int index)
	{
		SetTabMode(index, true);
	}

	/// <summary>
	/// Casts the tab index straight to JournalMode (0 is Quest, 1 is History), rebuilds, and jumps
	/// to the last spread as OnOpen does.
	/// </summary>
	private void SetTabMode(int index, bool playSound)
	{
		mode = (JournalMode)index;
		BuildPageString();

        currentLeftPage = ((pageCount - 1) / 2) * 2;
        if (currentLeftPage < 0)
        {
            currentLeftPage = 0;
        }

        RenderPages();
		if (mode == JournalMode.Quest)
		{
			if (playSound)
			{
				SoundManager.PlayAudio(questSelectSound, MixerGroup.ui);
			}
			filterObject.SetActive(true);
			if (selectedQuest == null)
			{
				filterText.text = string.Format(filterTextString, "None");
			}
			else
			{
				filterText.text = string.Format(filterTextString, selectedQuest.questData.questName);
			}
		}
		else
		{
			if (playSound)
			{
				SoundManager.PlayAudio(historySelectSound, MixerGroup.ui);
			}
			filterObject.SetActive(false);
		}
	}

	/// <summary>
	/// Selecting a quest filters the journal to it through the Quest tab. Only when that tab was
	/// already current is SetTabMode called here, silently, to rebuild the pages for the new quest.
	/// </summary>
	private void OnQuestClick(QuestInstance instance)
	{
		selectedQuest = instance;

		int index = tabs.CurrentTabIndex;
		tabs.SetIndex(0);
		if (index == 0)
		{
			SetTabMode(0, false);
		}
	}

	public override bool EnableBlurEffect()
	{
		return true;
	}

	public override PauseType PausesGame()
	{
		return PauseType.Pause;
	}
}
}
