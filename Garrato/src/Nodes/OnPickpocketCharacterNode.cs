/*
 * Relays the player's pickpocket item events into a flow graph, optionally filtered by item type
 * and by the character being pickpocketed. It subscribes directly at graph start if a player
 * exists; otherwise it subscribes once the player-load event arrives. Each accepted event stores
 * the item and target for the outputs and calls one of the two flow outputs.
 */
using Garrato.Dialog.Nodes;
using Garrato.Item;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using System.Collections.Generic;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("On Pickpocket Character")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnPickpocketCharacterNode : RaltadexFlowNode
    {
        public bool enableTargetFilter;
        [ShowIf(nameof(enableTargetFilter), 1)]
        public CharacterGraphRef targetFilter = new CharacterGraphRef();

        public bool enableItemFilter;
        [ShowIf(nameof(enableItemFilter), 1)]
        public List<ItemData> itemFilter = new List<ItemData>();
        [ShowIf(nameof(enableItemFilter), 1)]
        public ListCompareMethodUtility.SingleListCompareMethod compareMethod;

        private FlowOutput onAddFlow;
        private FlowOutput onRemoveFlow;

        /// <summary>
        /// Last accepted item and target, set before each flow call and read by the value outputs.
        /// </summary>
        private BaseItem currentItem;
        private CharacterBase currentTarget;

        protected override void RegisterPorts()
        {
            onAddFlow = AddFlowOutput("On Add Item To Target");
            onRemoveFlow = AddFlowOutput("On Remove Item From Target");
            AddValueOutput("Item", () => currentItem);
            AddValueOutput("Target", () => currentTarget);
        }

        public override void OnGraphStarted()
        {
            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.OnPickpocketItem -= OnPickpocketItem;
                PlayerCharacter.instance.OnPickpocketItem += OnPickpocketItem;
            }
            else
            {
                GarratoGame.OnPlayerLoad -= OnPlayerLoad;
                GarratoGame.OnPlayerLoad += OnPlayerLoad;
            }
        }

        public override void OnGraphStoped()
        {
            GarratoGame.OnPlayerLoad -= OnPlayerLoad;
            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.OnPickpocketItem -= OnPickpocketItem;
            }
        }

        private void OnPlayerLoad()
        {
            // Removing before adding keeps one subscription if the load event repeats; this
            // handler stays attached until graph stop.
            PlayerCharacter.instance.OnPickpocketItem -= OnPickpocketItem;
            PlayerCharacter.instance.OnPickpocketItem += OnPickpocketItem;
        }

        private void OnPickpocketItem(BaseItem item, bool adding, CharacterBase character, CharacterBase.ItemTakeEventType type)
        {
            // Dropped events are ignored before any filter runs.
            if (type == CharacterBase.ItemTakeEventType.Dropped)
            {
                return;
            }

            if(enableItemFilter)
            {
                if (!ListCompareMethodUtility.Check(itemFilter, item.itemData, compareMethod))
                {
                    return;
                }
            }

            if(enableTargetFilter)
            {
                // The target filter is resolved again on each event and compared with the event's
                // character.
                if (targetFilter.GetCharacter(this) != character)
                {
                    return;
                }
            }

            currentItem = item;
            currentTarget = character;

            // The flag maps inversely to the output names: when adding is true, On Remove Item
            // From Target is called; when it is false, On Add Item To Target is called.
            if (adding)
            {
                onRemoveFlow.Call(new Flow());
            }
            else
            {
                onAddFlow.Call(new Flow());
            }
        }
    }
}
