/*
 * Spawns a short-lived scene marker wherever the player damages another character, using the
 * critical-hit sprite and color on critical hits and the damage ones otherwise. Start subscribes
 * to the player's damage event right away, or waits for the player-load event when no player
 * exists yet. RegisterPlayerEvents unsubscribes from that load event, so it runs once. Each marker
 * gets a timer that lifts it over its lifetime and removes it at the end, and OnDestroy cancels
 * every timer registered here.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    [RequireComponent(typeof(SceneMarkerUI))]
    public class NPCDeathUI : MonoBehaviour
    {
        public SceneMarkerData markerAsset;
        public Sprite damageIcon;
        public Sprite deathIcon;
        public Sprite criticalHitIcon;
        public Color damageColor = Color.white;
        public Color deathColor = Color.white;
        public Color criticalHitColor = Color.white;
        public float moveUpSpeed;
        public float lifetime;
        public float damageVisualMultiplier = 1.0f;
        public bool enableDamageText;
        [Tooltip("Adding a TMP_Text makes it display damage value")]
        public GameObject customMarker;

        private SceneMarkerUI sceneMarkerUI;

        /// <summary>
        /// Holds every timer registered here so OnDestroy can cancel them.
        /// </summary>
        private List<Timer> activeTimers = new List<Timer>();

        private void Start()
        {
            sceneMarkerUI = GetComponent<SceneMarkerUI>();

            if(PlayerCharacter.instance != null)
            {
                RegisterPlayerEvents();
            }
            else
            {
                GarratoGame.OnPlayerLoad += RegisterPlayerEvents;
            }
        }

        private void OnDestroy()
        {
            GarratoGame.OnPlayerLoad -= RegisterPlayerEvents;

            if(PlayerCharacter.instance != null)
                PlayerCharacter.instance.OnDamageCharacterPointEvent -= OnDamageOtherCharacter;

            foreach(Timer activeTimer in activeTimers)
            {
                activeTimer.Cancel();
            }
        }

        private void RegisterPlayerEvents()
        {
            GarratoGame.OnPlayerLoad -= RegisterPlayerEvents;
            PlayerCharacter.instance.OnDamageCharacterPointEvent += OnDamageOtherCharacter;
        }

        private void OnDamageOtherCharacter(float damage, DamageContext context, Vector3 position)
        {
            if (context.victim == null)
            {
                return;
            }            

            // Skips the hit when the sprite it would use is unset; && binds tighter than ||, so
            // each pair is checked on its own.
            if (damageIcon == null && !context.wasCriticalHit || criticalHitIcon == null && context.wasCriticalHit)
            {
                return;
            }

            SceneMarkerData marker = markerAsset.CreateMarkerInstance();
            // The start point is kept so every timer update offsets from the hit position rather
            // than from the marker's moving position.
            Vector3 startPosition = position;

            marker.SetTarget(startPosition, WorldManager.instance.loadedMap.id);
            marker.sprite = context.wasCriticalHit ? criticalHitIcon : damageIcon;

            marker.color = context.wasCriticalHit ? criticalHitColor : damageColor;

            activeTimers.Add(Timer.Register(lifetime,
                () => OnTimerComplete(marker),
                (f) => OnTimerUpdate(startPosition, f, marker)));

            if(customMarker == null)
            {
                sceneMarkerUI.AddMarker(marker);
            }
            else
            {
                var instMarker = sceneMarkerUI.AddMarker(marker, customMarker);

                // Damage text appears only with a custom marker that has a TMP_Text child; 12.4
                // damage at a multiplier of 2 shows 25.
                if(enableDamageText && instMarker.GetComponentInChildren<TMP_Text>() != null)
                {
                    instMarker.GetComponentInChildren<TMP_Text>().text = Mathf.RoundToInt(damage * damageVisualMultiplier).ToString();
                }
            }
        }

        private void OnTimerComplete(SceneMarkerData instance)
        {
            sceneMarkerUI.RemoveMarker(instance);
        }

        private void OnTimerUpdate(Vector3 startPosition, float time, SceneMarkerData instance)
        {
            // Lifts the marker by moveUpSpeed times time/lifetime, so moveUpSpeed is the total
            // rise when time reaches lifetime; with moveUpSpeed 1 and lifetime 2, a time of 1 puts
            // it 0.5 above the start.
            instance.SetTarget(startPosition + new Vector3(0, moveUpSpeed * (time/lifetime), 0), WorldManager.instance.loadedMap.id);
        }
    }
}
