/*
 * An editor-created asset that pairs a topic sprite with a flag for whether it is shown in the
 * name interaction.
 */
using UnityEngine;

namespace Garrato.Dialog
{
    [CreateAssetMenu(menuName = "Garrato/Dialog/Topic Icon")]
    public class DialogTopicIcon : ScriptableObject
    {
        public Sprite icon;

        public bool showInNameInteraction;
    }
}
