/*
 * Animates a float shader property on the parent NPC's skinned meshes once the NPC is dead, after
 * stopping the listed particle systems from emitting. Start registers a modifier on the NPC's
 * death wait time so the wait covers the delay plus the animation, and OnDestroy removes that
 * modifier again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garrato
{
    public class CharacterDeathEffect : MonoBehaviour
    {
        [SerializeField] private string shaderProperty;
        
        [SerializeField] private float animateTime;
        [SerializeField] private float delay;
        [SerializeField] private bool forceTimeExact;
        [SerializeField] private List<ParticleSystem> particlesToFade;
        
        private float value;
        private bool fadedParticles = false;
        private MaterialPropertyBlock block;
        
        private NonPlayerCharacter npc;

        private void Start()
        {
            npc = GetComponentInParent<NonPlayerCharacter>();
            block = new MaterialPropertyBlock();
            npc.DeathWaitTime.RegisterMod(DeathWaitTime);
        }

        private void OnDestroy()
        {
            npc.DeathWaitTime.UnregisterMod(DeathWaitTime);
        }

        /// <summary>
        /// With delay 1 and animateTime 2, an incoming wait of 2 becomes 3 and a wait of 5 stays 5;
        /// with forceTimeExact, both become 3.
        /// </summary>
        private float DeathWaitTime(float value)
        {
            if(forceTimeExact)
            {
                return delay + animateTime;
            }
            else if(value < delay + animateTime)
            {
                return delay + animateTime;
            }
            return value;
        }

        void Update()
        {
            if (npc != null && npc.Dead)
            {
                // Runs once: turning off looping and emission lets particles already alive finish
                // rather than vanish at once.
                if(!fadedParticles)
                {
                    foreach(var particle in particlesToFade)
                    {
                        var main = particle.main;
                        main.loop = false;

                        var emission = particle.emission;
                        emission.rateOverTime = 0.0f;
                        emission.rateOverDistance = 0.0f;
                    }

                    fadedParticles = true;
                }

                value += Time.deltaTime;
                if(value < delay)
                {
                    return;
                }

                foreach (var skinnedMesh in npc.avatar.GetSkinnedMeshRenderers())
                {
                    skinnedMesh.GetPropertyBlock(block);
                    // Written through a property block, so the renderer's material is not
                    // modified. With delay 1 and animateTime 2, value 2 gives 0.5; the value is
                    // not clamped, so it keeps rising past 1 afterwards.
                    block.SetFloat(shaderProperty, (value - delay) / animateTime);
                    skinnedMesh.SetPropertyBlock(block);
                }
            }
        }
    }
}
