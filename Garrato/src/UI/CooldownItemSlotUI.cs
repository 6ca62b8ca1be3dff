/*
 * Base for item slots that show a cooldown overlay and a flash. Subclasses supply Cooldown,
 * CooldownPercentage and IsSelected. UpdateSelected caches the frame and icon colors from the
 * selection state. Each frame, Update applies the cooldown fill, the frame color, and either a
 * flash blend or the cached icon color. The cached colors change only when UpdateSelected runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public abstract class CooldownItemSlotUI : MonoBehaviour
    {
        [SerializeField] protected Color focusedColor = Color.white;
        [SerializeField] protected Color defaultColor = Color.white;
        [SerializeField] protected Color selectedFrameColor = Color.white;
        [SerializeField] protected Color cooldownColor = Color.white;
        [SerializeField] protected Image iconImage;
        [SerializeField] protected Image selectedFrameImage;
        [SerializeField] protected Image flashImage;

        [Header("Flash Color")]
        [SerializeField] protected Color flashColor;
        [SerializeField] protected float flashSpeed;
        [Header("Cooldown")]
        [SerializeField] protected Image cooldownImage;

        /// <summary>
        /// Multiplies the focused or default tint; SetSprite sets it to white in both branches.
        /// </summary>
        protected Color baseColor;
        protected Color currentFrameColor;
        protected Color currentItemColor;
        protected Color currentCooldownItemColor;

        /// <summary>
        /// While isFlashing is true, Update blends the icon from flashColor toward its normal color
        /// as flashAmount rises, then clears the flag once flashAmount passes 1.
        /// </summary>
        protected bool isFlashing;
        protected float flashAmount = 0.0f;

        protected abstract float Cooldown { get; }
        protected abstract float CooldownPercentage { get; }
        protected abstract bool IsSelected { get; }

        protected void SetSprite(Sprite sprite)
        {
            if (sprite != null)
            {
                iconImage.enabled = true;
                iconImage.sprite = sprite;
                baseColor = Color.white; 
            }
            else
            {
                iconImage.enabled = false;
                baseColor = Color.white;
            }
        }

        public void UpdateSelected()
        {
            // An unselected frame is fully transparent.
            currentFrameColor = IsSelected ? selectedFrameColor : new Color(0f, 0f, 0f, 0f);
            currentItemColor = (IsSelected ? focusedColor : defaultColor) * baseColor;
            // The cooldown tint ignores both selection and baseColor.
            currentCooldownItemColor = defaultColor * cooldownColor;
            // During a flash, Update owns the icon color, so it is left alone here.
            if (!isFlashing)
            {
                iconImage.color = currentItemColor;
            }
        }

        protected void Update()
        {
            // Any positive Cooldown counts as cooling down; otherwise the overlay fill is forced
            // to zero.
            bool isCooldown = Cooldown > 0f;
            if (isCooldown)
            {
                cooldownImage.fillAmount = CooldownPercentage;
            }
            else
            {
                cooldownImage.fillAmount = 0f;
            }

            selectedFrameImage.color = currentFrameColor;
            if (isFlashing)
            {
                if (flashImage != null)
                {
                    // Both ends of this blend carry flashColor's components, so the flash image
                    // holds flashColor for the whole flash.
                    flashImage.color = Color.Lerp(flashColor, new Color(flashColor.r, flashColor.g, flashColor.b, flashColor.a), flashAmount);
                }
                iconImage.color = Color.Lerp(flashColor, isCooldown ? currentCooldownItemColor : currentItemColor, flashAmount);
                // A flash lasts about 1/flashSpeed seconds, so flashSpeed 4 ends after roughly a
                // quarter second. The flag clears on the frame after flashAmount passes 1, and
                // Color.Lerp clamps t to 1 until then.
                if(flashAmount > 1f)
                {
                    isFlashing = false;
                }
                flashAmount += flashSpeed * Time.deltaTime;
            }
            else
            {
                if (isCooldown)
                {
                    if (flashImage != null)
                    {
                        flashImage.color = new Color(0f, 0f, 0f, 0f);
                    }
                    iconImage.color = currentCooldownItemColor;
                }
                else
                {
                    if (flashImage != null)
                    {
                        flashImage.color = new Color(0f, 0f, 0f, 0f);
                    }
                    iconImage.color = currentItemColor;
                }
            }
        }
    }
}
