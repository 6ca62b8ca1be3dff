/*
 * Destroys a one-shot particle effect, or a chosen object instead, once its particles should have
 * finished. Looping systems stay forever. For example, a duration of 2 and a start lifetime
 * multiplier of 3 gives a wait of 5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class AutoParticleDestroy : MonoBehaviour
    {
        public GameObject destroyCustom;

        private IEnumerator Start() 
        {
            ParticleSystem Ps = this.GetComponent<ParticleSystem>();
            if (Ps.main.loop == true)
                yield break;

            yield return new WaitForSeconds(Ps.main.duration + Ps.main.startLifetimeMultiplier);

            if (destroyCustom != null)
            {
                Destroy(destroyCustom);
                yield break;
            }


            Destroy(this.gameObject);
        }
    }
}
