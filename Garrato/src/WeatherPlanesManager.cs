/*
 * Keeps a set of plane transforms for each registered owner object and exposes all of them as one
 * flat array. RegisterInterior builds six planes per box description, and UnregisterInterior
 * destroys an owner's planes. Both only mark the array dirty, and LateUpdate then rebuilds it once
 * and invokes onTransformArrayUpdate. Instance returns the existing manager or creates one on a
 * new GameObject.
 */
using System;
using System.Collections.Generic;
using Garrato;
using UnityEngine;

namespace Garrato
{
    [ScanClassForReload]
    public class WeatherPlanesManager : MonoBehaviour
    {
        [ClearOnReload]
        private static WeatherPlanesManager instance;
        
        /// <summary>
        /// Maps each owner to its planes. An owner is registered only once, and later calls for it
        /// are ignored until it is unregistered.
        /// </summary>
        private Dictionary<GameObject, List<Transform>> weatherPlaneOwners = new Dictionary<GameObject, List<Transform>>();
        /// <summary>
        /// Replaced, not edited, on each rebuild, so a caller holding an old array sees no change;
        /// it stays empty until the first rebuild.
        /// </summary>
        private Transform[] allTransforms = new Transform[0];
        private bool isDirty = false;

        public System.Action onTransformArrayUpdate;

        public Transform[] Transforms
        {
            get => allTransforms;
        }

        public static WeatherPlanesManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject()
                    {
                        name = "Weather Planes Manager"
                    }.AddComponent<WeatherPlanesManager>();
                }

                return instance;
            }
        }
        
        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Batching through isDirty means several registrations in one frame cost only one rebuild
        /// and one callback. The order follows dictionary enumeration, which is not guaranteed.
        /// </summary>
        private void LateUpdate()
        {
            if (isDirty)
            {
                isDirty = false;

                List<Transform> transformList = new List<Transform>();

                foreach (var i in weatherPlaneOwners)
                {
                    foreach (var j in i.Value)
                    {
                        transformList.Add(j);
                    }
                }

                allTransforms = transformList.ToArray();
                
                onTransformArrayUpdate?.Invoke();
            }
        }

        /// <summary>
        /// Each tuple gives a box center as an offset from the owner's position (Item1) and half
        /// sizes (Item2), with Item2.y used along world Z and Item2.z along world Y. Planes are
        /// children of this manager and placed from the owner's position at registration, so they
        /// do not follow later owner movement, and owner rotation and scale are not applied. An
        /// empty list still registers the owner, with no planes.
        /// </summary>
        public void RegisterInterior(GameObject owner, List<Tuple<Vector3, Vector3>> colliders)
        {
            if (weatherPlaneOwners.ContainsKey(owner)) return;
            
            List<Transform> transforms = new List<Transform>();

            foreach (var i in colliders)
            {
                var ownerPosition = owner.transform.position;

                // An owner at the origin with Item1 (0, 1, 0) and Item2 (2, 3, 4) gets planes at x
                // = ±2, z = ±3, and y = 5 and -3, one per face, each rotated so that its local up
                // axis lies along that face's axis.
                GameObject g1 = new GameObject("Collision Plane");
                g1.transform.parent = transform;
                g1.transform.position = ownerPosition + i.Item1 + new Vector3(i.Item2.x, 0, 0);
                g1.transform.rotation = Quaternion.Euler(0, 0, 90);

                GameObject g2 = new GameObject("Collision Plane");
                g2.transform.parent = transform;
                g2.transform.position = ownerPosition + i.Item1 + new Vector3(-i.Item2.x, 0, 0);
                g2.transform.rotation = Quaternion.Euler(0, 0, -90);

                GameObject g3 = new GameObject("Collision Plane");
                g3.transform.parent = transform;
                g3.transform.position = ownerPosition + i.Item1 + new Vector3(0, 0, i.Item2.y);
                g3.transform.rotation = Quaternion.Euler(90, 0, 0);

                GameObject g4 = new GameObject("Collision Plane");
                g4.transform.parent = transform;
                g4.transform.position = ownerPosition + i.Item1 + new Vector3(0, 0, -i.Item2.y);
                g4.transform.rotation = Quaternion.Euler(-90, 0, 0);

                GameObject g5 = new GameObject("Collision Plane");
                g5.transform.parent = transform;
                g5.transform.position = ownerPosition + i.Item1 + new Vector3(0, i.Item2.z, 0);

                GameObject g6 = new GameObject("Collision Plane");
                g6.transform.parent = transform;
                g6.transform.position = ownerPosition + i.Item1 + new Vector3(0, -i.Item2.z, 0);
                g6.transform.rotation = Quaternion.Euler(180, 0, 0);
                
                transforms.Add(g1.transform);
                transforms.Add(g2.transform);
                transforms.Add(g3.transform);
                transforms.Add(g4.transform);
                transforms.Add(g5.transform);
                transforms.Add(g6.transform);
            }

            weatherPlaneOwners[owner] = transforms;
            isDirty = true;
        }

        /// <summary>
        /// Unknown owners are ignored, and the destroyed transforms stay in Transforms until the
        /// next LateUpdate rebuild.
        /// </summary>
        public void UnregisterInterior(GameObject owner)
        {
            if (!weatherPlaneOwners.ContainsKey(owner)) return;

            foreach (var i in weatherPlaneOwners[owner])
            {
                Destroy(i.gameObject);
            }

            weatherPlaneOwners.Remove(owner);
            isDirty = true;
        }
    }
}
