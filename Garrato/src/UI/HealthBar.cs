/*
 * Drives a health bar's fill images from an IDamagable target's health and shows or hides a
 * container object. Each UpdateValue call reads the target's health data and refreshes the main
 * fill only when the value differs from the cached one. When both ghost images are assigned and
 * the target is a CharacterBase, it also draws the change predicted by the health stat's pending
 * delta. Once DisableHiding has been called, the container stays visible. Nothing here polls the
 * target, so callers must call UpdateValue repeatedly.
 */
namespace Garrato.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class HealthBar
    {
        public bool showIfNotFull = true;

        private float cachePercentage;
        private float cacheGhostValue;
        private IDamagable target;
        private AttributeBarData data;

        private bool disableHiding;

        public IDamagable Target {
            get { 
                return target;
            }
            // Both ghost fills are zeroed before switching targets, so the previous target's
            // predicted change is not drawn over the new one.
            set {
                if (data.ghostMask != null && data.ghostValue != null) {
                    data.ghostMask.fillAmount = 0;
                    data.ghostValue.fillAmount = 0;
                }
                target = value;
            }
        }

        public HealthBar(AttributeBarData data, IDamagable target = null)
        {
            this.data = data;
            this.target = target;
            // The container starts hidden. It appears on the first UpdateValue whose health value
            // differs from the cached one, which starts at 0, or through DisableHiding or
            // ShowContainer.
            data.containerUI.SetActive(false);
        }

        public void DisableHiding() {
            data.containerUI.SetActive(true);
            disableHiding = true;
        }

        public AttributeBarData GetData()
        {
            return data;
        }

        public virtual void UpdateValue()
        {
            // With no target, the container is hidden unless hiding was disabled. The activeSelf
            // check only skips SetActive calls that would change nothing.
            if(target == null && data.containerUI.activeSelf && !disableHiding)
            {
                HideContainer();
                return;
            }
            if (target == null)
                return;

            HealthbarUIData damagableData = target.GetHealthbarData();
            if (damagableData == null && data.containerUI.activeSelf && !disableHiding)
            {
                HideContainer();
                return;
            }
            if (damagableData == null)
                return;

            // Health is written straight into fillAmount, so it is treated as a 0 to 1 fraction.
            // The cache check means the fill write and the container activation happen only when
            // the value changes.
            float currentPercentage = damagableData.health;
            if(cachePercentage != currentPercentage)
            {
                data.fill.fillAmount = currentPercentage;
                data.containerUI.SetActive(true);
                cachePercentage = currentPercentage;
            }

            float deltaValue = 0;
            // Workaround for not having an ConceptualDamage Interface.
            CharacterBase character = target as CharacterBase;
            if (character != null) {
                deltaValue = character.Stats.health.FutureDelta.RunStack();
            }

            if(data.ghostMask != null && data.ghostValue != null) {
                // The pending delta becomes a fraction of maximum health; a non-character target
                // gets 0. For example, delta 20 with maximum 100 gives 0.2, so at current 0.5 the
                // mask fill is 0.7 and the ghost fill is 0.5.
                float deltaPercentage = character != null ? deltaValue / character.Stats.health.MaximumValue.Value : 0;
                if (deltaValue > 0) {
                    // Display "missing" portion of health bar - AND include predicted damage.
                    data.ghostMask.fillAmount = currentPercentage + deltaPercentage;
                    data.ghostValue.fillAmount = 1 - currentPercentage;
                } else if (deltaValue < 0) {
                    // Display filled portion of health bar - EXCLUDING incoming.
                    data.ghostMask.fillAmount = currentPercentage;
                    // For a negative delta, for example delta -20 with maximum 100 at current 0.5,
                    // the mask fill is 0.5 and the ghost fill is 0.2 + 0.5 = 0.7.
                    data.ghostValue.fillAmount = (-deltaPercentage) + (1-currentPercentage);
                } else {
                    data.ghostMask.fillAmount = 0;
                    data.ghostValue.fillAmount = 0;
                }
                cacheGhostValue = deltaValue;
            }
        }

        public void HideContainer()
        {
            data.containerUI.SetActive(false);
        }

        public void ShowContainer()
        {
            data.containerUI.SetActive(true);
        }
    }
}
