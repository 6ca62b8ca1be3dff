/*
 * Toggles three optional particle objects from hand item events. Unsheath particles show while the
 * item is drawn, aim particles during aiming, and attack particles from the attack trigger until
 * the attack completes. Awake hides all of them, and death hides them again. Optionally, a follow
 * point is detached and made to track this transform with a scaled size each LateUpdate, and a
 * faceUp transform is kept aligned with the owning character's avatar rotation.
 */
using UnityEngine;

namespace Garrato.Item
{
    public class HandItemParticles : SimpleHandItemComponent
    {
        [SerializeField] private bool endOnKill = true;
        [SerializeField] private Transform unsheathParticles;
        [SerializeField] private Transform aimParticles;
        [SerializeField] private Transform attackParticles;

        [SerializeField] private bool followPointToFixScaling;
        [SerializeField] private float scaleMultiplication;
        [SerializeField] private Transform makeFollowPoint;
        [SerializeField] private Transform faceUp;

        private Transform characterAvatarTransform;

        protected override void OnDeath(DamageContext context)
        {
            base.OnDeath(context);
            if (endOnKill && makeFollowPoint != null)
            {
                // The follow point is destroyed whenever endOnKill is set, even if it was never
                // detached.
                Destroy(makeFollowPoint.gameObject);
            }

            if (unsheathParticles != null)
            {
                unsheathParticles?.gameObject.SetActive(false);
            }

            if (aimParticles != null)
            {
                aimParticles?.gameObject.SetActive(false);
            }

            if (attackParticles != null)
            {
                attackParticles?.gameObject.SetActive(false);
            }
        }

        private void Awake()
        {
            if (followPointToFixScaling)
            {
                // Detaching to the scene root stops the follow point from inheriting the
                // hierarchy's scale. makeFollowPoint must be assigned whenever this flag is set.
                makeFollowPoint.transform.parent = null;
                // Running the follow logic once here places the point before the first rendered
                // frame.
                LateUpdate();
            }

            if (unsheathParticles != null)
            {
                unsheathParticles?.gameObject.SetActive(false);
            }

            if (aimParticles != null)
            {
                aimParticles?.gameObject.SetActive(false);
            }

            if (attackParticles != null)
            {
                attackParticles?.gameObject.SetActive(false);
            }
        }

        private void LateUpdate()
        {
            if (followPointToFixScaling && makeFollowPoint != null)
            {
                makeFollowPoint.transform.position = transform.position;
                makeFollowPoint.transform.rotation = transform.rotation;
                // As a root object, its localScale is its world scale. It takes this transform's
                // local scale times the multiplier, so (2,2,2) with 0.5 gives (1,1,1), and a
                // multiplier left at 0 shrinks it to zero.
                makeFollowPoint.transform.localScale = transform.localScale * scaleMultiplication;
            }

            // Only set once the component sits under a character; until then faceUp does not rotate.
            if (characterAvatarTransform == null && faceUp != null)
            {
                CharacterBase character = GetComponentInParent<CharacterBase>();
                if (character != null)
                {
                    // The avatar transform is cached once found, so later frames skip the parent
                    // search.
                    characterAvatarTransform = character.avatar.transform;
                }
            }

            if (characterAvatarTransform != null && faceUp != null)
            {
                faceUp.rotation = characterAvatarTransform.rotation;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (followPointToFixScaling && makeFollowPoint != null)
            {
                // A detached follow point is not destroyed along with this object's hierarchy, so
                // it is removed here.
                Destroy(makeFollowPoint.gameObject);
            }
        }

        protected override void OnSheathComplete()
        {
            if (unsheathParticles != null)
            {
                unsheathParticles?.gameObject.SetActive(false);
            }
        }

        protected override void OnUnSheathComplete()
        {
            if (unsheathParticles != null)
            {
                unsheathParticles?.gameObject.SetActive(true);
            }
        }

        protected override void OnAimStart()
        {
            if (aimParticles != null)
            {
                aimParticles?.gameObject.SetActive(true);
            }
        }

        protected override void OnAimEnd(bool attackSuccess)
        {
            if (aimParticles != null)
            {
                aimParticles?.gameObject.SetActive(false);
            }
        }

        protected override void OnAttackComplete()
        {
            if (attackParticles != null)
            {
                attackParticles?.gameObject.SetActive(false);
            }
        }

        protected override void OnAttackTrigger(bool hardAttack)
        {
            if (attackParticles != null)
            {
                attackParticles?.gameObject.SetActive(true);
            }
        }
    }
}
