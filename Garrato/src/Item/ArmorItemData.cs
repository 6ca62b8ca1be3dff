/*
 * Asset data for an armor item. It names ArmorItem as its runtime type and chooses between the dry
 * and wet material sounds. It also builds an editor preview mesh: from the pickup prefab when one
 * exists, otherwise from the assigned clothing asset.
 */
using System;
using UnityEngine;
using Garrato.Item;
using Garrato.Avatar;
using Sirenix.Serialization;
using Garrato.Audio;
using Garrato.Utility;

namespace Garrato.Item
{
    [CreateAssetMenu(menuName = "Garrato/Item/Armor")]
    public class ArmorItemData : EquipItemData
    {
        public Parameter<float> armorRatingMin = new Parameter<float>();
        public Parameter<float> armorRatingMax = new Parameter<float>();
        public Parameter<bool> onlyEquipIfMatchesAvatar = new Parameter<bool>();
        public Parameter<ClothingAsset> clothingAsset = new Parameter<ClothingAsset>();
        public Parameter<StatType> statType = new Parameter<StatType>();
        public Parameter<int> minimumSkill = new Parameter<int>();
        public Parameter<MaterialSound> materialSound = new Parameter<MaterialSound>();
        public Parameter<MaterialSound> materialSoundWet = new Parameter<MaterialSound>();
        public Parameter<RaltadexAudioClipList> armorShuffleSounds = new Parameter<RaltadexAudioClipList>();
        [OdinSerialize] public SmartListParameter<RaltadexAudioFilter> attachVoiceFilters = new SmartListParameter<RaltadexAudioFilter>();
        public Parameter<float> feetOffGroundModifier = new Parameter<float>();
        public Parameter<float> feetRotationModifier = new Parameter<float>();

        public override Type GetItemType()
        {
            return typeof(ArmorItem);
        }

        /// <summary>
        /// Armor needs no pickup meshes, because SpawnEditorMesh below can draw the clothing mesh
        /// when no pickup prefab is set.
        /// </summary>
        protected override bool PickupMeshesRequired()
        {
            return false;
        }

        /// <summary>
        /// The wet sound is used only when isWet is true and a wet sound is assigned; otherwise the
        /// dry sound is returned, which may itself be null.
        /// </summary>
        public MaterialSound GetMaterialSound(bool isWet)
        {
            if (isWet && materialSoundWet.Get() != null)
            {
                return materialSoundWet.Get();
            }
            return materialSound.Get();
        }

        public override GameObject SpawnEditorMesh(Transform parent = null)
        {
            if (GetPickupPrefab() != null)
                return base.SpawnEditorMesh(parent);

            // The object is created before the clothing check, so callers get an unparented empty
            // object when no clothing asset is assigned.
            GameObject meshObject = new GameObject();
            if (clothingAsset.Get() == null)
                return meshObject;

            if (parent != null)
                meshObject.transform.parent = parent;

            MeshFilter meshFilter = meshObject.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = meshObject.AddComponent<MeshRenderer>();

            // Uses the first clothing type, its first body type and the first slot of its first
            // mesh; each of these collections must be non-empty or the indexing throws.
            BodyType bodyType = clothingAsset.Get().clothingAssetTypes[0].bodyTypes[0];
            string id = clothingAsset.Get().clothingAssetTypes[0].clothingMeshes[0].GetClothingSlots()[0].id;
            var clothingMesh = clothingAsset.Get().GetClothingMesh(bodyType, id);

            // Shared mesh and material are assigned, so the preview points at the clothing asset's
            // resources instead of copies.
            meshFilter.sharedMesh = clothingMesh.mesh;
            meshRenderer.sharedMaterial = clothingMesh.material;

            meshObject.transform.localScale = new Vector3(1f, 1f, 1f);


            return meshObject;
        }
    }
}
