/*
 * Relays the player's container item events into a flow graph, optionally filtered by item type.
 * If a player exists at graph start the node subscribes directly; otherwise it waits for the
 * player-load event and subscribes then. Each accepted event stores the item, container and stolen
 * flag for the value outputs before calling the add or remove output.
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
    [Name("On Container Item")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnContainerItemNode : RaltadexFlowNode
    {
        public bool enableItemFilter;
        [ShowIf(nameof(enableItemFilter), 1)]
        public List<ItemData> itemFilter = new List<ItemData>();
        [ShowIf(nameof(enableItemFilter), 1)]
        public ListCompareMethodUtility.SingleListCompareMethod compareMethod;

        private FlowOutput onAddFlow;
        private FlowOutput onRemoveFlow;

        /// <summary>
        /// Set just before each flow call and left in place afterwards, so the outputs report the
        /// most recent accepted event.
        /// </summary>
        private BaseItem currentItem;
        private Container currentContainer;
        private bool currentStolen;

        protected override void RegisterPorts()
        {
            onAddFlow = AddFlowOutput("On Add Item To Container");
            onRemoveFlow = AddFlowOutput("On Remove Item From Container");

            AddValueOutput("Item", () => currentItem);
            AddValueOutput("Container", () => currentContainer);
            AddValueOutput("Stolen", () => currentStolen);
        }
        public override void OnGraphStarted()
        {
            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.OnContainerItem -= OnContainerItem;
                PlayerCharacter.instance.OnContainerItem += OnContainerItem;
            }
            else
            {
                GarratoGame.OnPlayerLoad += OnPlayerLoad;
            }
        }

        public override void OnGraphStoped()
        {
            // Detaches the load handler as well, in case the graph stops before a player has
            // loaded.
            GarratoGame.OnPlayerLoad -= OnPlayerLoad;
            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.OnContainerItem -= OnContainerItem;
            }
        }

        private void OnPlayerLoad()
        {
            // Removing first keeps a single subscription if the load event is raised more than
            // once.
            PlayerCharacter.instance.OnContainerItem -= OnContainerItem;
            PlayerCharacter.instance.OnContainerItem += OnContainerItem;
        }

        private void OnContainerItem(BaseItem item, bool adding, Container container, CharacterBase.ItemTakeEventType type, bool isStolen)
        {
            // Dropped items are reported on neither output.
            if (type == CharacterBase.ItemTakeEventType.Dropped)
            {
                return;
            }

            if(enableItemFilter)
            {
                // An enabled filter is checked here even when its list is empty; the result then
                // depends on the compare method.
                if (!ListCompareMethodUtility.Check(itemFilter, item.itemData, compareMethod))
                {
                    return;
                }
            }

            currentStolen = isStolen;
            currentItem = item;
            currentContainer = container;

            if (adding)
            {
                onAddFlow.Call(new Flow());
            }
            else
            {
                onRemoveFlow.Call(new Flow());
            }
        }
    }
}
