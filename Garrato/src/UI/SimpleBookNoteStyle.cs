/*
 * Lays a note out as one continuous TextMeshPro text split into pages, showing two pages side by
 * side. BuildPageString joins every section, turns separators into <page> tags and shorthand
 * markers into newlines and tabs, and puts the same text in both page components. It then forces a
 * layout and mesh update so the page count is known at once. RenderPages points the left and right
 * components at consecutive pages, and NextPage and PreviousPage move by two. Open and close
 * sounds follow enable and disable.
 */
using System.Collections.Generic;
using Animancer;
using Garrato.Item;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class SimpleBookNoteStyle : NoteStyle
	{
		[Header("References")] 
		public TMP_Text leftPage;
		public TMP_Text rightPage;

		public GameObject leftArrow;
		public GameObject rightArrow;

		public GameObject filterObject;

		public TMP_Text leftPageNumberText;
		public TMP_Text rightPageNumberText;

		[Header("Sounds")]
		public List<RaltadexAudioClip> onOpenSounds;
		public List<RaltadexAudioClip> onCloseSounds;

		public List<RaltadexAudioClip> pageTurnSounds;

		[Header("Misc")]
		public string pageTextString;

		private int currentLeftPage = 0;
		private int pageCount;

		private string fullPageContent;
		private NoteItem.NoteContents contents;

		public override void Init(NoteItem.NoteContents contents)
		{
			this.contents = contents;

			BuildPageString();
			currentLeftPage = 0;
			RenderPages();
		}

		private void OnEnable()
		{
			SoundManager.PlayAudio(onOpenSounds, MixerGroup.ui);
		}

		private void OnDisable()
		{
			SoundManager.PlayAudio(onCloseSounds, MixerGroup.ui);
		}

		string ModifyString(string input)
		{
			// <t> starts a new indented line, and a backslash followed by t or n, typed as two
			// characters, becomes a real tab or newline.
			input = input.Replace("<t>", "\n\t");
			input = input.Replace("\\t", "\t");
			input = input.Replace("<n>", "\n");
			input = input.Replace("\\n", "\n");
			input = input.Replace("\\n", "\n");
			return input;
		}

		private void BuildPageString()
		{
			fullPageContent = "";

			for (int i = 0; i < contents.sections.Count; i++)
			{
				var section = contents.sections[i];

				string sectionContent = section.textContent + "\n";

				if (section.separator)
				{
					sectionContent += "<page>";
				}
					
				fullPageContent += ModifyString(sectionContent);
			}

			leftPage.text = fullPageContent;
			rightPage.text = fullPageContent;

			LayoutRebuilder.ForceRebuildLayoutImmediate(leftPage.GetComponent<RectTransform>());
			leftPage.ForceMeshUpdate();

			LayoutRebuilder.ForceRebuildLayoutImmediate(rightPage.GetComponent<RectTransform>());
			rightPage.ForceMeshUpdate();

			// Read from the left text only, since both components hold the same content.
			pageCount = leftPage.textInfo.pageCount;
		}

		private void RenderPages()
		{
			// pageToDisplay counts from 1, so left index 0 shows pages 1 and 2.
			leftPage.pageToDisplay = currentLeftPage + 1;
			rightPage.pageToDisplay = currentLeftPage + 2;

			// With 5 pages, the right arrow shows at index 0 since 2 < 5 and hides at index 4, and
			// the left arrow shows from index 2 on.
			rightArrow.gameObject.SetActive(currentLeftPage + 2 < pageCount); 
			leftArrow.gameObject.SetActive(currentLeftPage - 1 >= 0);

			leftPageNumberText.text = string.Format(pageTextString, currentLeftPage + 1, pageCount);
			rightPageNumberText.text = string.Format(pageTextString, currentLeftPage + 2, pageCount);
		}

		public void NextPage()
		{
			if (currentLeftPage + 2 < pageCount)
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
	}
}
