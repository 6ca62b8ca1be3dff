/*
 * Swaps a Button's image between two sprites so it follows the button's interactable state. Awake
 * sets the starting sprite, and Update polls each frame, changing the sprite only when the state
 * differs from the cached copy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    [RequireComponent(typeof(Button))]
    public class DisabledButtonImage : MonoBehaviour
    {

        [SerializeField]
        private Sprite defaultSprite;
        [SerializeField]
        private Sprite disabledSprite;

        Button button;
        /// <summary>
        /// The last interactable value applied to the sprite. It is compared each frame to detect
        /// changes.
        /// </summary>
        bool interactable;

        void Awake()
        {
            button = GetComponent<Button>();

            button.image.sprite = (button.interactable) ? defaultSprite : disabledSprite;
            interactable = button.interactable;
        }

        void Update()
        {
            if (button.interactable != interactable)
            {
                button.image.sprite = (button.interactable) ? defaultSprite : disabledSprite;
                interactable = button.interactable;
            }
        }

    }
}
