/*
 * Plays optional audio assets on the UI mixer group when the pointer enters (hover) or presses
 * down (click). The click sound fires on press, not release, and an unassigned asset is skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Garrato.UI
{
    public class ButtonSounds : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
    {
        public RaltadexAudioAsset onClick;
        public RaltadexAudioAsset onHover;

        public void OnPointerEnter(PointerEventData ped)
        {
            if (onHover != null)
            {
                onHover.Play(1f, MixerGroup.ui, false);
            }
        }

        public void OnPointerDown(PointerEventData ped)
        {
            if (onClick != null)
            {
                onClick.Play(1f, MixerGroup.ui, false);
            }
        }
    }
}
