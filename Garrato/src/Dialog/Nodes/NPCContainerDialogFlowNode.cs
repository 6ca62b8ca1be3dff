/*
 * Flow node that opens a two-sided inventory screen between the player and the NPC running the
 * graph, letting items move in either direction. Each slot press moves one item, or with shift the
 * whole stack, from one inventory to the other, and plays the item's pickup sound. Two virtual
 * hooks report every moved item. Both press handlers share the NPC's inventory stored in a field.
 * Closing the screen continues the stored flow, or ends the branch if the output is unconnected.
 */
using Garrato.Avatar;
using Garrato.Item;
using Garrato.Nodes;
using Garrato.UI;
using static Garrato.UI.DuelInventoryUI;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), Name("Container Menu"), Color("ff7f7f"), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class NPCContainerDialogFlowNode : DialogFlowNode
    {
        private FlowInput input;
        private FlowOutput output;

        /// <summary>
        /// Set on each entry and read by both press handlers; entering the node again replaces it.
        /// </summary>
        private Inventory currentInventory;

        protected override void RegisterPorts()
        {
            input = AddFlowInput("", In);
            output = AddFlowOutput("");

            StartPortRows();
            AddPortRow(new PortRow(input, output, true, true, true));
        }

        private void In(Flow f)
        {
            // Only an NPC agent supplies an inventory; any other agent logs an error and continues
            // flow at once.
            NonPlayerCharacter character = Graph.agent as NonPlayerCharacter;

            if (character == null)
            {
                Debug.LogError("Cannot open merchant menu for non NPC");
                output.Call(f);
                return;
            }

            currentInventory = character.Inventory;

            DuelInventoryUIActions actions = new DuelInventoryUIActions();
            actions.onPlayerSelect = OnPlayerInventoryPress;
            actions.onExternalSelect = OnContainerInventoryPress;
            // The entering flow is captured here so that closing the screen resumes it.
            actions.onClose = () => OnClose(f);

            string namePlate = character.characterData.CharName + "'s Inventory";

            PlayerCharacter.instance.OpenDuelInventory(currentInventory, namePlate, actions);
        }

        private void OnClose(Flow f)
        {
            if (HasConnections(output))
            {
                output.Call(f);
            }
            else
            {
                Graph.TriggerBranchEnd();
            }
        }

        public void OnContainerInventoryPress(InventorySlotUI slotUI, int mouse, bool selected, bool shift, System.Action onComplete)
        {
            // Shift takes the whole stack, e.g. a stack of 5 moves 5 items; otherwise 1 item
            // moves.
            int count = shift ? slotUI.stack.Count : 1;

            // Only the items RemoveItem returns are given to the player, with one AddItem and one
            // OnItemRemove call per item.
            var transfered = currentInventory.RemoveItem(slotUI.item, count, false, true);
            foreach (var t in transfered)
            {
                PlayerCharacter.instance.Inventory.AddItem(t, true, true);
                OnItemRemove(t, PlayerCharacter.instance);
            }

            SoundManager.PlayAudio(slotUI.item.itemData.pickupSounds.Get(), MixerGroup.ui, 1, false, null);

            onComplete();
        }

        public void OnPlayerInventoryPress(InventorySlotUI slotUI, int mouse, bool selected, bool shift, System.Action onComplete)
        {
            int count = shift ? slotUI.stack.Count : 1;

            var transfered = PlayerCharacter.instance.Inventory.RemoveItem(slotUI.item, count, false, true);
            foreach (var t in transfered)
            {
                currentInventory.AddItem(t, true, true);
                OnItemAdd(t, PlayerCharacter.instance);
            }

            SoundManager.PlayAudio(slotUI.item.itemData.pickupSounds.Get(), MixerGroup.ui, 1, false, null);
        }

        /// <summary>
        /// Overridable hooks, empty here, called once per moved item: OnItemRemove when the player
        /// takes from the container, OnItemAdd when the player puts into it.
        /// </summary>
        public virtual void OnItemRemove(BaseItem item, CharacterBase remover) { }
        public virtual void OnItemAdd(BaseItem item, CharacterBase adder) { }
    }
}
