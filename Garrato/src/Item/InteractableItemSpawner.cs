/*
 * A one-time loot cache that characters interact with. On interaction it gathers items from its
 * fixed list and from leveled item lists, merges plain items by ItemData, spawns pickups and
 * scatters them with random forces. It then plays a success or failure effect. The tookItems flag
 * disables both interaction entries and swaps the shown and hidden objects; it is the only state
 * saved and restored through IComponentSaver.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    public class InteractableItemSpawner : MonoBehaviour, IInteractable, IComponentSaver
    {
        /// <summary>
        /// Each list asset is drawn from count times, and each draw uses the level sampled at this
        /// spawner's position.
        /// </summary>
        [SerializeField] private List<CountedItemListAsset> itemLists;
        [SerializeField] private List<CountedItemData> additionalItems;
        [SerializeField] private LevelValue level;

        [Header("VFX")]
        [SerializeField] private GameObject hideWhenTaken;
        [SerializeField] private GameObject showWhenTaken;
        [SerializeField] private VisualEffect playOnInteract;
        [SerializeField] private VisualEffect playOnFailure;
        /// <summary>
        /// Pickups land within this radius around the spawner, on a flat disc at the spawner's
        /// height.
        /// </summary>
        [SerializeField] private float spawnRadius;

        [SerializeField] private float minUpwardsForce;
        [SerializeField] private float maxUpwardsForce;
        [SerializeField] private float minOutwardsForce;
        [SerializeField] private float maxOutwardsForce;

        [Space]
        [SerializeField] private string objectName = "Buried Cache";
        [SerializeField] private string openAction = "Dig Up";

        /// <summary>
        /// Set on every interaction, including one that spawned nothing, and cleared only by
        /// CreateState or a loaded save.
        /// </summary>
        private bool tookItems = false;

        GameObject IInteractable.GameObject => gameObject;

        /// <summary>
        /// The outline uses the first MeshRenderer under hideWhenTaken, or none if that object is
        /// unset.
        /// </summary>
        InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
        {
            return
                new InteractionBaseData()
                {
                    enabled = !tookItems,
                    outlineRenderer = hideWhenTaken != null ? hideWhenTaken.GetComponentInChildren<MeshRenderer>() : null,
                    outlineColor = InteractionOutlineColor.white,
                    name = objectName,
                };
        }

        InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
        {
            return
                new InteractionData()
                {
                    enabled = !tookItems,
                    onInteract = OnInteract,
                    value = openAction,
                };
        }

        /// <summary>
        /// A default InteractionData is returned, so no alternative interaction is set up.
        /// </summary>
        InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
        {
            return new InteractionData();
        }

        /// <summary>
        /// The y component is zeroed after scaling, so the offset lies in a horizontal disc of
        /// radius spawnRadius rather than a sphere.
        /// </summary>
        Vector3 GetSpawnPoint()
        {
            Vector3 offset = UnityEngine.Random.insideUnitSphere * spawnRadius;
            offset.y = 0f;
            return transform.position + offset;
        }

        void OnInteract(CharacterBase interactor)
        {
            List<CountedItemData> itemsToSpawn = new List<CountedItemData>();
            itemsToSpawn.AddRange(additionalItems);
            foreach (var itemList in itemLists)
            {
                for (int i = 0; i < itemList.count; i++)
                {
                    // With count 3 the list is asked three times, and all three results are
                    // appended.
                    itemsToSpawn.AddRange(itemList.list.GetCountedItems(level.GetValue(transform.position)).list);
                }
            }
            // Unenchanted entries are summed per ItemData, e.g. entries of 5 and 3 for one item
            // become a single count of 8; entries with an enchantment stay separate so each keeps
            // it.
            Dictionary<ItemData, int> itemCounts = new Dictionary<ItemData, int>();
            List<CountedItemData> enchantedItems = new List<CountedItemData>();
            foreach (CountedItemData countedItemData in itemsToSpawn)
            {
                if (countedItemData.enchantment != null)
                {
                    enchantedItems.Add(countedItemData);
                }
                else if (itemCounts.ContainsKey(countedItemData.item))
                {
                    itemCounts[countedItemData.item] += countedItemData.count;
                }
                else
                {
                    itemCounts[countedItemData.item] = countedItemData.count;
                }
            }
            List<ItemPickup> pickups = new List<ItemPickup>();
            foreach (KeyValuePair<ItemData, int> itemCount in itemCounts)
            {
                // A stackable item becomes one pickup carrying the whole count; any other item
                // becomes one pickup per unit, so a count of 3 spawns three pickups.
                if (itemCount.Key.stackable.Get())
                {
                    ItemPickup itemPickup = BaseItem.SpawnPickupItem(ItemData.CreateItemInstance(itemCount.Key), transform);
                    itemPickup.count = itemCount.Value;
                    pickups.Add(itemPickup);
                }
                else
                {
                    for (int i = 0; i < itemCount.Value; i++)
                    {
                        ItemPickup itemPickup = BaseItem.SpawnPickupItem(ItemData.CreateItemInstance(itemCount.Key), transform);
                        pickups.Add(itemPickup);
                    }
                }
            }
            foreach (CountedItemData enchantedItem in enchantedItems)
            {
                // Enchanted entries follow the same stack rule but build their instances from the
                // entry rather than from its ItemData.
                if (enchantedItem.item.stackable.Get())
                {
                    ItemPickup itemPickup = BaseItem.SpawnPickupItem(enchantedItem.CreateSingleItemInstance(), transform);
                    itemPickup.count = enchantedItem.count;
                    pickups.Add(itemPickup);
                }
                else
                {
                    foreach (BaseItem item in enchantedItem.CreateItemInstances())
                    {
                        ItemPickup itemPickup = BaseItem.SpawnPickupItem(item, transform);
                        pickups.Add(itemPickup);
                    }
                }
            }
            foreach (var pickup in pickups)
            {
                // Pickups spawn at the spawner and are then moved to a random point.
                // VelocityChange adds the upward and outward speed regardless of mass. A point at
                // the exact centre normalizes to a zero outward direction.
                pickup.transform.position = GetSpawnPoint();
                Rigidbody rigidbody = pickup.GetComponentInChildren<Rigidbody>();
                if (rigidbody != null)
                {
                    Vector3 outwardDirection = (pickup.transform.position - transform.position).normalized;
                    rigidbody.AddForce(
                        new Vector3(0, UnityEngine.Random.Range(minUpwardsForce, maxUpwardsForce), 0) +
                        outwardDirection * UnityEngine.Random.Range(minOutwardsForce, maxOutwardsForce),
                        ForceMode.VelocityChange);
                }
            }

            // Success means at least one entry was gathered. Both effect fields are called without
            // a null check, so each must be assigned.
            if (itemCounts.Count > 0 || enchantedItems.Count > 0)
            {
                playOnInteract.PlayEffect(
                    transform.position, 
                    null,
                    Vector3.zero, 
                    Vector3.zero,
                    Color.black);
            }
            else
            {
                playOnFailure.PlayEffect(transform.position, 
                    null,
                    Vector3.zero,
                    Vector3.zero,
                    Color.black);
            }

            // The cache counts as taken even after the failure effect.
            tookItems = true;
            if (showWhenTaken != null)
                showWhenTaken.SetActive(true);
            if (hideWhenTaken != null)
                hideWhenTaken.SetActive(false);
        }

        void IComponentSaver.Init()
        {
        }

        void IComponentSaver.CreateState()
        {
            tookItems = false;
        }

        /// <summary>
        /// Only the taken flag is stored; LoadState casts basicdata back to bool and reapplies the
        /// shown and hidden objects to match it.
        /// </summary>
        ComponentState IComponentSaver.SaveState(SaveReason reason)
        {
            return new ComponentState()
            {
                basicdata = tookItems
            };
        }

        void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason)
        {
            tookItems = (bool)saveData.basicdata;
            if (showWhenTaken != null)
                showWhenTaken.SetActive(tookItems);
            if (hideWhenTaken != null)
                hideWhenTaken.SetActive(!tookItems);
        }

        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0f;
        }
    }
}
