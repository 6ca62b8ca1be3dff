/*
 * Shows HUD feedback for damage to the player: a timed screen flash, a blood overlay whose opacity
 * is a curve of the health fraction, and arrows that point toward the attacker. Start subscribes
 * OnPlayerDamage to the player's damage event. Each positive hit starts a flash unless one is
 * running. For non-effect damage it also starts a coroutine that re-aims its own arrow every frame
 * until it expires.
 */
using Garrato.Utility;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class DamageIndicatorUI : MonoBehaviour
    {
        [Header("References")]
        public Image damageFlash;
        public Image bloodOverlayImage;
        public Transform damageDirectionalPivot;

        [Header("Prefabs")]
        public GameObject directionalPrefab;

        [Header("Settings")]
        public float damageFlashTime;
        public float damageFlashEndDelay = 0.2f;
        public float directionalDamageTime;
        public AnimationCurve bloodOverlayAmount;

        /// <summary>
        /// True from the start of a flash until damageFlashEndDelay after it ends, so hits during
        /// that span do not start another flash.
        /// </summary>
        bool isFlashing;

        PlayerCharacter player;
        public void Start()
        {
            player = PlayerCharacter.instance;
            player.OnDamageEvent += OnPlayerDamage;
        }

        void OnEnable()
        {
            damageFlash.gameObject.SetActive(false);
        }

        void OnDisable()
        {
            for (int i = 0; i < damageDirectionalPivot.childCount; i++)
            {
                Destroy(damageDirectionalPivot.GetChild(i).gameObject);
            }

            // Indicators parented here are destroyed, and the flag is cleared so the next hit can
            // flash again.
            isFlashing = false;
        }

        void Update()
        {
            UpdateBloodOverlay();
        }

        void OnPlayerDamage(float finaldamage, DamageContext context)
        {
            if (finaldamage <= 0)
                return;

            if (isActiveAndEnabled)
            {
                if (!isFlashing)
                {
                    CoroutineManager.RunExternalCoroutine(DamageFlash());
                }

                if (context.damageForm == DamageForm.effect)
                    return;

                var transform = CameraManager.CurrentCamera.transform;

                //If the player is not in first person, the directional indicator is relative to the player's facing
                if (!player.cameraController.firstPerson)
                    transform = player.transform;

                CoroutineManager.RunExternalCoroutine(DamageDirectional(context, transform));

            }
        }

        void UpdateBloodOverlay()
        {
            if (player == null)
            {
                bloodOverlayImage.color = new Color(bloodOverlayImage.color.r, bloodOverlayImage.color.g, bloodOverlayImage.color.b, 0);
                return;
            }

            // Example: 25 of 100 health gives 0.25, and the curve's value at that point becomes
            // the overlay alpha.
            var value = player.Stats.health.Value / player.Stats.health.MaximumValue.Value;
            value = bloodOverlayAmount.Evaluate(value);
            bloodOverlayImage.color = new Color(bloodOverlayImage.color.r, bloodOverlayImage.color.g, bloodOverlayImage.color.b, value);
        }

        IEnumerator DamageDirectional(DamageContext context, Transform pivot)
        {
            GameObject newDirectional = Instantiate(directionalPrefab);
            newDirectional.transform.SetParent(damageDirectionalPivot); //assign each dam inciator the same parent

            // Zeroing the position and both offsets puts the indicator's edges on its anchors
            // inside the shared parent.
            newDirectional.transform.localPosition = Vector3.zero;

            (newDirectional.transform as RectTransform).offsetMax = new Vector2(0, 0);
            (newDirectional.transform as RectTransform).offsetMin = new Vector2(0, 0);
            var startTime = Time.time;
            while (startTime + directionalDamageTime > Time.time)
            {
                if (newDirectional == null)
                    yield break;

                // The pivot is read again each frame, so the arrow follows the camera or player as
                // they turn, while the attacker position stays the one stored in the context.
                var playerPos = pivot.transform.position;

                //Get angle of hit
                var damageHitFlat = context.attackerPosition;
                var hitAngle = GetHitAngle(pivot, (playerPos - damageHitFlat).normalized);
                newDirectional.transform.localRotation = Quaternion.Euler(0, 0, -hitAngle);

                yield return null;
            }

            if (newDirectional != null)
            {
                // The indicator may already be gone if OnDisable cleared the parent, hence the
                // null checks.
                Destroy(newDirectional);
            }

        }

        IEnumerator DamageFlash()
        {
            isFlashing = true;
            damageFlash.gameObject.SetActive(true);
            yield return new WaitForSeconds(damageFlashTime);
            damageFlash.gameObject.SetActive(false);
            yield return new WaitForSeconds(damageFlashEndDelay);
            isFlashing = false;
        }

        float GetHitAngle(Transform player, Vector3 incomingDir)
        {
            // incomingDir runs from the attacker to the player, so negating it and dropping y
            // gives the flat direction toward the attacker.
            var incomingXZ = new Vector3(-incomingDir.x, 0, -incomingDir.z); // Get incoming direction


            // Signed angle around world up, measured from the flattened forward. An attacker
            // straight to the right gives 90 and one straight behind gives 180, and the caller
            // rotates the arrow by the negated value about z.
            return Vector3.SignedAngle(Vector3.ProjectOnPlane(player.forward, Vector3.up), incomingXZ, Vector3.up);
        }
    }
}
