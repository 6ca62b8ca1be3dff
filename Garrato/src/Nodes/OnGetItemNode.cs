/*
 * Reports items added to or removed from a target character's inventory, optionally narrowed by an
 * item filter. The register and unregister overrides take a character from the base class and hook
 * or unhook its inventory's add and remove events. Each of those events stores the item and calls
 * its matching output.
 */
using Garrato.Item;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("On Add + Remove Item From Character")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnGetItemNode : TargetCharacterNode
    {
        public bool enableItemFilter;
        [ShowIf(nameof(enableItemFilter), 1)]
        public Garrato.Questing.Nodes.ItemFilter itemFilterList = new Garrato.Questing.Nodes.ItemFilter();

        private FlowOutput onAddFlow;
        private FlowOutput onRemoveFlow;

        private BaseItem currentItem;

        protected override void RegisterPorts()
        {
            onAddFlow = AddFlowOutput("On Add Item");
            onRemoveFlow = AddFlowOutput("On Remove Item");
            // Target reads the character field inherited from the base class at the moment it is
            // read.
            AddValueOutput("Target", "target", () => character);
            AddValueOutput("Item", () => currentItem);
        }

        private void OnAddItem(BaseItem item)
        {
            // With the filter off every item passes; otherwise the filter object decides.
            if(!enableItemFilter || itemFilterList.PassesFilter(item))
            {
                currentItem = item;
                onAddFlow.Call(new Flow());
            }
        }

        private void OnRemoveItem(BaseItem item)
        {
            if (!enableItemFilter || itemFilterList.PassesFilter(item))
            {
                currentItem = item;
                onRemoveFlow.Call(new Flow());
            }
        }

        protected override void UnregisterEvents(CharacterBase character)
        {
            character.Inventory.OnRemoveItem -= OnRemoveItem;
            character.Inventory.OnAddItem -= OnAddItem;
        }

        protected override void RegisterEvents(CharacterBase character)
        {
            // Each handler is removed before being added, so registering the same character twice
            // leaves one subscription.
            character.Inventory.OnRemoveItem -= OnRemoveItem;
            character.Inventory.OnRemoveItem += OnRemoveItem;

            character.Inventory.OnAddItem -= OnAddItem;
            character.Inventory.OnAddItem += OnAddItem;
        }
    }
}
