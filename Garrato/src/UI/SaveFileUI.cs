/*
 * A save-slot row that shows a save's character name, file name and formatted date, and runs the
 * given callback on click. Hovering spawns a tooltip under the parent canvas, filled from the same
 * save header. Leaving, disabling or destroying the row destroys that tooltip.
 */
namespace Garrato.UI
{
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    
    public class SaveFileUI : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private TMP_Text filenameText;
        [SerializeField]
        private TMP_Text characternameText;
        [SerializeField]
        private TMP_Text dateText;
        [SerializeField]
        private GameObject tooltipPrefab;
        private LoadGameTooltip spawnedTooltip;
        private SaveHead saveHead;
        [SerializeField]
        private string dateFormat = "M/d/yyyy t";
        
        public void Init(SaveHead saveHead, System.Action onClick)
        {
            this.saveHead = saveHead;
            this.characternameText.text = saveHead.characterName;
            this.filenameText.text = saveHead.saveName;
            this.dateText.text = saveHead.SaveDateTimeConverted.ToString(this.dateFormat);
            this.button.onClick.AddListener(delegate {
                // A null callback leaves the button doing nothing.
                if (onClick != null)
                    onClick();
            });
        }
        
        private void OnDestroy()
        {
            if (spawnedTooltip != null)
            {
                UnityEngine.Object.Destroy(spawnedTooltip.gameObject);
            }
        }
        
        private void OnDisable()
        {
            // Removes the tooltip when the row is hidden, not only on pointer exit.
            if (spawnedTooltip != null)
            {
                UnityEngine.Object.Destroy(spawnedTooltip.gameObject);
            }
        }
        
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            // After Destroy, the field compares equal to null in Unity, so the next hover makes a
            // new tooltip; otherwise the existing one is refilled.
            if ((spawnedTooltip == null))
            {
                this.spawnedTooltip = UnityEngine.Object.Instantiate<GameObject>(this.tooltipPrefab).GetComponent<LoadGameTooltip>();
                // Parented to the enclosing canvas so that the tooltip is drawn with this UI.
                this.spawnedTooltip.transform.parent = this.GetComponentInParent<Canvas>().transform;
            }
            this.spawnedTooltip.Init(this.saveHead);
        }
        
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if ((spawnedTooltip != null))
            {
                UnityEngine.Object.Destroy(spawnedTooltip.gameObject);
            }
        }
    }
}
