/*
 * Sets up a staged world at start. It sets the camera and, if loading is enabled for the current
 * mode, picks the first save head without an error. It then starts the game in stage mode with
 * that save or with none, and can pin the time of day. Update later forces the demo weather once
 * in showcase mode after the weather manager exists. In quickplay, Update instead fades out the
 * load screen once and skips everything else.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Garrato.Sky;
using Garrato.UI;

namespace Garrato {
    public class WorldStager : MonoBehaviour {
        public bool disableStagingIfQuickplay = true;

        [Header("Normal Mode")]
        public bool loadLastSave = true;
        [Header("Demo Mode")]
        public bool demoLoadLastSave = true;

        public Camera currentCamera;

        public bool forceTime;
        public float time;
        public bool demoForceTime;
        public float demoTime;

        public bool demoForceWeather;
        public Weather demoWeather;

        private bool setWeather;

        private bool quickplay;
        private bool fadedOut;

        private void Start() {
            CameraManager.SetCurrentCamera(currentCamera);
            bool isDemo = GarratoMaster.Instance.IsInShowcaseMode();
            bool loadSave = false;
            SaveHead saveFile = new SaveHead();

            // Try to load last save
            if((!isDemo && loadLastSave) || (isDemo && demoLoadLastSave)) {
                List<SaveHead> saveHeads = GlobalSaveManager.Instance.ReadAllSaveHeads();

                // Heads are tried in the order returned, and the first one without an error is
                // used.
                for(int i = 0; i < saveHeads.Count; i++) {
                    if(!saveHeads[i].error) {
                        saveFile = saveHeads[i];
                        loadSave = true;
                        break;
                    }
                }
            }

            // Actually load the save
            if(!loadSave) {
                GarratoMaster.PlayGame_StageMode(null);
            } else {
                var save = GlobalSaveManager.Instance.ReadSaveFile(saveFile.fileName);
                GarratoMaster.PlayGame_StageMode(save);
            }

            // Set time stuff
            if((!isDemo && forceTime) || (isDemo && demoForceTime)) {
                // The day length is zeroed before SetTime, and the forced time comes from demoTime
                // or time by mode.
                TimeManager.Instance.minutesToOneWorldDay = 0;
                TimeManager.Instance.SetTime(isDemo ? demoTime : time);
            }
        }

        private void Update() {
            if(quickplay) {
                if(!fadedOut) {
                    LoadScreenUI.ForceFadeOut();
                    fadedOut = true;
                }
                return;
            }

            // Retried every frame until the weather manager exists; setWeather then stops it from
            // running again. Region-based weather is switched off before the forced weather
            // starts.
            if(GarratoMaster.Instance.IsInShowcaseMode() && demoForceWeather && !setWeather && WeatherManager.instance != null) {
                WeatherManager.instance.weatherBasedOnRegion = false;
                WeatherManager.instance.StartWeather(demoWeather, 0);
                setWeather = true;
            }
        }
    }
}
