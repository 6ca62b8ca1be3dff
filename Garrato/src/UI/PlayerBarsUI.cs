/*
 * Drives the player's health, stamina, mana and breath bars and the XP readout each frame.
 * OnEnable builds AttributeBar wrappers over the player's current stat objects, then subscribes
 * Flash on the mana and stamina bars to the not-enough events. It also listens for hover messages
 * that set a bar's ghost value, and OnDisable removes these subscriptions. Update rebuilds the
 * wrappers whenever the player's stat objects differ from the ones they wrap. It then refreshes
 * the values, shows breath only while the player is fully underwater, and fills the XP image and
 * text.
 */
using Garrato.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class PlayerBarsUI : MonoBehaviour
    {
        [Header("Bars")]
        public AttributeBarData healthBarData;
        public AttributeBarData staminaBarData;
        public AttributeBarData manaBarData;
        public AttributeBarData breathBarData;
        [Header("XP")]
        public Image xpFill;
        public TMP_Text xpFillAmountText;

        private AttributeBar healthBar;
        private AttributeBar staminaBar;
        private AttributeBar manaBar;
        private AttributeBar breathBar;

        private void OnEnable()
        {
            // Must run before the subscriptions below, because they bind to Flash on the bar
            // instances created here.
            BuildPlayerBars();
            MessagingSystem.AddLegacyListener<HoverModifyMaxedStatMessage>(OnHoverMessage);
            PlayerCharacter.instance.Stats.OnNotEnoughManaEvent += manaBar.Flash;
            PlayerCharacter.instance.Stats.OnNotEnoughStaminaEvent += staminaBar.Flash;
        }

        private void OnDisable()
        {
            PlayerCharacter.instance.Stats.OnNotEnoughManaEvent -= manaBar.Flash;
            PlayerCharacter.instance.Stats.OnNotEnoughStaminaEvent -= staminaBar.Flash;
            MessagingSystem.RemoveLegacyListener<HoverModifyMaxedStatMessage>(OnHoverMessage);
        }


        /// <summary>
        /// Carries a stat and a delta; OnHoverMessage puts the delta into the matching bar's
        /// ghostValue.
        /// </summary>
        public class HoverModifyMaxedStatMessage : MessageBase
        {
            public CharMaxedStatValue stat;
            public float delta;
        }

        /// <summary>
        /// Compares the message's stat by reference against each of the four player stats, so a
        /// stat that is none of them changes no bar.
        /// </summary>
        private void OnHoverMessage(HoverModifyMaxedStatMessage message)
        {
            PlayerCharacter player = PlayerCharacter.instance;
            if (message.stat == player.Stats.health)
            {
                healthBar.ghostValue = message.delta;
            }

            if (message.stat == player.Stats.mana)
            {
                manaBar.ghostValue = message.delta;
            }

            if (message.stat == player.Stats.stamina)
            {
                staminaBar.ghostValue = message.delta;
            }

            if (message.stat == player.Stats.breath)
            {
                breathBar.ghostValue = message.delta;
            }
        }

        private void Update()
        {
            PlayerCharacter player = PlayerCharacter.instance;
            if (player == null) return;

            // The comparison is by reference: if any of the player's stat objects has been
            // replaced, all four bars are rebuilt to wrap the current ones.
            if (healthBar.value != player.Stats.health ||
                staminaBar.value != player.Stats.stamina ||
                manaBar.value != player.Stats.mana ||
                breathBar.value != player.Stats.breath)
            {
                BuildPlayerBars();
            }

            healthBar.UpdateValue();
            staminaBar.UpdateValue();
            manaBar.UpdateValue();

            // The breath bar is shown and refreshed only while the player is fully underwater;
            // otherwise its container is hidden and its value is not updated.
            if (player.IsFullyUnderwater)
            {
                breathBar.ShowContainer();
                breathBar.UpdateValue();
            }
            else
            {
                breathBar.HideContainer();
            }

            if (xpFill != null)
            {
                xpFill.fillAmount = player.Stats.GetXPPercentage();
            }

            if (xpFillAmountText != null)
            {
                // Shows current XP as floor(requirement × fraction) over the requirement; for
                // example, a requirement of 200 at 0.375 gives "75/200".
                xpFillAmountText.text =
                    $"{Mathf.Floor(player.Stats.XPRequirement * player.Stats.GetXPPercentage())}/{player.Stats.XPRequirement}";
            }
        }

        /// <summary>
        /// Creates new wrappers on each call, giving every bar its data asset, its stat object and
        /// the player as character.
        /// </summary>
        private void BuildPlayerBars()
        {
            healthBar = new AttributeBar(healthBarData, PlayerCharacter.instance.Stats.health);
            healthBar.character = PlayerCharacter.instance;
            staminaBar = new AttributeBar(staminaBarData, PlayerCharacter.instance.Stats.stamina);
            staminaBar.character = PlayerCharacter.instance;
            manaBar = new AttributeBar(manaBarData, PlayerCharacter.instance.Stats.mana);
            manaBar.character = PlayerCharacter.instance;
            breathBar = new AttributeBar(breathBarData, PlayerCharacter.instance.Stats.breath);
            breathBar.character = PlayerCharacter.instance;
        }



    }
}
