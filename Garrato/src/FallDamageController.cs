/*
 * Tracks, once per physics step, the highest height the character reaches while airborne, and when
 * it lands it passes the drop (peak height minus landing height) to Stats.FallDamage. A character
 * counts as having just landed when it is grounded now but was not grounded on the previous
 * processed step, so previouslyGrounded must carry over between steps. A player whose controller
 * has input disabled or fall damage turned off sets a flag that cancels damage for the next
 * landing.
 */
using UnityEngine;
using Animancer;

namespace Garrato
{
    /// <summary>
    /// Applies fall damage to the character when it lands, based on the height it fell from
    /// </summary>
    public class FallDamageController : MonoBehaviour
    {
        private CharacterBase character;
        private float highestPointSinceGrounded;
        private bool fallDamageDisabled;


        /// <summary>
        /// Cached from start of the current grounded state.
        /// </summary>
        protected bool previouslyGrounded;

        private void Awake()
        {
            character = GetComponent<CharacterBase>();
        }

        public void FixedUpdate()
        {
            if (character?.Navigator == null)
            {
                return;
            }

            PlayerCharacter player = character as PlayerCharacter;
            if (player != null)
            {
                if (player.currentController.inputDisabled || !player.currentController.enableFallDamage)
                {
                    // This early return also skips the previouslyGrounded update. The flag stays
                    // set until a landing is processed, so that landing deals no damage even if
                    // the controller has since been re-enabled.
                    fallDamageDisabled = true;
                    return;
                }
            }


            if (!character.Navigator.IsGrounded)
            {
                // On the first airborne step after being grounded, the peak is overwritten, so a
                // height from an earlier fall never carries over. Example: leave the ground at
                // y=10, rise to 12, land at 2, and FallDamage receives 10.
                if (previouslyGrounded || character.transform.position.y > highestPointSinceGrounded)
                {
                    highestPointSinceGrounded = character.transform.position.y;
                }
            }

            if (!previouslyGrounded && character.Navigator.IsGrounded)
            {
                if (character.Navigator.EnableFallDamage && !fallDamageDisabled)
                {
                    character.Stats.FallDamage(highestPointSinceGrounded - character.transform.position.y);
                }

                // Clearing the flag only on landing confines the suppression to a single fall.
                fallDamageDisabled = false;
            }


            previouslyGrounded = character.Navigator.IsGrounded;
        }

    }
}
