/*
 * A switchable puzzle object that shows one set of GameObjects and hides another according to a
 * single flag, which it also saves. Every change to the flag, whether from a switch, from
 * CreateState or from a loaded state, goes through UpdateToggle so the scene matches the flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [RequireComponent(typeof(StaticSaveComponent))]
    public class PuzzleVisibility : PuzzleObject, ISwitchable, IComponentSaver
    {
        public bool isEnabled;
        public List<GameObject> enableObjectsOnEnable;
        public List<GameObject> disableObjectsOnEnable;

        void IComponentSaver.Init()
        {

        }

        void IComponentSaver.CreateState()
        {
            // Applies the inspector value of isEnabled to both object lists.
            UpdateToggle();
        }

        ComponentState IComponentSaver.SaveState(SaveReason reason)
        {
            // The flag is stored boxed in basicdata, and LoadState unboxes it as a bool, so the
            // state must come from this SaveState.
            return new ComponentState(isEnabled);
        }

        void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason)
        {
            isEnabled = (bool)saveData.basicdata;
            UpdateToggle();
        }

        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0f;
        }

        void ISwitchable.SwitchOn()
        {
            isEnabled = true;
            UpdateToggle();
        }

        void ISwitchable.SwitchOff()
        {
            isEnabled = false;
            UpdateToggle();
        }

        void ISwitchable.Toggle()
        {
            isEnabled = !isEnabled;
            UpdateToggle();
        }

        /// <summary>
        /// Both lists are driven from the same flag with opposite values, so one set is shown while
        /// the other is hidden.
        /// </summary>
        private void UpdateToggle()
        {
            foreach (GameObject x in enableObjectsOnEnable)
            {
                x?.SetActive(isEnabled);
            }

            foreach (GameObject x in disableObjectsOnEnable)
            {
                x?.SetActive(!isEnabled);
            }
        }
    }
}
