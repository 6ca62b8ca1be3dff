/*
 * Shows each tutorial once per player. Messages are queued as they arrive, and nothing filters
 * duplicates before queueing; the seen check happens in ApplyData. The first message applied marks
 * its id in PlayerCharacter's seenTutorials, and later messages with that id return false. The
 * static helpers let other code check, mark or reset that set.
 */
using Garrato.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class TutorialMessage : MessageBase
    {
        public string id;
        public string title;
        public string content;
        public Sprite customImage;
    }

    public class TutorialInfoUI : QueuedUI<TutorialMessage>, IInitializeUI
    {
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private Image iconImage;
        [SerializeField] private Sprite defaultIcon;
        [SerializeField] private string headerTextString = "Tutorial: {0}";
        [SerializeField] private InputKeySpritesAsset keySpritesAsset;
        void IInitializeUI.Initialize()
        {
            MessagingSystem.AddLegacyListener<TutorialMessage>(QueueData);
        }
        void IInitializeUI.Uninitialize()
        {
            MessagingSystem.RemoveLegacyListener<TutorialMessage>(QueueData);
        }
        void OnDestroy()
        {
            MessagingSystem.RemoveLegacyListener<TutorialMessage>(QueueData);
        }
        protected override bool ApplyData(TutorialMessage data)
        {
            // The check and the mark happen before any text is set, so two messages with the same
            // id are applied only once.
            if (HasSeenTutorial(data.id))
                return false;
            MarkTutorialAsSeen(data.id);

            headerText.text = string.Format(headerTextString, data.title);
            contentText.text = InputManager.ReplaceKeyCodeString(data.content,keySpritesAsset);
            // A message without its own image falls back to defaultIcon.
            iconImage.sprite = data.customImage != null ? data.customImage : defaultIcon;
            return true;
        }

        public static void MarkTutorialAsSeen(string id) => PlayerCharacter.instance.seenTutorials.Add(id);
        public static bool HasSeenTutorial(string id) => PlayerCharacter.instance.seenTutorials.Contains(id);
        public static void ClearTutorialSeenValues() => PlayerCharacter.instance.seenTutorials.Clear();
    }
}
