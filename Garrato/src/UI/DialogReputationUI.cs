/*
 * Shows a reputation icon for the current dialog owner and opens a tooltip while the pointer is
 * over it. On enable, the icon area is hidden unless the owner is a CharacterBase. The tooltip
 * instance is created on pointer enter and destroyed on pointer exit or disable.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class DialogReputationUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Transform owningTransform;
        public GameObject tooltipPrefab;
        public List<Sprite> reputationSprites;
        public List<Color> reputationColors;

        public Image image;

        private GameObject tooltipPrefabInstance;

        private void OnEnable()
        {
            var dialog = GarratoGame.instance.gameUI.dialogPanel.dialogOwner as CharacterBase;
            var active = dialog != null;
            owningTransform.gameObject.SetActive(active);

            if (active)
            {
                // Uses the same 0..6 bucketing as the tooltip rows: a relationship of 1.7 becomes
                // 4.7 and index 4. After clamping, rep is never below 0, so the ceiling branch
                // only ever sees 0. Both lists need seven entries.
                var rep = Mathf.Clamp(dialog.Relationships.CalculateRelationship(PlayerCharacter.instance, false) + 3, 0, 6);
                var index = rep > 0 ? Mathf.FloorToInt(rep) : Mathf.CeilToInt(rep);
                image.sprite = reputationSprites[index];
                image.color = reputationColors[index];
            }
        }

        private void OnDisable()
        {
            if (tooltipPrefabInstance != null)
            {
                Destroy(tooltipPrefabInstance);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (tooltipPrefabInstance == null)
            {
                // Only one tooltip exists at a time. It is parented to the nearest Canvas above
                // this object, and since assigning a parent keeps world scale, localScale is reset
                // to one afterwards.
                tooltipPrefabInstance = Instantiate(tooltipPrefab);
                tooltipPrefabInstance.transform.parent = GetComponentInParent<Canvas>().transform;
                tooltipPrefabInstance.transform.localScale = Vector3.one;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (tooltipPrefabInstance != null)
            {
                Destroy(tooltipPrefabInstance);
            }
        }
    }
}
