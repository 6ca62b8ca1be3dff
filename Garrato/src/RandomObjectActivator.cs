/*
 * Each time this component is enabled, deactivates every listed object and activates one chosen at
 * random. An empty list leaves everything as it was.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Garrato
{
    public class RandomObjectActivator : MonoBehaviour
    {
        public List<GameObject> objectsToSelect;

        private void OnEnable()
        {
            if (objectsToSelect.Count == 0) return;

            foreach (GameObject obj in objectsToSelect)
                obj.SetActive(false);

            // The integer overload of Range excludes its maximum, so the index always falls inside
            // the list.
            int selectedIndex = UnityEngine.Random.Range(0, objectsToSelect.Count);
            objectsToSelect[selectedIndex].SetActive(true);
        }
    }
}
