/*
 * Detects melee hits by sweeping sample points along the weapon between physics steps while the
 * damage window is open. OnDamageStart clears the per-swing hit lists and records the starting
 * points. Each FixedUpdate then casts from every point's previous position to its current one and
 * passes new hits to the MeleeItem. OnDamageStop runs one last sweep. Each character and each
 * other damagable is hit at most once per swing.
 */
using Garrato.Avatar;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    public class MeleeDamageComponent : SimpleHandItemComponent
    {
        /// <summary>
        /// At least two points are required; with 2, the samples sit at the end point and halfway
        /// along the reach.
        /// </summary>
        [Min(2)]
        [SerializeField] private int pointCount = 2;
        [SerializeField] private float extraEndPoint = 0.1f;
        [SerializeField] private Transform startPoint;
        [SerializeField] private Transform endPoint;
        [Tooltip("Damage Radius - most of the time this can be 0, meaning a raycast")]
        [SerializeField] private float radius;

        private List<CharacterBase> hitCharacters;
        private List<IDamagable> hitDamagables;
        private bool isAttacking = false;
        private bool hitSuccess = false;
        /// <summary>
        /// Sample positions from the previous sweep; every cast runs from these to the current
        /// positions.
        /// </summary>
        private Vector3[] lastPoints;

        void OnDrawGizmosSelected()
        {
            if (startPoint == null || endPoint == null)
                return;

            Vector3[] curPoints = GetCurrentPoints();
            for (int i = 0; i < pointCount; i++)
            {
                float lerpStage = ((float)i) / ((float)pointCount);
                Gizmos.color = Color.Lerp(Color.red, Color.green, lerpStage);
                if (radius <= 0)
                {
                    Gizmos.DrawWireSphere(curPoints[i], 0.02f);
                }
                else
                {
                    Gizmos.DrawWireSphere(curPoints[i], radius);
                }

            }

        }

        /// <summary>
        /// Samples run from endPoint toward startPoint over the weapon length plus extraEndPoint
        /// and the global melee range extension, each at i/pointCount of that reach, so the last
        /// sample stops short of the full reach. E.g. 4 points, length 1, extra 0.1, no extension:
        /// reach 1.1, samples at 0, 0.275, 0.55 and 0.825.
        /// </summary>
        Vector3[] GetCurrentPoints()
        {
            Vector3[] curPoints = new Vector3[pointCount];

            Vector3 direction = Vector3.Normalize(startPoint.transform.position - endPoint.transform.position);
            float distance = Vector3.Distance(startPoint.transform.position, endPoint.transform.position) + extraEndPoint + RPGBalance.Instance.meleeDamageRangeExtension;

            for (int i = 0; i < pointCount; i++)
            {
                float curDist = ((float)i) / ((float)pointCount) * distance;
                curPoints[i] = endPoint.transform.position + direction * curDist;
            }
            return curPoints;
        }

        void FixedUpdate()
        {
            if (!isAttacking || character == null || character.Dead)
                return;

            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3[] curPoints = GetCurrentPoints();
            Vector3 direction = Vector3.zero;
            for (int i = 0; i < pointCount; i++)
            {
                // Points that did not move are skipped, which also avoids normalizing a zero
                // vector.
                if (curPoints[i] == lastPoints[i]) continue;
                Vector3 d = Vector3.Normalize(curPoints[i] - lastPoints[i]);
                float distance = Vector3.Distance(curPoints[i], lastPoints[i]);
                if (radius <= 0)
                {
                    hits.AddRange(Physics.RaycastAll(lastPoints[i], d, distance, GarratoGame.DamagableLayers(), QueryTriggerInteraction.Ignore));
                }
                else
                {
                    hits.AddRange(Physics.SphereCastAll(new Ray(lastPoints[i], d), radius, distance, GarratoGame.DamagableLayers(), QueryTriggerInteraction.Ignore));

                }

                // Adds up each moving point's unit sweep direction; the sum serves as a fallback
                // damage direction below.
                if (i == 0)
                {
                    direction = d;
                }
                else
                {
                    direction += d;
                }
                if (radius <= 0)
                {
                    Debug.DrawLine(curPoints[i], lastPoints[i], Color.red, 1);

                }
                else
                {
                    DebugExtension.DebugCapsule(curPoints[i], lastPoints[i], Color.red, radius, 1f);
                }
            }

            if (hits.Count == 0)
            {
                // With no hits the snapshot still advances, so the next sweep starts from here.
                lastPoints = curPoints;
                return;
            }

            MeleeItem meleeItem = handItem as MeleeItem;
            if (meleeItem == null)
            {
                Debug.LogError("MeleeDamageComponent must be attached to a melee item");
                return;
            }

            for (int i = 0; i < hits.Count; i++)
            {
                RaycastHit hit = hits[i];
                IDamagable damagable = hit.collider.gameObject.GetComponent<IDamagable>();
                if (damagable == null)
                {
                    damagable = hit.collider.gameObject.GetComponentInParent<IDamagable>();
                }
                if (damagable != null)
                {
                    // A hit on a body part is tracked per character, so several colliders of one
                    // body count once and the wielder never hits itself; other damagables are
                    // tracked per object.
                    CharacterBodyPart part = hit.collider.gameObject.GetComponent<CharacterBodyPart>();
                    if (part != null)
                    {
                        CharacterBase bodyHit = part.Avatar.TryGetCharacter();
                        if (bodyHit == character || hitCharacters.Contains(bodyHit))
                            continue;

                        hitSuccess = true;
                        hitCharacters.Add(bodyHit);
                        meleeItem.DamageCharacter(part, hit.point);
                    }
                    else
                    {
                        if (hitDamagables.Contains(damagable))
                            continue;

                        hitSuccess = true;
                        hitDamagables.Add(damagable);

                        Vector3 damageDirection = hit.point;
                        // A sphere cast reports a zero point for colliders already overlapping at
                        // the start of the sweep; in that case the summed sweep direction is used
                        // instead.
                        if (damageDirection == Vector3.zero)
                            damageDirection = direction;

                        meleeItem.DamageIDamagable(damagable, damageDirection);
                    }
                }
            }
            // hitSuccess stays true until the next OnDamageStart, so every later frame with hits
            // in the same swing calls HitSuccess again.
            if (hitSuccess)
                meleeItem.HitSuccess();

            lastPoints = GetCurrentPoints();

        }

        protected override void OnDamageStart()
        {
            hitCharacters = new List<CharacterBase>();
            hitDamagables = new List<IDamagable>();
            isAttacking = true;
            hitSuccess = false;
            lastPoints = GetCurrentPoints();
        }

        protected override void OnDamageStop()
        {
            // The final sweep runs while isAttacking is still true, catching motion since the last
            // physics step.
            FixedUpdate();
            isAttacking = false;
        }


    }
}
