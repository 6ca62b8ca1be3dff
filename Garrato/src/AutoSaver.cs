/*
 * Triggers autosaves on a timer and after load screens. Update saves once autoSaveTime seconds
 * have passed. While the game is paused or loading, the player is in a blocked state, the HUD is
 * closed, or hostile characters are near, it re-checks every autoSaveRetryTime seconds instead. A
 * handler on GarratoGame.OnLoadScreenPreDisable saves as each load screen closes, except the first
 * one unless SaveImmediately was set.
 */
using UnityEngine;

namespace Garrato
{
    [ScanClassForReload()]
    public class AutoSaver : MonoBehaviour
    {
        [SerializeField]
        private float autoSaveTime = 300;

        [SerializeField]
        private float autoSaveRetryTime = 1;

        [ClearOnReload]
        public static bool SaveImmediately;
        private bool firstLoadingScreenOccured;
        private float nextSaveTime;

        private void Awake()
        {
            GarratoGame.OnLoadScreenPreDisable += LoadscreenAutoSave;
            nextSaveTime = Time.time + autoSaveTime;
        }

        private void OnDestroy()
        {
            GarratoGame.OnLoadScreenPreDisable -= LoadscreenAutoSave;
        }

        private void Update()
        {
            if (Time.time > nextSaveTime)
            {
                if (GarratoGame.instance.isPaused || GarratoGame.instance.IsLoadingOrTimeStopped || PlayerCharacter.instance.IsOverriding || PlayerCharacter.instance.Dead || PlayerCharacter.instance.IsResting || !GarratoGame.instance.gameUI.hudLayer.isOpen || EnemiesNearby())
                {
                    // A blocked save is only delayed, so it fires within one retry interval of
                    // conditions allowing it.
                    nextSaveTime = Time.time + autoSaveRetryTime;
                }
                else
                {
                    GlobalSaveManager.Instance.AutoSave();
                    nextSaveTime = Time.time + autoSaveTime;
                }
            }
        }

        private bool EnemiesNearby()
        {
            foreach (CharacterBase c in WorldSingleton<CharacterManager>.Instance.GetCharactersInArea(PlayerCharacter.instance.transform.position, RPGBalance.Instance.restEnemyDistance))
            {
                // A relationship score of -3 or lower toward the player counts as hostile; the
                // search radius reuses the rest distance.
                if (c.Relationships.CalculateRelationship(PlayerCharacter.instance) <= -3)
                {
                    return true;
                }
            }

            return false;
        }

        private void LoadscreenAutoSave()
        {
            if (PlayerCharacter.instance == null)
            {
                return;
            }

            if (firstLoadingScreenOccured || SaveImmediately)
            {
                GlobalSaveManager.Instance.AutoSave();
            }

            // The flag is one-shot: it covers only the next load screen.
            SaveImmediately = false;
            firstLoadingScreenOccured = true;
        }
    }
}
