/*
 * Spawns lightning at random times and places around the current camera. SpawnLoop waits a random
 * time between spawnTimeMin and spawnTimeMax, then calls Trigger, which picks a point.
 * TriggerAtPoint places the particle prefab there at once and plays a thunder sound at the same
 * point after audioDelay seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Sky
{
    public class LightningSpawner : MonoBehaviour
    {
        [Header("Timing")]
        public float spawnTimeMin;

        public float spawnTimeMax;

        [Header("Sounds")]
        public List<RaltadexAudioClip> thunderSounds;

        public AudioSourceSettings audioSettings;
        public float audioDelay;

        [Header("Particle")]
        public GameObject particle;

        [Header("Spawning")]
        public float spawnHeight;

        public float minDistFromCamera;

        public float maxDistFromCamera;

        private void Start()
        {
            StartCoroutine(SpawnLoop());
        }

        public void TriggerAtCamera()
        {
            // The strike lands 100 units below the camera position.
            StartCoroutine(TriggerAtPoint(CameraManager.CurrentCamera.transform.position + new Vector3(0, -100, 0)));
        }

        public void Trigger()
        {
            Vector3 camPosition = CameraManager.CurrentCamera.transform.position;
            // The y value is spawnHeight as an absolute height. Only x and z are offset by the
            // camera position.
            Vector3 triggerPosition = new Vector3(0, spawnHeight, 0);
            triggerPosition.x = Random.Range(-maxDistFromCamera, maxDistFromCamera);
            triggerPosition.z = Random.Range(-maxDistFromCamera, maxDistFromCamera);

            // Each axis offset is pushed out to at least minDistFromCamera in size, so strikes
            // land in the four corner areas around the camera. With a minimum of 50 and a maximum
            // of 200, an x of 20 becomes 50, and an x of 0 or -10 becomes -50.
            if (triggerPosition.x > 0 && triggerPosition.x < minDistFromCamera)
            {
                triggerPosition.x = minDistFromCamera;
            }
            if (triggerPosition.x <= 0 && triggerPosition.x > -minDistFromCamera)
            {
                triggerPosition.x = -minDistFromCamera;
            }

            if (triggerPosition.z > 0 && triggerPosition.z < minDistFromCamera)
            {
                triggerPosition.z = minDistFromCamera;
            }
            if (triggerPosition.z <= 0 && triggerPosition.z > -minDistFromCamera)
            {
                triggerPosition.z = -minDistFromCamera;
            }

            triggerPosition.x += camPosition.x;
            triggerPosition.z += camPosition.z;
            StartCoroutine(TriggerAtPoint(triggerPosition));
        }

        private IEnumerator TriggerAtPoint(Vector3 point)
        {
            GameObject obj = Instantiate(particle);
            obj.transform.position = point;

            yield return new WaitForSeconds(audioDelay);

            SoundManager.PlayAudioAtPoint(thunderSounds, point, MixerGroup.ambient, 1.0f, false, audioSettings);
        }

        private IEnumerator SpawnLoop()
        {
            // Once the component is disabled the loop ends after its current wait. Only Start
            // launches it, so it does not restart.
            while (isActiveAndEnabled)
            {
                float time = Random.Range(spawnTimeMin, spawnTimeMax);

                yield return new WaitForSeconds(time);
                Trigger();
            }
        }
    }
}
