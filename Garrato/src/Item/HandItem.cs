/*
 * Equipment held in the hand. It always uses the Weapon slot and keeps a spawned mesh attached to
 * the owner's avatar in step with its equip state, sheath state and enchantments. Equipping,
 * unequipping and enchantment changes all call UpdateAttachedObject, which creates the mesh
 * through CreateAttachedMesh, refreshes it or destroys it. The cooldown, damage, sheath and
 * animation members give default values for subclasses to override.
 */
using Garrato.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using static CharacterBase;
namespace Garrato.Item
{
    public class HandItem : EquipItem, IEquippedHUDItem
    {
        [NonSerialized] public AttachedCharacterMesh attachedObject;
        [SerializeField]
        public new HandItemData itemData { get { return m_itemData as HandItemData; } set => m_itemData = value; }
        public virtual bool ShowInHud { get { return true; } }

        /// <summary>
        /// The base class returns -1 for both cooldown values; subclasses override them.
        /// </summary>
        public virtual float CooldownRemainingDuration
        {
            get { return -1f; }
        }

        public virtual float TotalCooldownDuration
        {
            get { return -1f; }
        }

        public Action OnFailDueToCooldown { get; set; }
        public virtual bool AllowRunWhileAim()
        {
            return true;
        }
        public virtual float GetStealthHitChance()
        {
            return 0.0f;
        }


        /// <summary>
        /// Finds the bone by name on the holder's avatar, so Character must be set.
        /// </summary>
        protected Transform GetLeftHand()
        {
            return Character.avatar.FindBoneFromList("lefthand");
        }

        protected Transform GetRightHand()
        {
            return Character.avatar.FindBoneFromList("righthand");
        }

        /// <summary>
        /// When true, the hand mesh stays spawned while the item is sheathed.
        /// </summary>
        protected virtual bool EnableSpawningOnSheath()
        {
            return false;
        }

        public virtual float GetBasicDamageValue()
        {
            return -1;
        }
        public virtual float CalculateDamage(CharacterBase owner, CharacterBase attacker, DamageContext context)
        {
            return 0;
        }

        public virtual void AnimMessage(string id, AnimationEvent eventData)
        {

        }

        /// <summary>
        /// The mesh is updated before the base builds enchantments and plays sounds; on unequip it
        /// is updated after the base teardown.
        /// </summary>
        public override void OnEquip(bool mute)
        {
            UpdateAttachedObject();

            base.OnEquip(mute);
        }

        public override void OnUnEquip(bool mute)
        {
            base.OnUnEquip(mute);

            UpdateAttachedObject();
        }

        public virtual void Sheath()
        {
        }

        public virtual void Unsheath()
        {
        }

        /// <summary>
        /// Always the Weapon slot, regardless of the data's usable slots.
        /// </summary>
        public override List<ItemSlotType> GetSlots()
        {
            return new List<ItemSlotType> { ItemSlotType.Weapon };
        }

        protected virtual string GetHandBone()
        {
            return "righthand";
        }

