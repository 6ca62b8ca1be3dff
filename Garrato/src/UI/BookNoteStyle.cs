/*
 * Splits a note's sections into pages, ending a page after any section marked as a separator, and
 * shows them two at a time on the left and right pages. Init builds the page lists and plays the
 * open sound. RenderPages clears previously spawned content through the base class before building
 * the current pair. NextPage and PreviousPage step by two, so the left page always holds an even
 * index.
 */
using System;
using System.Collections.Generic;
using Animancer;
using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class BookNoteStyle : NoteStyle
	{
		[Header("References")] 
		public Transform leftPage;
		public Transform rightPage;

		[Header("Sounds")] 
		public List<RaltadexAudioClip> onOpenSounds;
		public List<RaltadexAudioClip> pageTurnSounds;

		private int currentPage = 0;

		private NoteItem.NoteContents contents;
		List<List<NoteItem.NoteSection>> pages;

		public override void Init(NoteItem.NoteContents contents)
		{
			this.contents = contents;

			pages = new List<List<NoteItem.NoteSection>>();

			int pageIndex = 0;
			foreach (var section in contents.sections)
			{
				// Adds a page list only when the current index has none yet, so no empty page is
				// left at the end.
				if (pages.Count <= pageIndex)
				{
					pages.Add(new List<NoteItem.NoteSection>());
				}

				pages[pageIndex].Add(section);

				if (section.separator)
				{
					pageIndex += 1;
				}
			}

			SoundManager.PlayAudio(onOpenSounds, MixerGroup.ui);

			RenderPages();
		}

		private void RenderPages()
		{
			ClearPages();

			if (pages.Count > currentPage)
			{
				BuildPage(leftPage, pages[currentPage]);
			}

			if (pages.Count > currentPage + 1)
			{
				BuildPage(rightPage, pages[currentPage + 1]);
			}
		}

		public void NextPage()
		{
			// Moves on only if a page exists after the current pair; with 3 pages, index 0 goes to
			// 2 and then stops.
			if (currentPage + 2 < pages.Count)
			{
				currentPage += 2;
				RenderPages();

				SoundManager.PlayAudio(pageTurnSounds, MixerGroup.ui);
			}
		}

		public void PreviousPage()
		{
			if (currentPage > 0)
			{
				currentPage -= 2;
				RenderPages();

				SoundManager.PlayAudio(pageTurnSounds, MixerGroup.ui);
			}
		}
	}
}
