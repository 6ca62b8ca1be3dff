/*
 * Switches two inspector-set groups of objects in opposite directions. Show activates the first
 * group and hides the second, and Hide does the reverse, so either method can be wired to a UI
 * button event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class EnableDisableButtonFunctions : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> showOnClick;
        [SerializeField]
        private List<GameObject> hideOnClick;

        /// <summary>
        /// An object placed in both lists ends up inactive here and active in Hide, because the
        /// second loop runs last.
        /// </summary>
        public void Show()
        {
            foreach (GameObject obj in showOnClick)
                obj.SetActive(true);
            foreach (GameObject obj in hideOnClick)
                obj.SetActive(false);
        }

        public void Hide()
        {
            foreach (GameObject obj in showOnClick)
                obj.SetActive(false);
            foreach (GameObject obj in hideOnClick)
                obj.SetActive(true);
        }
    }
}
