/*
 * Query node that exposes whether a character has discovered, and is currently inside, a chosen
 * LocationQuestObject. Both outputs are evaluated each time a connected node reads them.
 */
using Garrato.Questing;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class QuestLocationCheck : RaltadexFlowNode
    {
        [QuestObjectFilter(typeof(LocationQuestObject))]
        public QuestObjectGraphRef locationObject = new QuestObjectGraphRef();
        public CharacterGraphRef character = new CharacterGraphRef();

        protected override void RegisterPorts()
        {
            AddValueOutput("Has Discovered", () => HasDiscovered());
            AddValueOutput("Is Inside", () => IsInside());
        }

        private bool HasDiscovered()
        {
            // The location and the character are resolved again on every read, so a change to
            // either reference takes effect on the next read.
            return locationObject.GetObject<LocationQuestObject>(this).HasCharacterDiscovered(character.GetCharacter(this));
        }

        private bool IsInside()
        {
            return locationObject.GetObject<LocationQuestObject>(this).IsCharacterInside(character.GetCharacter(this));
        }
    }
}
