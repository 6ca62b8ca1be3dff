/*
 * Plays sounds and spawns particle prefabs when the melee item it sits on reports a successful
 * parry or block. It holds subscriptions to the item's parry and block events only while the
 * weapon is drawn. Unsheathing adds them, and sheathing or unregistering removes them.
 */
using UnityEngine;
using Garrato.Utility;

namespace Garrato.Item
{
    public class BlockMeleeComponent : SimpleHandItemComponent
    {
        [SerializeField] private System.Collections.Generic.List<RaltadexAudioClip> onBlockSounds;
        [SerializeField] private System.Collections.Generic.List<RaltadexAudioClip> onParrySounds;

        [SerializeField] private GameObject onBlockParticles;
        [SerializeField] private GameObject onParryParticles;

        protected override void UnRegisterEvents()
        {
            base.UnRegisterEvents();
            if (handItem is MeleeItem meleeItem)
            {
                meleeItem.onParrySuccess -= OnParrySuccess;
                meleeItem.onBlockSuccess -= OnBlockSuccess;
            }
        }

        protected override void OnUnSheathComplete()
        {
            if (handItem is MeleeItem meleeItem)
            {
                // Removing before adding keeps one subscription per handler even if unsheathing
                // completes twice without a sheath in between. Removing a handler that isn't
                // attached does nothing.
                meleeItem.onParrySuccess -= OnParrySuccess;
                meleeItem.onBlockSuccess -= OnBlockSuccess;

                meleeItem.onParrySuccess += OnParrySuccess;
                meleeItem.onBlockSuccess += OnBlockSuccess;
            }
        }

        protected override void OnSheathComplete()
        {
            if (handItem is MeleeItem meleeItem)
            {
                meleeItem.onParrySuccess -= OnParrySuccess;
                meleeItem.onBlockSuccess -= OnBlockSuccess;
            }
        }

        private void OnParrySuccess()
        {
            // The Unity null check on this catches a destroyed component whose handler is still
            // invoked by the item's event.
            if (this == null || handItem is not MeleeItem || transform == null)
            {
                return;
            }
            SoundManager.PlayAudioAtTransform(onParrySounds, transform);
            if (onParryParticles != null)
            {
                // The particle object is spawned without a parent at the component's current
                // position, so it stays where the parry happened instead of moving with the
                // weapon.
                GameObject part = Instantiate(onParryParticles);
                part.transform.position = transform.position;
            }
        }

        private void OnBlockSuccess()

        {
            if (handItem is not MeleeItem || this == null)
            {
                return;
            }
            SoundManager.PlayAudioAtTransform(onBlockSounds, transform);
            if (onBlockParticles != null)
            {
                GameObject part = Instantiate(onBlockParticles);
                part.transform.position = transform.position;
            }
        }
    }
}
