/*
 * Deals melee damage by sweeping a box each physics step while the item's damage window is open.
 * OnDamageStart clears the per-swing hit lists. FixedUpdate casts the box and hands each new
 * target to the melee item. OnDamageStop runs a final cast before closing the window.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    public class MeleeCollisionDamageComponent : SimpleHandItemComponent
    {
        private List<CharacterBase> hitCharacters;
        private List<IDamagable> hitDamagables;
        private bool isAttacking;
        private bool hitSuccess;

        private void OnDrawGizmosSelected()
        {
            // Draws a unit cube in this transform's local space.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
        }

        protected override void OnDamageStart()
        {
            // Fresh lists for each swing let each character and damagable be hit once per window.
            hitCharacters = new List<CharacterBase>();
            hitDamagables = new List<IDamagable>();
            isAttacking = true;
            hitSuccess = false;
        }

        protected override void OnDamageStop()
        {
            // The extra cast catches anything that entered the box since the last physics step,
            // before the window closes.
            FixedUpdate();
            isAttacking = false;
        }

        protected void FixedUpdate()
        {
            if (!isAttacking || character == null || character.Dead)
            {
                return;
            }

            // The box uses lossyScale as half extents and sweeps 1 unit along forward against the
            // game's damagable layers.
            RaycastHit[] hits = Physics.BoxCastAll(transform.position, transform.lossyScale, transform.forward, transform.rotation, 1, GarratoGame.DamagableLayers());

            MeleeItem item = handItem as MeleeItem;

            foreach (RaycastHit hit in hits)
            {
                // get point
                Vector3 point = hit.point;
                // BoxCastAll reports a zero point for colliders already overlapping at the start,
                // so the collider point closest to this transform is used instead.
                if (point == Vector3.zero)
                {
                    point = hit.collider.ClosestPoint(transform.position);
                }

                // get damagable

                IDamagable damagable = hit.collider.gameObject.GetComponent<IDamagable>();
                if (damagable == null)
                { 
                    // The search checks the collider's own object first, then its parents.
                    damagable = hit.collider.gameObject.GetComponentInParent<IDamagable>();
                }

                if (damagable != null)
                {

                    // damage character
                    Garrato.Avatar.CharacterBodyPart bodyPart = hit.collider.gameObject.GetComponent<Garrato.Avatar.CharacterBodyPart>();
                    if (bodyPart != null)
                    {
                        CharacterBase characterToHit = bodyPart.Avatar.TryGetCharacter();

                        // Hits are deduplicated by character, so several body parts of one
                        // character count once, and the wielder's own body parts are skipped.
                        if (characterToHit != character && !hitCharacters.Contains(characterToHit))
                        {
                            hitSuccess = true;
                            hitCharacters.Add(characterToHit);
                            item.DamageCharacter(bodyPart, point);
                        }

                    }
                    else
                    {
                        // damage other damagables
                        if (!hitDamagables.Contains(damagable))
                        {

                            hitSuccess = true;
                            hitDamagables.Add(damagable);
                            item.DamageIDamagable(damagable, point);
                        }
                    }
                }
            }
            if (hitSuccess)
            {
                item.HitSuccess();
            }
        }
    }
}
