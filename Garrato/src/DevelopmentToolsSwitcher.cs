/*
 * Reads the debug tools flag once in Awake, activates one list of objects and deactivates the
 * other to match. Later changes to the flag are not applied. An object placed in both lists ends
 * with the second list's state.
 */
using UnityEngine;
using System.Collections.Generic;
using Garrato;

namespace Garrato
{
    public class DevelopmentToolsSwitcher : MonoBehaviour
    {
        public List<GameObject> enableIfDevelopmentToolsOn;
        public List<GameObject> disableIfDevelopmentToolsOn;

        void Awake()
        {
            // GarratoMaster has to exist before this Awake runs.
            var enableTools = MonoBehaviourSingleton<GarratoMaster>.Instance.buildSettings.enableDebugTools;
            foreach (var item in enableIfDevelopmentToolsOn)
            {
                item.SetActive(enableTools);
            }
            foreach (var item in disableIfDevelopmentToolsOn)
            {
                item.SetActive(!enableTools);
            }
        }
    }
}
