/*
 * Hands a note's whole section list to one page transform in a single BuildPage call, with no
 * paging, then plays the open sounds.
 */
using System.Collections.Generic;
using Garrato.Item;
using UnityEngine;

namespace Garrato.UI
{
	public class PageNoteStyle : NoteStyle
	{
		public Transform notePage;

		public List<RaltadexAudioClip> onOpenSounds;

		public override void Init(NoteItem.NoteContents contents)
		{
			BuildPage(notePage, contents.sections);

			SoundManager.PlayAudio(onOpenSounds, MixerGroup.ui);
		}
	}
}
