/*
 * Toggles two objects once, at Awake, depending on showcase mode. enableIfDemo is shown and
 * disableIfDemo hidden only when showcase mode is on and, if enableIfMainMenu is set, stageMode is
 * also on; otherwise the reverse applies.
 */
using UnityEngine;

namespace Garrato.Demo
{
    public class EnableIfDemo : MonoBehaviour
    {
        public Transform enableIfDemo;
        public Transform disableIfDemo;

        public bool enableIfMainMenu;

        void Awake()
        {
            bool inDemo = GarratoMaster.Instance.IsInShowcaseMode();
            // With enableIfMainMenu off this is always true, so only showcase mode decides.
            bool isMainMenu = !enableIfMainMenu || GarratoMaster.Instance.stageMode;

            if (enableIfDemo != null)
                enableIfDemo.gameObject.SetActive(inDemo && isMainMenu);

            if (disableIfDemo != null)
                disableIfDemo.gameObject.SetActive(!(inDemo && isMainMenu));
        }
    }
}
