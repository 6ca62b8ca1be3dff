/*
 * For player targets only, spawns a global post-process volume at priority 100 with a leveled
 * weight and applies the configured value overrides when there are any. The weight drops to zero
 * when the player dies. Remove unsubscribes from the death event and destroys the volume's
 * GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato
{
    public partial class SpawnPostProcessEffect : Effect
    {
        [Serializable]
        public class FloatOverride
        {
            /// <summary>
            /// Identifier that names the profile value to override.
            /// </summary>
            public string id;

            public LeveledFloat value = new LeveledFloat();
        }

        [Serializable]
        public class Vector3Override
        {
            public string id;

            /// <summary>
            /// Default leveled value is zero at both ends.
            /// </summary>
            public LeveledVector3 value = new LeveledVector3(Vector3.zero, Vector3.zero);
        }

        public LeveledFloat weight = new LeveledFloat(1f);

        public VolumeProfile profile;

        public List<FloatOverride> floatOverrides = new List<FloatOverride>();

        public List<Vector3Override> vectorOverrides = new List<Vector3Override>();

        Volume spawnedVolume;

        public override void CreateState()
        {
            if (TargetCharacter == null)
                return;

            PlayerCharacter playerChar = TargetCharacter as PlayerCharacter;
            if (playerChar != null)
            {
                spawnedVolume = PostProcessEffectHelper.CreatePostProcessVolume(profile, 100f);
                spawnedVolume.weight = weight.GetValue(Level);
                // ApplyValues is called only when at least one override is configured.
                if (floatOverrides.Count > 0 || vectorOverrides.Count > 0)
                {
                    ApplyValues();
                }
                // Subscribes so the volume is hidden on death; Remove unsubscribes the same
                // handler.
                playerChar.OnDeathEvent += OnDeath;
            }
        }

        private void OnDeath(DamageContext context)
        {
            // Setting the weight to zero hides the volume, which stays in the scene until Remove
            // destroys it.
            spawnedVolume.weight = 0f;
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {

        }

        public override void Remove()
        {
            PlayerCharacter playerChar = TargetCharacter as PlayerCharacter;
            if (playerChar != null)
            {
                playerChar.OnDeathEvent -= OnDeath;
            }

            if (spawnedVolume != null)
            {
                GameObject.Destroy(spawnedVolume.gameObject);
            }
        }
    }
}
