/*
 * Summons a decoy NPC at a targeted ground point in front of the caster. While the spell is
 * locating, a ghost prefab previews a passing spot and is removed when the spot fails or locating
 * ends. ForceCast resolves the spawn point, plays a start effect and, after spawnDelay, builds an
 * NPC from the owner's stored record data. The NPC gets a set level, name, health and material,
 * relationships taken from the owner, hidden copies of the owner's armor and leveled status
 * effects. Death and an optional kill timer connect the NPC to effects and to removal from the
 * master record table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class SummonDecoySpellEffect : LocationSpellEffect
    {
        [SerializeField]
        protected string characterName = "Decoy";
        [SerializeField]
        protected LeveledInt characterLevel;
        [SerializeField]
        protected bool hasAI;
        [SerializeField]
        protected List<LeveledLeveledStatusEffect> characterEffects;
        [SerializeField]
        protected LeveledInt maxSpawnedAtOnce;

        [Header("Health")]
        [SerializeField]
        protected LeveledFloat decoyHealth;

        [Header("Lifetime")]
        [SerializeField]
        protected LeveledFloat lifetime;

        [Header("Destruction")]
        [SerializeField]
        protected bool destroyOnDeath;

        [Header("Material")]
        [SerializeField]
        protected Material customAvatarMaterial;

        [Header("Positioning")]
        [SerializeField]
        protected float minTargetDistance;
        [SerializeField]
        protected float maxTargetDistance;
        [SerializeField]
        protected float groundDistance;

        [Header("VFX")]
        [SerializeField]
        protected float spawnDelay;
        [SerializeField]
        protected GameObject ghostPrefab;
        [SerializeField]
        protected VisualEffect startSpawnEffect;
        [SerializeField]
        protected VisualEffect spawnEffect;
        [SerializeField]
        protected VisualEffect onLifetimeDespawnEffect;
        [SerializeField]
        protected VisualEffect onDeathEffect;

        private GameObject ghost;

        /// <summary>
        /// These overrides configure the LocationSpellEffect base: targeted-distance mode bounded
        /// by minTargetDistance and maxTargetDistance, ground placement at groundDistance, zero
        /// spawn distance, no scrolling and a forced straight direction.
        /// </summary>
        protected override LocationMode LocationMode => LocationMode.TargetedDistance;

        protected override float SpawnDistance => 0;

        protected override float MinDistance => minTargetDistance;

        protected override float MaxDistance => maxTargetDistance;

        protected override bool SpawnOnGround => true;

        protected override float GroundDistance => groundDistance;

        protected override bool EnableScrolling => false;

        protected override bool ForceStraightDirection => true;

        /// <summary>
        /// Locating switched off removes the preview; without a ghostPrefab no preview is ever
        /// made, so there is nothing to clean up.
        /// </summary>
        protected override void OnLocationStateChange(bool enable)
        {
            if (ghostPrefab == null) return;

            if (!enable && ghost != null)
            {
                GameObject.Destroy(ghost);
            }
        }

        /// <summary>
        /// One ghost is reused and moved on each passing update. A failing update destroys it, and
        /// the next passing update creates a fresh one.
        /// </summary>
        protected override void UpdateLocation(bool passes, Vector3 position, Vector3 direction)
        {
            if (ghostPrefab == null) return;

            if (passes)
            {
                if (ghost == null)
                {
                    ghost = GameObject.Instantiate(ghostPrefab);
                }
                ghost.transform.position = position;
                ghost.transform.rotation = Quaternion.LookRotation(direction);
            }
            else
            {
                if (ghost != null)
                {
                    GameObject.Destroy(ghost);
                }
            }
        }

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            if (Owner == null) return;

            // Position and direction are overwritten with the resolved spawn location; if none is
            // found, the cast ends with no effects played.
            if (!GetSpawnLocation(position, direction, out position, out direction)) return;
            startSpawnEffect.PlayEffect(position, null);

            // The spawn runs after spawnDelay seconds with the resolved position captured, and
            // SpawnAtLocation checks Owner again when the callback fires.
            Utility.CoroutineManager.RunDelayingCoroutine(spawnDelay, () =>
            {
                SpawnAtLocation(position);
            });
        }

        private void SpawnAtLocation(Vector3 position)
        {
            if (Owner == null) return;
            // The decoy is built from the parent of the owner's stored character data; when that
            // is null, nothing spawns, although the start effect has already played.
            CharacterData recordDataBase = (CharacterData)Owner.Record.StoredCharacterData.parent;
            if (recordDataBase == null)
            {
                return;
            }

            // Spawn level is characterLevel evaluated at the spell's Level.
            var npc = NPCSpawningUtility.SpawnNPC(recordDataBase, position, new LevelValue(characterLevel.GetValue(Level)));
            npc.avatar.SetOverrideMaterial(customAvatarMaterial);
            npc.characterData.CharName = characterName;
            // Both the maximum and the current health are set to decoyHealth at Level, so the
            // decoy starts at full health.
            npc.Stats.health.MaximumValue.BaseValue = decoyHealth.GetValue(Level);
            npc.Stats.health.Value = decoyHealth.GetValue(Level);
            npc.Relationships.SetOverrider(Owner.Record);
            npc.Relationships.SetFlipMode(true);

            // The default inventory is cleared. One of each armor item the owner has equipped is
            // then added, marked unremovable and hidden in the GUI, and auto-equipped so the decoy
            // wears it.
            npc.Inventory.RemoveAllItems();

            foreach(var item in Owner.equippedItems.GetAllItems())
            {
                if (item is Item.ArmorItem)
                {
                    foreach(var newItem in npc.Inventory.AddItemData(item.itemData, 1, true, true))
                    {
                        newItem.forceDisableRemoval = true;
                        newItem.forceHideInGUI = true;
                    }
                }
            }

            npc.AutoEquipInventory();

            foreach(var effect in characterEffects)
            {
                npc.ApplyEffect(effect.GetLeveledStatusEffect(Level), Owner);
            }

            if (!hasAI)
            {
                npc.SetAIActive(false);
            }

            // The closure captures this npc, so each spawned decoy reports its own death to
            // OnNPCDeath.
            npc.OnDeathEvent += (DamageContext c) =>
            {
                OnNPCDeath(npc, c);
            };

            // A kill timer is set only for a positive lifetime; zero or negative leaves the decoy
            // until it dies or is removed some other way.
            if (lifetime.GetValue(Level) > 0)
            {
                npc.KillTimerController.SetKillTimer(lifetime.GetValue(Level));
                npc.KillTimerController.OnKillTimerEnd += () =>
                {
                    TriggerDespawnTimer(npc);
                };
            }

            spawnEffect.PlayEffect(position, null);
        }

        /// <summary>
        /// Plays the despawn effect if one is set, despawns the record and removes it from the
        /// master record table.
        /// </summary>
        private void TriggerDespawnTimer(NonPlayerCharacter npc)
        {
            if (npc == null) return;

            onLifetimeDespawnEffect?.PlayEffect(npc.transform.position);
            npc.Record.Despawn();
            GarratoGame.instance.worldData.masterRecordTable.RemoveRecord(npc.Record);
        }
        
        /// <summary>
        /// The death effect always plays when set; the NPC object and record are removed only when
        /// destroyOnDeath is true, otherwise the body stays.
        /// </summary>
        private void OnNPCDeath(NonPlayerCharacter npc, DamageContext context)
        {
            if (npc == null) return;

            onDeathEffect?.PlayEffect(npc.transform.position);

            if (destroyOnDeath)
            {
                GarratoGame.instance.worldData.masterRecordTable.RemoveRecord(npc.Record);
                GameObject.Destroy(npc.gameObject);
            }
        }
    }
}
