/*
 * Instantiates each prefab in childrenPrefabs as a child of this object, starting from Awake, one
 * per frame in list order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    // Script used to split prefabs into its children
    public class SplitPrefab : MonoBehaviour
    {
        public List<GameObject> childrenPrefabs;

        public void Awake()
        {
            StartCoroutine("Fade");
        }

        IEnumerator Fade()
        {
            foreach(GameObject child in childrenPrefabs)
            {
                GameObject newGo = Instantiate(child, transform);
                // Yielding after each instantiation spreads the cost over frames instead of
                // spawning all children in one frame.
                yield return null;
            }


        }

    }
}
