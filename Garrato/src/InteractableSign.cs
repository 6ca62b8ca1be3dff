/*
 * Interactable sign that shows its location text and outlines its first child mesh in white when
 * looked at. It supplies base interaction data only, and both its primary and alternate
 * interactions return default data.
 */
using UnityEngine;

namespace Garrato
{
    public class InteractableSign : MonoBehaviour, IInteractable
    {
        public string locationText;

        public bool enableGizmo = true;
        public Color gizmoColor = Color.black;

        public int interactionColor;

        GUIStyle style;

        MeshRenderer meshRenderer;

        // Start is called before the first frame update
        void Start()
        {
            // The renderer is found once at startup and used as the outline target; it is null if
            // the object has no child MeshRenderer.
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }

        GameObject IInteractable.GameObject => gameObject;

        InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
        {
            return new InteractionBaseData()
            {
                enabled = true,
                name = locationText,
                outlineRenderer = meshRenderer,
                outlineColor = InteractionOutlineColor.white,
            };
        }

        InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
        {
            return default;
        }

        InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
        {
            return default;
        }
    }
}
