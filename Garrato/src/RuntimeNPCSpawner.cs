/*
 * On Start, spawns one character from a CharacterData asset at this object's transform, unless a
 * limit on existing characters of that data is already reached. Before spawning, it builds a child
 * instance of the data, sets its factions either from the single owner or from the data, and
 * appends the extra item lists and items. It then hands off to NPCSpawningUtility with the chosen
 * position snapping, and plays a visual effect only when a character actually appeared.
 */
using Garrato.Item;
using System.Collections.Generic;
using UnityEngine;


namespace Garrato
{
    public class RuntimeNPCSpawner : MonoBehaviour, IOwnable
    {
        [Header("Rules")]
        public int maxSpawned = -1;
        [Header("VFX")]
        public VisualEffect onSuccessSpawnEffect;
        


        public CharacterData characterData;
        public LevelValue level;
        /// <summary>
        /// Exposed through IOwnable. Its single owner, if any, supplies the factions when
        /// applyOwnerFactions is set.
        /// </summary>
        private OwnedObject ownedObject = new OwnedObject();
        public bool applyOwnerFactions;
        public NPCSpawningUtility.SpawnPositionType spawnPositionType;
        public bool failIfCannotFindValidSpawn;

        [Header("Inventory")]
        public List<CountedItemListAsset> itemLists;
        public List<CountedItemData> additionalItems;

        OwnedObject IOwnable.OwnedObject => ownedObject;

        void Start()
        {
            if (maxSpawned > 0)
            {
                if (WorldSingleton<CharacterManager>.Instance.GetCharacterCount(characterData) >= maxSpawned)
                {
                    return;
                }
            }

            Spawn();
        }

        private void Spawn()
        {
            CharacterData characterDataInstance = ParameterizedObject.CreateChildInstance(characterData) as CharacterData;


            List<Faction> factionList = new List<Faction>();
            // The owner's factions replace the data's starting factions entirely rather than being
            // merged with them. Without an owner, the data's own list is copied unchanged.
            if (applyOwnerFactions && ownedObject.GetSingleOwner() != null)
            {
                factionList.AddRange(ownedObject.GetSingleOwner().Relationships.Factions);
            }
            else
            {
                factionList.AddRange(characterDataInstance.startingFactions.Get());
            }

            characterDataInstance.startingFactions.Set(factionList);


            List<CountedItemListAsset> itemListsList = new List<CountedItemListAsset>(characterDataInstance.itemLists.Get());

            foreach (CountedItemListAsset itemList in itemLists)
            {
                itemListsList.Add(itemList);
            }
            characterDataInstance.itemLists.Set(itemListsList);

            List<CountedItemData> additionalItemsList = new List<CountedItemData>(characterDataInstance.additionalItems.Get());

            foreach (CountedItemData itemData in additionalItems)
            {
                additionalItemsList.Add(itemData);
            }
            characterDataInstance.additionalItems.Set(additionalItemsList);


            // May return null, either for missing data or when snapping fails and
            // failIfCannotFindValidSpawn is set.
            NonPlayerCharacter spawnedNPC = NPCSpawningUtility.SpawnNPC(characterDataInstance,
                new CharacterInstanceData(),
                transform.position,
                transform.rotation,
                level,
                spawnPositionType,
                failIfCannotFindValidSpawn);

            if (spawnedNPC != null)
            {
                onSuccessSpawnEffect.PlayEffect(spawnedNPC.transform.position, spawnedNPC);
            }

        }
    }
}