        protected virtual string GetAttachedBoneID()
        {
            return GetHandBone();
        }
        /// <summary>
        /// Returns the spawned object, or null when nothing should be shown.
        /// </summary>
        public GameObject UpdateAttachedObject()
        {
            // No owning character: destroy any existing mesh and forget it.
            if (inventory == null || inventory.OwnerChar == null)
            {
                if (attachedObject != null)
                {
                    if (attachedObject.GameObject != null)
                    {
                        GameObject.Destroy(attachedObject.GameObject);
                    }

                    attachedObject = null;
                }

                return null;
            }

            // The data has neither a hand mesh nor a pickup prefab, so there is nothing to spawn.
            if (itemData.GetPickupPrefab() == null && itemData.handMesh.Get() == null)
            {
                return null;
            }

            // Unequipped, or sheathed without spawning allowed: detach from the avatar and
            // destroy.
            if (!equipped || (!EnableSpawningOnSheath() && IsSheathed()))
            {
                inventory.OwnerChar.RemoveAvatarObject(attachedObject, false);
                DespawnItem();

                return null;
            }

            // Creates and attaches a new mesh if none exists. Otherwise it adds or removes the
            // enchantment visual to match the current enchantments, re-hooks the mesh to the
            // current bone, and re-initialises its components with the current Character.
            if (attachedObject == null)
            {
                CreateAttachedMesh(inventory.OwnerChar.avatar.enableShadows);
                inventory.OwnerChar.AddAvatarObject(attachedObject, GetAttachedBoneID());
            }
            else
            {
                EnchantedItemVisual enchantVisual = attachedObject.GameObject.GetComponent<EnchantedItemVisual>();
                if (enchantVisual && !ShowEnchantmentVisual())
                {
                    GameObject.Destroy(enchantVisual);
                }
                if (!enchantVisual && ShowEnchantmentVisual())
                {
                    attachedObject.GameObject.AddComponent<EnchantedItemVisual>().SetEnchantedColor(GetEnchantmentColor());
                }

                inventory.OwnerChar.UpdateAvatarObject(attachedObject, GetAttachedBoneID());

                var handComponents = attachedObject.GameObject.GetComponentsInChildren<HandItemComponent>();
                foreach (HandItemComponent c in handComponents)
                {
                    c.Init(Character, this);
                }

                if (attachedObject.GameObject.GetComponent<HandItemComponent>() == null)
                {
                    attachedObject.GameObject.AddComponent<HandItemComponent>().Init(Character, this);
                }
            }

            return attachedObject.GameObject;
        }

        protected virtual bool IsSheathed()
        {
            return false;
        }

        public void DespawnItem()
        {
            if (attachedObject == null)
            {
                return;
            }

            GameObject.Destroy(attachedObject.GameObject);
            attachedObject = null;
        }

        /// <summary>
        /// Refreshes the mesh only while equipped, so a new enchantment's tint shows at once.
        /// </summary>
        public override EnchantmentState AddEnchantment(EnchantmentData enchantment, float level, bool hidden = false, bool noSave = false)
        {
            var state = base.AddEnchantment(enchantment, level, hidden, noSave);
            if (state != null)
            {
                if (equipped)
                {
                    UpdateAttachedObject();
                }
            }

            return state;
        }

        public override bool RemoveEnchantment(EnchantmentData enchantment)
        {
            // Refreshes on every successful removal; UpdateAttachedObject itself despawns the mesh
            // when the item is not equipped.
            if (base.RemoveEnchantment(enchantment))
            {
                UpdateAttachedObject();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prefers the hand mesh over the pickup prefab, and returns null without touching
        /// attachedObject when neither exists. Otherwise it replaces attachedObject, which the
        /// caller then hooks onto the avatar. Turning shadows off affects only MeshRenderer
        /// components. The root always ends up with a HandItemComponent.
        /// </summary>
        public AttachedCharacterMesh CreateAttachedMesh(bool enableShadows)
        {
            var original = itemData.handMesh.Get();
            if (original == null)
            {
                original = itemData.GetPickupPrefab();
            }
            if (original == null)
            {
                return null;
            }

            attachedObject = new AttachedCharacterMesh();
            attachedObject.GameObject = GameObject.Instantiate(original);
            attachedObject.item = this;
            if (ShowEnchantmentVisual())
            {
                attachedObject.GameObject.AddComponent<EnchantedItemVisual>().SetEnchantedColor(GetEnchantmentColor());
            }

            if (!enableShadows)
            {
                var meshes = attachedObject.GameObject.GetComponentsInChildren<MeshRenderer>();
                foreach (var mesh in meshes)
                {
                    mesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }

            var handComponents = attachedObject.GameObject.GetComponentsInChildren<HandItemComponent>();
            foreach (HandItemComponent c in handComponents)
            {
                c.Init(Character, this);
            }

            if (attachedObject.GameObject.GetComponent<HandItemComponent>() == null)
            {
                attachedObject.GameObject.AddComponent<HandItemComponent>().Init(Character, this);
            }

            return attachedObject;
        }
    }
}
