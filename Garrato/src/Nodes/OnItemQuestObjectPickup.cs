/*
 * Fires when the player picks up an item whose spawner is listed by an item-spawner quest object.
 * Graph start resolves that list and, if it exists, subscribes to the player's pickup event; when
 * there is no player yet, it waits for the player-load event. Each pickup is matched by spawner
 * GUID, and on a match the item is kept for the Item output before the flow is called.
 */
using Garrato.Item;
using Garrato.Questing;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("On Item Object Pickup")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnItemQuestObjectPickup : RaltadexFlowNode
    {
        [QuestObjectFilter(typeof(ItemSpawnerReferenceQuestObject))]
        public QuestObjectGraphRef itemObject = new QuestObjectGraphRef();

        private FlowOutput onPickupFlow;

        private List<StaticObjectReference> itemReferences;
        private BaseItem currentItem;

        public override void OnGraphStarted()
        {
            // The null-conditional chain leaves the list null when the reference or its object is
            // missing, and the node then subscribes to nothing.
            itemReferences = itemObject?.GetObject<ItemSpawnerReferenceQuestObject>(this)?.itemReferences;

            if (itemReferences == null)
            {
                return;
            }

            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.OnPickup -= OnPickup;
                PlayerCharacter.instance.OnPickup += OnPickup;
            }
            else
            {
                GarratoGame.OnPlayerLoad -= OnPlayerLoad;
                GarratoGame.OnPlayerLoad += OnPlayerLoad;
            }
        }

        private void OnPlayerLoad()
        {
            PlayerCharacter.instance.OnPickup -= OnPickup;
            PlayerCharacter.instance.OnPickup += OnPickup;
            // The handler unhooks itself after the first load, so later loads do not subscribe
            // again through it.
            GarratoGame.OnPlayerLoad -= OnPlayerLoad;
        }

        private void OnPickup(ItemPickup pickup)
        {
            bool guidMatch = false;
            foreach (var reference in itemReferences)
            {
                // Invalid references are skipped and cannot match a pickup.
                if (!reference.IsValid())
                {
                    continue;
                }
                if (pickup.spawnerGUID == reference.guid)
                {
                    guidMatch = true;
                    break;
                }
            }
            if (guidMatch)
            {
                currentItem = pickup.item;
                onPickupFlow.Call(new Flow());
            }
        }

        public override void OnGraphStoped()
        {
            // Nothing was subscribed when the list was not found, so there is nothing to undo.
            if (itemReferences == null)
            {
                return;
            }

            GarratoGame.OnPlayerLoad -= OnPlayerLoad;
            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.OnPickup -= OnPickup;
            }
        }

        protected override void RegisterPorts()
        {
            onPickupFlow = AddFlowOutput("On Pickup Item");
            AddValueOutput("Item", () => currentItem);
        }
    }
}
