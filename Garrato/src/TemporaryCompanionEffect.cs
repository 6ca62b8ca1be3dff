/*
 * Sets up an NPC target once, in CreateState, and reacts later through event handlers; Update and
 * Remove do nothing. Setup disables the NPC's dead-body container, can make it the applier's
 * companion, subscribes to its death and kill-timer events, and can swap its material. On death it
 * plays an optional visual effect and can delete the NPC's world record and GameObject. When the
 * kill timer ends it plays another optional effect, and both effects can be scaled to the
 * character's size.
 */
using UnityEngine;

namespace Garrato
{
    public class TemporaryCompanionEffect : Effect
    {
        [Header("Destruction")]
        [SerializeField] protected bool destroyOnDeath;
        [SerializeField] protected Material overrideMaterial;
        [SerializeField] protected VisualEffect onLifetimeDespawnEffect;
        [SerializeField] protected VisualEffect onDeathEffect;
        [SerializeField] protected bool scaleEffectsByCharacterBounds;
        [SerializeField] protected bool makeCompanion = true;

        public override void CreateState()
        {
            NonPlayerCharacter npc = TargetCharacter as NonPlayerCharacter;
            // Targets that are not a NonPlayerCharacter get no setup at all.
            if (npc == null) { return; }
            npc.disableDeadBodyContainer = true;
            // The caster, if any, takes the target as its companion.
            if (makeCompanion) ApplierCharacter?.Relationships.AddCompanion(npc.Record, CompanionType.Undefined);

            // The lambdas capture npc so each handler knows which NPC fired; the death event's
            // argument is forwarded as the DamageContext.
            npc.OnDeathEvent += (c) => { OnNPCDeath(npc, c); };
            npc.KillTimerController.OnKillTimerEnd += () => { OnDeathTimerTrigger(npc); };

            if (overrideMaterial != null)
            {
                npc.avatar.SetOverrideMaterial(overrideMaterial);
            }
        }
        
        public override void Update()
        {
        }

        public override void Remove()
        {
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0;
        }

        private void OnDeathTimerTrigger(NonPlayerCharacter npc)
        {
            if(npc == null) { return; }
            if(onLifetimeDespawnEffect != null)
            {
                TryApplyScaling(onLifetimeDespawnEffect.PlayEffect(npc.transform.position), npc.characterData);
            }
        }

        private void OnNPCDeath(NonPlayerCharacter npc, DamageContext context)
        {
            if (npc == null) { return; }
            if (onDeathEffect != null)
            {
                TryApplyScaling(onDeathEffect.PlayEffect(npc.transform.position), npc.characterData);
            }
            if (destroyOnDeath)
            {
                GarratoGame.instance.worldData.masterRecordTable.RemoveRecord(npc.Record);
                UnityEngine.GameObject.Destroy(npc.gameObject);
            }
        }

        private void TryApplyScaling(VisualEffectInstance instance, CharacterData characterData)
        {
            if (scaleEffectsByCharacterBounds)
            {
                if (instance.prefab != null)
                {
                    // Multiplies the spawned instance's existing local scale rather than setting
                    // it.
                    instance.prefab.transform.localScale *= GetScalingForCharacter(characterData);
                }
            }
        }

        private float GetScalingForCharacter(CharacterData characterData)
        {
            Vector3 avatarScale = characterData.Race.avatarScale.Get();
            var bounds = characterData.Race.bodySkin.Get().bodyType.rigBase.rigFBX.GetComponent<CharacterBoundsComponent>();
            if (bounds != null)
            {
                // The size is the bounds' ParticleRadius times avatarScale.x plus half of
                // avatarScale.z: radius 0.5 and scale (1, 1, 1) give 0.5 * 1.5 = 0.75.
                return bounds.ParticleRadius * (avatarScale.x + (avatarScale.z / 2));
            }
            else
            {
                // Falls back to the race's character prefab when the rig has no bounds component;
                // with neither, the returned 1 leaves the effect's scale unchanged.
                bounds = characterData.Race.characterPrefab.Get().GetComponent<CharacterBoundsComponent>();
                if (bounds != null)
                {
                    return bounds.ParticleRadius * (avatarScale.x + (avatarScale.z / 2));
                }
            }
            return 1;
        }
    }
}
