/*
 * Avatar object showing arrows in a quiver to match the owner's stack of equipped ammo. Init
 * records the ammo data and subscribes to inventory changes. Each change clears the spawned arrows
 * and spawns one per item in the stack, up to maxArrows. Arrows reuse cached random offsets inside
 * a box of size randomPlacement, which the selection gizmo outlines, so their places persist
 * across refreshes.
 */
using System.Collections.Generic;
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    public class QuiverAvatarObject : AvatarObject
    {
        [SerializeField] private Transform spawnTransform;

        [SerializeField] private Vector3 randomPlacement = new Vector3(1, 1, 1);
        [SerializeField] private int maxArrows = 20;
        [SerializeField] private float arrowScale = 1;

        private EquipItemData ammoItem;
        private List<Vector3> arrowPositions;
        
        public override void Init(CharacterBase owningCharacter, BaseItem item)
        {
            base.Init(owningCharacter, item);
            arrowPositions = new List<Vector3>();

            // Non-equipment items and missing ammo data leave the quiver empty and unsubscribed.
            if (!(item is EquipItem)) return;
            ammoItem = ((EquipItem)item).itemData;
            if (ammoItem == null) return;

            if (owningCharacter != null && owningCharacter.Inventory != null)
            {
                // Removing before adding keeps one subscription even if Init runs more than once.
                owningCharacter.Inventory.OnInventoryChange -= UpdateArrowCount;
                owningCharacter.Inventory.OnInventoryChange += UpdateArrowCount;
            }

            UpdateArrowCount();
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(Vector3.zero, randomPlacement);
        }

        /// <summary>
        /// Detaches from OnInventoryChange on the owner's inventory; this component
        /// subscribes in Init.
        /// </summary>
        private void OnDestroy()
        {
            if (owningCharacter != null && owningCharacter.Inventory != null)
            {
                owningCharacter.Inventory.OnInventoryChange -= UpdateArrowCount;
            }
        }

        private void UpdateArrowCount()
        {
            // Clears arrows before any early return, so an empty stack or missing prefab still
            // removes the old arrows.
            ClearArrows();
            if (owningCharacter == null) return;
            if (ammoItem == null || ammoItem.GetPickupPrefab() == null) return;


            var stack = owningCharacter.Inventory.GetStack(ammoItem);
            if (stack == null) return;
            
            // A stack of 35 shows 20 arrows with the default maxArrows of 20; a stack of 3 shows
            // 3.
            int arrowCount = Mathf.Clamp(stack.Count, 0, maxArrows);
            if (arrowCount == 0) return;

            for (int i = 0; i < arrowCount; i++)
            {
                SpawnArrow(ammoItem.GetPickupPrefab(), i);
            } 
        }

        private void SpawnArrow(GameObject prefab, int index)
        {
            GameObject arrow = Instantiate(prefab);
            arrow.transform.parent = spawnTransform;
            arrow.transform.localScale = new Vector3(arrowScale, arrowScale, arrowScale);

            arrow.transform.localRotation = Quaternion.identity;
            arrow.transform.localPosition = GetPosition(index);
        }

        /// <summary>
        /// New offsets are generated only for indexes not yet cached. Each axis is drawn within
        /// plus or minus half the box size, so the default (1, 1, 1) gives each axis a value from
        /// -0.5 to 0.5.
        /// </summary>
        private Vector3 GetPosition(int index)
        {
            while (arrowPositions.Count <= index)
            {
                float x = UnityEngine.Random.Range(-randomPlacement.x / 2f, randomPlacement.x / 2f);
                float y = UnityEngine.Random.Range(-randomPlacement.y / 2f, randomPlacement.y / 2f);
                float z = UnityEngine.Random.Range(-randomPlacement.z / 2f, randomPlacement.z / 2f);

                arrowPositions.Add(new Vector3(x, y, z));
            }

            return arrowPositions[index];
        }

        private void ClearArrows()
        {
            // Unity's Destroy is deferred to the end of the frame, so childCount does not shrink
            // while this loop runs.
            for (int i = 0; i < spawnTransform.childCount; i++)
            {
                Destroy(spawnTransform.GetChild(i).gameObject);
            }
        }
    }
}
