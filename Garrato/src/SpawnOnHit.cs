/*
 * When a collision or trigger entry comes from an object on one of the layerMask layers, spawns
 * one randomly chosen prefab at this object's position. It reports the new object through
 * OnSpawnObject and can destroy this object, or destroyObject, after a delay. Collisions and
 * triggers are each switched on by their own flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [AddComponentMenu("Garrato/Spawn Prefab On Hit")]
    public class SpawnOnHit : MonoBehaviour
    {
        public List<GameObject> prefabsToSpawn;
        public LayerMask layerMask;

        public Action<GameObject> OnSpawnObject;

        public bool destroyOnHit = true;
        public float waitToDestroy = 1;
        public GameObject destroyObject;

        public bool supportsCollisions = true;
        public bool supportsTriggers = false;

        private void OnTriggerEnter(Collider other)
        {
            // OR-ing in the layer's bit leaves the mask unchanged only if that bit is already set:
            // mask 0b0101 matches layer 2 (bit 0b0100) but not layer 1 (bit 0b0010).
            if (layerMask == (layerMask | (1 << other.gameObject.layer)) && supportsTriggers)
            {
                Spawn();
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (layerMask == (layerMask | (1 << collision.gameObject.layer)) && supportsCollisions)
            {
                Spawn();
            }
        }

        void Spawn()
        {
            if (prefabsToSpawn.Count > 0)
            {
                // Range excludes the count; a null entry spawns nothing, but destruction still
                // goes ahead.
                int randomIndex = UnityEngine.Random.Range(0, prefabsToSpawn.Count);

                if (prefabsToSpawn[randomIndex] != null)
                {
                    GameObject obj = Instantiate(prefabsToSpawn[randomIndex]);
                    obj.transform.position = transform.position;

                    OnSpawnObject?.Invoke(obj);
                }
            }

            if (destroyOnHit)
            {
                // Each qualifying hit starts its own timer, so several hits before the delay ends
                // queue several Destroy calls on the same object.
                StartCoroutine(WaitToDestroy());
            }
        }

        // Wait until destroying :)
        IEnumerator WaitToDestroy()
        {
            yield return new WaitForSeconds(waitToDestroy);

            if (destroyObject == null)
                Destroy(gameObject);
            else
                Destroy(destroyObject);
        }
    }
}
