/*
 * Debug helper that shows or hides one object on a key press, optionally requiring left Shift or
 * left Control to be held, and can lock or unlock the mouse alongside.
 */
using UnityEngine;

namespace Garrato.UI
{
    /// <summary>
    /// Toggle UI for debugging.
    /// </summary>
    public class ToggleUI : MonoBehaviour
    {
        public KeyCode key;
        public bool shift;
        public bool ctrl;

        public GameObject ui;

        public bool defaultActive;
        public bool lockCursor;

        private void Start()
        {
            ui.SetActive(defaultActive);
        }

        private void Update()
        {
            if (Input.GetKeyDown(key))
            {
                // Only the left modifier keys are checked; right Shift or right Control do not
                // meet the requirement.
                if (shift && !Input.GetKey(KeyCode.LeftShift))
                {
                    //Don't toggle UI
                    return;
                }
                if (ctrl && !Input.GetKey(KeyCode.LeftControl))
                {
                    //Don't toggle UI
                    return;
                }

                if (lockCursor)
                {
                    // Reads the state before the toggle: hiding the UI passes true and showing it
                    // passes false.
                    GarratoGame.instance.LockMouse(ui.activeSelf);
                }


                ui.SetActive(!ui.activeSelf);
            }
        }
    }
}
