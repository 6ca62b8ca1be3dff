using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class ActivateInGame : MonoBehaviour
    {
        public List<GameObject> objects;

        // Activate all the objects upon awake (game starting)
        private void Awake()
        {
            // A null entry in the list throws here and stops the remaining objects from being
            // activated.
            foreach (GameObject obj in objects)
            {
                obj.SetActive(true);
            }
        }
    }
}
