/*
 * Places a posed corpse in a scene. In the editor, SpawnEditorVisual builds a stripped, hidden
 * copy of the race's rig as a preview, posed by the race death animation and then by any saved
 * pose. SavePose captures the preview rig into savedPose, and ClearPose drops it. At runtime,
 * Spawn removes the preview and builds character data with the chosen gender, age and level. It
 * then merges the character's items with the poser's own and creates a DeadBodyContainer posed the
 * same way as the preview.
 */
using UnityEngine;
using Garrato.Avatar;
using Garrato.Item;
using System.Collections.Generic;

namespace Garrato
{
    [ExecuteAlways]
    [SelectionBase]
    public class DeadBodyPoser : Spawner
    {
        /// <summary>
        /// When empty, the container keeps its default name.
        /// </summary>
        [SerializeField] private string customName;
        [SerializeField] private CharacterData characterData;
        /// <summary>
        /// Resolved from the spawner's position and the loaded map.
        /// </summary>
        [SerializeField] private LevelValue level;
        [SerializeField] private CharacterLooks.Gender gender;
        [SerializeField] private CharacterLooks.CharacterAge age;

        /// <summary>
        /// clearDefaultOutfit drops ArmorItemData items and clearDefaultNonOutfitItems drops every
        /// other item; both filter only the character data's own items.
        /// </summary>
        [Header("Inventory")]
        [SerializeField]
        private bool clearDefaultOutfit;

        [SerializeField]
        private bool clearDefaultNonOutfitItems;

        [SerializeField]
        private List<ItemListAsset> itemLists;

        [SerializeField]
        private List<CountedItemData> additionalItems;

        /// <summary>
        /// Written by SavePose and replayed on both the preview and the spawned body.
        /// </summary>
        [HideInInspector, SerializeField] public AvatarPose savedPose;
        /// <summary>
        /// Preview instance; it is flagged DontSave, so it is rebuilt rather than stored with the
        /// scene.
        /// </summary>
        [HideInInspector, SerializeField] public GameObject editorPoser;

        public void SetCharacterData(CharacterData characterData, CharacterLooks.Gender gender, CharacterLooks.CharacterAge age)
        {
            this.characterData = characterData;
            this.gender = gender;
            this.age = age;
            SpawnEditorVisual();
        }

        public override void SpawnEditorVisual()
        {
            // Rebuilding starts by removing the old preview, so only one exists at a time.
            if (editorPoser != null)
            {
                DestroyImmediate(editorPoser);
            }

            if (characterData == null)
                return;

            // The rig comes from the race's body skin and is parented with zeroed local position
            // and rotation.
            editorPoser = Instantiate(characterData.Race.bodySkin.Get().bodyType.rigBase.rigFBX);
            editorPoser.transform.parent = transform;
            editorPoser.transform.localPosition = Vector3.zero;
            editorPoser.transform.localRotation = Quaternion.Euler(Vector3.zero);

            foreach (var renderer in editorPoser.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                // Makes the renderers update their bounds even when offscreen, so the posed mesh
                // is not culled using outdated bounds.
                renderer.updateWhenOffscreen = true;
            }

            foreach (var con in editorPoser.GetComponentsInChildren<Component>())
            {
                // Keeps only colliders, rigidbodies, transforms, joints, skinned mesh renderers
                // and animators; every other component is removed from the preview.
                if (!(con as Collider) && !(con as Rigidbody) && !(con as Transform) && !(con as Joint) && !(con as SkinnedMeshRenderer) && !(con as Animator))
                {
                    DestroyImmediate(con);
                }
            }

            editorPoser.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy;

            // The last frame of the death animation is sampled only when the rig has no Rigidbody.
            if (!editorPoser.gameObject.GetComponentInChildren<Rigidbody>())
            {
                if (characterData.Race.deathAnimation.Get() != null)
                {
                    var anim = characterData.Race.deathAnimation.Get();
                    anim.SampleAnimation(editorPoser, anim.length);
                }
            }


            // Loaded last, so a saved pose overrides the sampled animation.
            if (savedPose != null)
            {
                savedPose.LoadRig(editorPoser);
            }
        }

        public override void Spawn()
        {
            if (editorPoser != null)
            {
                Destroy(editorPoser);
            }

            // Gender, age and items are set on this child instance, not on characterData itself.
            var data = (CharacterData)ParameterizedObject.CreateChildInstance(characterData);
            data.gender.Set(gender);
            data.age.Set(age);
            int lvl = level.GetValue(transform.position, WorldManager.instance.loadedMap);
            var instanceData = new CharacterInstanceData();

            var baseItemLists = data.itemLists.Get();
            var additionalItems = data.additionalItems.Get();
            // The outfit is not randomized, and outfit items stay in the inventory.
            instanceData.outfit.random = false;
            instanceData.outfit.clearOutfitItemsFromInventory = false;
            List<CountedItemData> items = new List<CountedItemData>();

            foreach (var itemList in baseItemLists)
            {
                if (itemList == null || itemList.list == null)
                    continue;

                // Each base list is rolled count times at lvl, so a count of 3 adds three separate
                // rolls of the same list.
                for (int i = 0; i < itemList.count; i++)
                {
                    foreach (var item in itemList.list.GetCountedItems(lvl).list)
                    {
                        if (clearDefaultOutfit && item.item as ArmorItemData != null)
                            continue;

                        if (clearDefaultNonOutfitItems && item.item as ArmorItemData == null)
                            continue;

                        items.Add(item);
                    }
                }
            }

            foreach (var item in additionalItems)
            {
                if (item == null)
                    continue;

                if (clearDefaultOutfit && item.item as ArmorItemData != null)
                    continue;

                if (clearDefaultNonOutfitItems && item.item as ArmorItemData == null)
                    continue;

                items.Add(item);
            }

            // The poser's own lists and items are added without the outfit filters.
            foreach (var itemList in itemLists)
            {
                if (itemList == null)
                    continue;

                items.AddRange(itemList.GetCountedItems(lvl).list);
            }

            items.AddRange(this.additionalItems);
            // The data passed to CreateDeadBody thus holds the merged items in additionalItems and
            // no item lists.
            data.itemLists.Set(new List<CountedItemListAsset>());
            data.additionalItems.Set(items);
            DeadBodyContainer deadBody = DeadBodyContainer.CreateDeadBody(data, instanceData, lvl, transform);

            if (customName != "" )
            {
                deadBody.containerName = customName;
            }

            deadBody.SearchForOverlapMesh();
            // As in the preview, the race's death animation is sampled first and a saved pose
            // overrides it.
            if (characterData.Race.deathAnimation.Get() != null)
            {
                var anim = characterData.Race.deathAnimation.Get();
                anim.SampleAnimation(deadBody.avatar.characterRig.gameObject, anim.length);
            }
            if(savedPose != null)
            {
                // The ragdoll is turned off before the saved pose is applied.
                deadBody.avatar.DisableRagdoll();
                deadBody.avatar.ApplyPose(savedPose, false);
            }
        }

        private void SavePose()
        {
            // There is nothing to capture without a preview.
            if (editorPoser == null) return;
            savedPose = new AvatarPose();
            savedPose.SaveRig(editorPoser);
        }

        private void ClearPose()
        {
            // Acts only while a preview exists; the rebuild without savedPose shows the death
            // animation alone.
            if (editorPoser == null) return;
            savedPose = null;
            SpawnEditorVisual();
        }
    }
}
