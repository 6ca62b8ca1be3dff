/*
 * Deactivates every listed object when this component wakes, so those objects begin play hidden
 * whatever their saved state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class HideInGame : MonoBehaviour
    {
        public List<GameObject> objects;
        private void Awake()
        {
            foreach (GameObject obj in objects)
                obj.SetActive(false);
        }
    }
}
