/*
 * Serializable pairing of a character flow graph with a form value that picks one of three enable
 * modes: always, on quest start, or manual.
 */
using Garrato.Nodes;
using System;
using UnityEngine.UIElements;
using Sirenix.Serialization;

namespace Garrato.Questing
{
    [Serializable]
    public class QuestDialogGraph
    {
        public enum QuestDialogGraphForm
        {
            EnableAlways,
            EnableOnQuestStart,
            EnableManual
        }
        public QuestDialogGraphForm form;

        [OdinSerialize] public Garrato.Nodes.CharacterGraphContainer flowGraph = new Garrato.Nodes.CharacterGraphContainer();
    }
}
