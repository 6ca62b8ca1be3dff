/*
 * Queues each LevelUpMessage from the messaging system and shows it by formatting contentString,
 * where {0} receives the level. For example, "Level {0}" with level 5 reads "Level 5".
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class LevelUpInfoUI : QueuedUI<LevelUpMessage>, IInitializeUI
    {
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private string contentString;
        [SerializeField] private bool setAsLastSibling;

        void IInitializeUI.Initialize()
        {
            MessagingSystem.AddLegacyListener<LevelUpMessage>(QueueData);
        }
        void IInitializeUI.Uninitialize()
        {
            MessagingSystem.RemoveLegacyListener<LevelUpMessage>(QueueData);
        }
        protected override bool ApplyData(LevelUpMessage data)
        {
            contentText.text = string.Format(contentString, data.level);
            return true;
        }
    }
}
