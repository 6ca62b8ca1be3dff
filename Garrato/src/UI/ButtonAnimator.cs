/*
 * Drives an Animator from pointer hover and an active flag, and can swap the Image sprite between
 * two textures. It needs an Animator on the same object, fetched in Awake before any of these
 * calls.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class ButtonAnimator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Sprite activeTexture;
        public Sprite innactiveTexture;

        public string onHoverTrigger = "trigger_hover";
        public string onHoverBool = "hover";
        public string onActiveBool = "active";

        private Animator controller;

        private void Awake()
        {
            controller = GetComponent<Animator>();
        }

        public void SetActive(bool isActive)
        {
            controller.SetBool(onActiveBool, isActive);

            // The sprite is swapped only when both sprites are assigned; otherwise only the
            // animator bool changes.
            if (activeTexture != null && innactiveTexture != null)
            {
                GetComponent<Image>().sprite = isActive ? activeTexture : innactiveTexture;
            }
        }

        public void OnPointerEnter(PointerEventData ped)
        {
            // Entering fires the one-shot trigger and sets the hover bool; leaving clears only the
            // bool.
            controller.SetTrigger(onHoverTrigger);
            controller.SetBool(onHoverBool, true);
        }

        public void OnPointerExit(PointerEventData ped)
        {
            controller.SetBool(onHoverBool, false);
        }
    }
}
