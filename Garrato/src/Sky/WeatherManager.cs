/*
 * Runs the world's weather with at most two live WeatherInstance objects: weatherA is the current
 * weather and weatherB the incoming one during a crossfade. StartWeather either replaces A at once
 * or creates B and starts a timed transition. Update feeds each instance its fade amount, advances
 * an unscaled transition clock and, when the clock completes, releases A and promotes B. Each
 * instance owns its spawned trigger element, particle object, looping ambient sounds and global
 * post-process volume, and scales all of them by that fade amount. Sky values are sampled by
 * blending the two time-of-day keyframes around the current time, then blending A and B by
 * transition progress.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Garrato.ChemistryEngine;
using System.Collections.Generic;
using Garrato.ChemistryEngine;

namespace Garrato.Sky
{
    /// <summary>
    /// The live state of one Weather asset; the manager obtains instances through
    /// Weather.CreateWeatherInstance. TransitionIn spawns its objects, UpdateWeather fades them
    /// each frame, and OnTransitionOutComplete releases them.
    /// </summary>
    public class WeatherInstance
    {
        #region VARIABLES

        public Weather weatherData;

        // spawned element
        private ElementComponent spawnedElement = null;

        // spawned particles
        private WeatherParticles spawnedParticles = null;

        // sky tod
        [NonSerialized] public int skyTodA;
        /// <summary>
        /// Together with skyTodA, these are indices into weatherData.times for the keyframes before
        /// and after the current time. UpdateTOD sets them and the manager's sky sampling reads
        /// them.
        /// </summary>
        [NonSerialized] public int skyTodB;

        // audio
        private List<RaltadexAudioInstance> ambientSourcesDay = null;
        /// <summary>
        /// Day and night loops are kept in separate lists so each gets its own volume. Both lists
        /// are null until TransitionIn fills them, so TransitionIn must run before UpdateWeather or
        /// OnTransitionOutComplete iterates them.
        /// </summary>
        private List<RaltadexAudioInstance> ambientSourcesNight = null;

        // fade
        private bool instantTransitionOut;

        // post processing
        private Volume postProcessVolume;
        #endregion VARIABLES

        #region FUNCTIONS

        public WeatherInstance(Weather weatherData)
        {
            this.weatherData = weatherData;
        }

        /// <summary>
        /// Returns null when the weather has no profile. The global volume is parented under the
        /// manager, and its weight starts at 1 for instant starts and at 0 otherwise, so
        /// UpdateWeather can raise it with the transition amount.
        /// </summary>
        private Volume CreatePostProcessVolume(bool instant)
        {
            if (weatherData.postProcessProfile.Get() == null)
                return null;

            GameObject volumeGameObject = new GameObject();
            volumeGameObject.transform.parent = WeatherManager.instance.transform;
            volumeGameObject.name = "Post Process Volume: " + weatherData.name;
            volumeGameObject.layer = GarratoGame.postProcessLayer;
            var result = volumeGameObject.AddComponent<Volume>();
            result.isGlobal = true;
            result.sharedProfile = weatherData.postProcessProfile.Get();
            result.weight = instant ? 1 : 0;
            return result;
        }

        /// <summary>
        /// Builds an element source that follows the player: a trigger sphere of radius 400 on a
        /// kinematic rigidbody with all motion frozen, so physics never moves it. Its element
        /// amount starts at 0 unless the start is instant, and UpdateWeather scales it toward the
        /// weather's full amount.
        /// </summary>
        private SkyElementComponent CreateElement(bool instant)
        {
            GameObject weatherGameObject = new GameObject();
            weatherGameObject.name = "Weather Element";
            weatherGameObject.layer = GarratoGame.elementLayer;

            weatherGameObject.AddComponent<FollowPlayer>();

            // add sphere
            SphereCollider sphereCollider = weatherGameObject.AddComponent<SphereCollider>();
            sphereCollider.radius = 400;
            sphereCollider.isTrigger = true;

            // add rigidbody
            Rigidbody rb = weatherGameObject.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ;
            rb.isKinematic = true;

            // add weather governor
            SkyElementComponent weatherGovernor = weatherGameObject.AddComponent<SkyElementComponent>();
            // A new ElementType is built, so fading its amount writes only to this object and not
            // to the one read from the asset.
            weatherGovernor.elementType = new ElementType(weatherData.elementType.Get().element, 0f);
            if (instant)
            {
                weatherGovernor.elementType.amount = weatherData.elementType.Get().amount;
            }
            return weatherGovernor;
        }

        /// <summary>
        /// Spawns everything this weather owns. Sounds start at volume 1 when instant and at 0
        /// otherwise. Sounds flagged applyInteriorLowpass go to the rain-weather mixer group, and
        /// the rest go to ambient. The element, volume and particles are created only when the
        /// asset defines them.
        /// </summary>
        public void TransitionIn(bool instant)
        {
            int volume = 0;
            if (instant)
            {
                volume = 1;
            }
            ambientSourcesDay = new List<RaltadexAudioInstance>();
            ambientSourcesNight = new List<RaltadexAudioInstance>();

            foreach (var sound in weatherData.ambientSoundsDay.Get())
            {
                if (sound.applyInteriorLowpass)
                {
                    AddAmbientSound(sound.asset, ambientSourcesDay, volume, MixerGroup.rainWeather);
                }
                else
                {
                    AddAmbientSound(sound.asset, ambientSourcesDay, volume, MixerGroup.ambient);
                }
            }
            foreach (var sound in weatherData.ambientSoundsNight.Get())
            {
                if (sound.applyInteriorLowpass)
                {
                    AddAmbientSound(sound.asset, ambientSourcesNight, volume, MixerGroup.rainWeather);
                }
                else
                {
                    AddAmbientSound(sound.asset, ambientSourcesNight, volume, MixerGroup.ambient);
                }
            }
            if (weatherData.elementType.Get().element != null)
            {
                spawnedElement = CreateElement(instant);
            }
            if (weatherData.postProcessProfile.Get() != null)
            {
                postProcessVolume = CreatePostProcessVolume(instant);
            }
            if (weatherData.particleObject.Get() != null)
            {
                // spawnedParticles is null if the prefab has no WeatherParticles component, and
                // every later particle step then skips it.
                GameObject particleObject = GameObject.Instantiate(weatherData.particleObject.Get());
                spawnedParticles = particleObject.GetComponent<WeatherParticles>();
            }
        }

        private void AddAmbientSound(RaltadexAudioAsset clip, List<RaltadexAudioInstance> list, int volume, MixerGroup group)
        {
            // Starts a looping play on the given mixer group and records the instance so it can be
            // faded and stopped later.
            RaltadexAudioInstance instance = clip.Play(
                volume, // volume
                 group, // mixer group
                 true // loop
             );
            list.Add(instance);
        }

        /// <summary>
        /// Records the instant flag and, when it is set, zeros particle emission at once. The timed
        /// fade itself comes from UpdateWeather running with transitioningIn false. The flag also
        /// stops UpdateWeather from rescaling the element and particles for the rest of the
        /// transition.
        /// </summary>
        public void TransitionOut(float time, bool instantTransitionOut = false)
        {
            this.instantTransitionOut = instantTransitionOut;

            if (instantTransitionOut)
            {
                if (spawnedParticles != null)
                {
                    foreach (var particle in spawnedParticles.particles)
                    {
                        particle.SetParticleTransition(0);
                    }
                }
            }
        }

        /// <summary>
        /// Releases what TransitionIn spawned: destroys the element, particle and volume objects,
        /// stops both sound lists, and replaces the lists with empty ones.
        /// </summary>
        public void OnTransitionOutComplete()
        {
            // destroy element
            if (spawnedElement != null)
            {
                GameObject.Destroy(spawnedElement.gameObject);
            }

            if (spawnedParticles != null)
            {
                GameObject.Destroy(spawnedParticles.gameObject);
                spawnedParticles = null;
            }

            foreach (var source in ambientSourcesDay)
            {
                source.Stop();
            }
            foreach (var source in ambientSourcesNight)
            {
                source.Stop();
            }
            ambientSourcesDay = new List<RaltadexAudioInstance>();
            ambientSourcesNight = new List<RaltadexAudioInstance>();

            // destroy spawned post processing volume
            if (postProcessVolume != null)
            {
                GameObject.Destroy(postProcessVolume.gameObject);

                postProcessVolume = null;
            }
        }

        /// <summary>
        /// The manager calls this every frame. transitionAmount is 1 outside a transition, the
        /// normalized progress when fading in, and its complement when fading out. For example,
        /// 0.75 s into a 3 s transition gives 0.25 for incoming B and 0.75 for outgoing A.
        /// </summary>
        public void UpdateWeather(WeatherManager manager, bool transitioning, bool transitioningIn)
        {
            if (spawnedParticles != null)
            {
                // Particles stay centred on the camera plus the prefab's offset.
                spawnedParticles.transform.position = WeatherManager.instance.GetParticlePosition() + spawnedParticles.offset;
            }

            float transitionAmount = 1.0f;
            if (transitioning)
            {
                transitionAmount = manager.WeatherTransTimeNormalized;
                if (!transitioningIn)
                {
                    transitionAmount = 1.0f - transitionAmount;
                }
            }
            // Each list gets the volume that AmbientAudioManager evaluates for this transition
            // amount.
            float normalValueDay = AmbientAudioManager.Instance.EvaluateDaytimeVolume(transitionAmount);
            float normalValueNight = AmbientAudioManager.Instance.EvaluateNighttimeVolume(transitionAmount);

            foreach (RaltadexAudioInstance source in ambientSourcesDay)
            {
                source.SetVolume(normalValueDay);
            }
            foreach (RaltadexAudioInstance source in ambientSourcesNight)
            {
                source.SetVolume(normalValueNight);
            }

            // apply post processing
            if (postProcessVolume != null)
            {
                // The post-process weight follows the same amount, so a fading-out weather's look
                // blends away as the new one blends in.
                postProcessVolume.weight = transitionAmount;
            }

            // Element strength and particle rates change only while transitioning, and are left
            // alone once an instant transition-out was requested. For example, a full amount of 10
            // at a transition of 0.3 gives 3.
            if (transitioning && !instantTransitionOut)
            {
                if (spawnedElement != null)
                {
                    spawnedElement.elementType.amount = weatherData.elementType.Get().amount * transitionAmount;
                    // trigger element change
                    spawnedElement.TriggerElementChange();
                }
                if (spawnedParticles != null)
                {
                    foreach (var particle in spawnedParticles.particles)
                    {
                        particle.SetParticleTransition(transitionAmount);
                    }
                }
            }
        }

        private Weather.TimeOfDayContainer GetSkyTOD(int index)
        {
            return weatherData.times.Get()[index];
        }

        // change the sky times
        public void UpdateTOD(float normalizedTime)
        {
            // Finds the first keyframe whose time is at or past normalizedTime and pairs it with
            // the one before, so times must be ascending. With times 0.25, 0.5 and 0.75, a time of
            // 0.6 gives A=1 and B=2, and 0.1 gives A=B=0. A time of 0.9 falls through, so both
            // become 2. An empty list leaves the indices unchanged.
            for (int i = 0; i < weatherData.times.Get().Count; i++)
            {
                if (normalizedTime <= weatherData.times.Get()[i].time)
                {
                    if (i == 0)
                    {
                        skyTodA = 0;
                    }
                    else
                    {
                        skyTodA = i - 1;
                    }
                    skyTodB = i;
                    return;
                }
            }
            if (!(weatherData.times.Get().Count > 0))
                return;
            skyTodA = weatherData.times.Get().Count - 1;
            skyTodB = weatherData.times.Get().Count - 1;
        }
        #endregion FUNCTIONS
    }

    /// <summary>
    /// A scene singleton published through the static instance in Awake. A single transition fades
    /// weatherA out with no weatherB, while a two-weather crossfade blends A into B.
    /// </summary>
    [ScanClassForReload]
    public class WeatherManager : MonoBehaviour
    {
        #region VARIABLES
        [ClearOnReload] public static WeatherManager instance;

        /// <summary>
        /// The default crossfade length in seconds for region-driven changes from StartWeatherIndex
        /// and RandomWeather.
        /// </summary>
        public float transitionTime = 3;
        /// <summary>
        /// Seconds since the last weather change after which a move between regions rewrites the
        /// random timer; the random offset used for that rewrite is drawn below this value.
        /// </summary>
        public float regionChangeTransitionDelay = 15;
        /// <summary>
        /// Seconds between automatic random weather picks in Update.
        /// </summary>
        public int randomWeatherDelay;
        // lowpass
        public string weatherLowpassParameterID = "rain_weather_lowpass";
        public int weatherLowpassEnabled = 1125;
        public int weatherLowpassDisabled = 22000;
        public float weatherLowpassFadeSpeed = 1;
        /// <summary>
        /// IDs of maps already entered. On a map's first entry, its initial weather, music and time
        /// are applied.
        /// </summary>
        private List<string> enteredMaps = new List<string>();
        // initial weathers
        public Weather initialWeather;

        /// <summary>
        /// When false, neither region changes nor the random timer change the weather.
        /// </summary>
        [NonSerialized] public bool weatherBasedOnRegion = true; 

        // instances
        [NonSerialized] private WeatherInstance weatherA = null;
        [NonSerialized] private WeatherInstance weatherB = null;

        // weather transition
        [NonSerialized] public bool weatherTransitionEnabled;
        /// <summary>
        /// True while only the current weather fades out with no incoming one; sky sampling then
        /// reads A alone.
        /// </summary>
        [NonSerialized] public bool weatherTransitionSingle;
        /// <summary>
        /// The elapsed time advances with unscaled delta time, so a zero time scale does not stall
        /// transitions.
        /// </summary>
        [NonSerialized] private float weatherTransTime;
        [NonSerialized] private float weatherTransTotalTime;
        /// <summary>
        /// The elapsed time is not reset when a transition ends, so this value stays at or above 1
        /// until StartWeather or StopCurrentWeather sets the clock to 0 again.
        /// </summary>
        public float WeatherTransTimeNormalized
        {
            get
            {
                return weatherTransTime / weatherTransTotalTime;
            }
        }
        // weather randomizer
        private float lastRandomWeatherChange;
        /// <summary>
        /// Guards Awake so a repeated call neither reassigns the instance nor subscribes
        /// OnRegionChange twice.
        /// </summary>
        private bool initiated;
        /// <summary>
        /// Set once state is created or loaded; the first-entry map defaults apply only after that.
        /// </summary>
        private bool loaded;

        /// <summary>
        /// For instant changes, Start is immediately followed by Complete. For crossfades, Complete
        /// fires when Update promotes the incoming weather, which can be null after a single
        /// fade-out.
        /// </summary>
        public Action<WeatherInstance> OnWeatherChangeStart;
        public Action<WeatherInstance> OnWeatherChangeComplete;

        [Serializable]
        public class WeatherAudioAsset
        {
            public RaltadexAudioAsset asset;
            public bool applyInteriorLowpass;
        }

        /// <summary>
        /// Refreshed in each Update from the sky's temperature float, but only while a current
        /// weather exists.
        /// </summary>
        [NonSerialized] public float temperature;

        /// <summary>
        /// The region the player is in, or null when there is no WorldManager.
        /// </summary>
        private Region CurrentRegion
        {
            get
            {
                if (WorldManager.instance != null)
                    return WorldManager.instance.regionManager.currentRegion;
                else
                    return null;
            }
        }
        #endregion VARIABLES

        #region FUNCTIONS

        public Vector3 GetParticlePosition()
        {
            return CameraManager.CurrentCamera.transform.position;
        }

        public WeatherInstance GetCurrentWeather()
        {
            return weatherA;
        }

        public WeatherInstance GetTransitioningWeather()
        {
            return weatherB;
        }

        /// <summary>
        /// True if either the current or the incoming weather is wet, so wetness begins as soon as
        /// a crossfade to a wet weather starts and lasts until any wet weather is fully released.
        /// </summary>
        public bool IsWet()
        {
            if (weatherA != null && weatherA.weatherData.isWet.Get()) return true;
            if (weatherB != null && weatherB.weatherData.isWet.Get()) return true;
            return false;
        }

        public void Awake()
        {
            if(initiated)
            {
                return;
            }
            instance = this;
            initiated = true;
            GarratoGame.OnRegionChange += OnRegionChange;
        }

        public void OnDestroy()
        {
            GarratoGame.OnRegionChange -= OnRegionChange;
        }

        /// <summary>
        /// For a new game, starts the inspector's initial weather instantly and restarts the random
        /// timer.
        /// </summary>
        public void CreateState()
        {
            loaded = true;
            if (initialWeather != null)
            {
                StartWeather(initialWeather, 0, true);
                lastRandomWeatherChange = Time.time;
            }
        }

        /// <summary>
        /// Stores the weather for the current map only; the incoming weather B wins over A so a
        /// save mid-transition keeps the target. With no weather, none is stored for the map.
        /// </summary>
        public WeatherState SaveState()
        {
            WeatherState state = new WeatherState();
            if (weatherB != null)
            {
                state.weatherID[WorldManager.instance.currentMap.id] = BuiltLookupTable.Instance.GetGuid(weatherB.weatherData);
            }
            else if (weatherA != null)
            {
                state.weatherID[WorldManager.instance.currentMap.id] = BuiltLookupTable.Instance.GetGuid(weatherA.weatherData);
            }
            

            // The random timer is also stored under the current map. enteredMaps is assigned by
            // reference, so the state shares the live list.
            state.lastRandomWeatherChange[WorldManager.instance.currentMap.id] = lastRandomWeatherChange;
            state.enteredMaps = enteredMaps;
            return state;
        }

        /// <summary>
        /// Restores the entered maps and, only if the save has an entry for the current map, starts
        /// that weather instantly; otherwise the present weather stays. The random timer is
        /// restored the same way.
        /// </summary>
        public void LoadState(WeatherState state)
        {
            loaded = true;
            if (state.enteredMaps != null)
            {
                enteredMaps = state.enteredMaps;
            }
            if (state.weatherID.ContainsKey(WorldManager.instance.currentMap.id))
            {
                StartWeather((Weather)BuiltLookupTable.Instance.GetValue(state.weatherID[WorldManager.instance.currentMap.id]), 0, true);
            }
            if (state.lastRandomWeatherChange.ContainsKey(WorldManager.instance.currentMap.id))
            {
                lastRandomWeatherChange = state.lastRandomWeatherChange[WorldManager.instance.currentMap.id];
            }
        }

        /// <summary>
        /// Handles region changes. On a map change, or while the load screen is up, a first entry
        /// into a map that has an initial weather starts it instantly; otherwise a random region
        /// weather starts instantly. The first entry also applies the initial music, and the
        /// initial time unless it is -1. Region moves within a map only adjust the random timer.
        /// </summary>
        private void OnRegionChange(bool changedMap)
        {
            if (!weatherBasedOnRegion)
            {
                return;
            }
            if (GarratoGame.instance.isLoadScreenEnabled || changedMap)
            {
                // Computed before the map is added, so all three first-entry checks below see the
                // same value.
                bool enteredMap = enteredMaps.Contains(WorldManager.instance.currentMap.id);
                if (loaded && !enteredMap && WorldManager.instance.currentMap.mapSettings.initialWeather != null)
                {
                    StartWeather(WorldManager.instance.currentMap.mapSettings.initialWeather, 0, true);
                    lastRandomWeatherChange = Time.time;
                }
                else
                {
                    RandomWeather(false, true);
                }
                if (loaded && !enteredMap && WorldManager.instance.currentMap.mapSettings.initialMusic != null)
                {
                    MusicManager.Instance.CurrentMusicPlayer.Stop();
                    MusicManager.Instance.CurrentMusicPlayer.PlaySong(WorldManager.instance.currentMap.mapSettings.initialMusic);
                }
                if (loaded && !enteredMap && WorldManager.instance.currentMap.mapSettings.initialTime != -1)
                {
                    TimeManager.Instance.SetTime(WorldManager.instance.currentMap.mapSettings.initialTime);
                }
                enteredMaps.Add(WorldManager.instance.currentMap.id);
            }
            else // check if player leave region for long enough
            {
                // The timer is rewritten only when the last change is older than
                // regionChangeTransitionDelay, using a random value in [0, delay).
                if (Time.time - lastRandomWeatherChange > regionChangeTransitionDelay)
                {
                    float randomFloat = UnityEngine.Random.Range(0, regionChangeTransitionDelay);
                    // rewind so will change soon
                    lastRandomWeatherChange = randomWeatherDelay - randomFloat;
                }
            }
        }

        // enable weather from regions weather list
        public void StartWeatherIndex(int index, bool instant = false)
        {
            // Clamps the index into the region's list: with 3 entries, 5 becomes 2 and -1 becomes
            // 0. A null entry stops the current weather instead of starting one.
            if (index >= CurrentRegion.weathers.Get().Count)
            {
                index = CurrentRegion.weathers.Get().Count - 1;
            }
            if (index < 0)
            {
                index = 0;
            }
            Weather weather = CurrentRegion.weathers.Get()[index].weather;
            if (weather == null)
            {
                StopCurrentWeather(transitionTime, instant, CurrentRegion.instantParticleTransitionOnEnter.Get());
            }
            else
            {
                StartWeather(weather, transitionTime, instant);
                lastRandomWeatherChange = Time.time;
            }
        }

        // enable a random weather from the regions weather list
        public void RandomWeather(bool forceDifferent = false, bool instant = false)
        {
            // Does nothing outside any region.
            if (CurrentRegion == null)
            {
                return;
            }
            Weather weather = null;
            // forceDifferent applies only when a current weather exists to differ from.
            if (forceDifferent && weatherA != null)
            {
                weather = CurrentRegion.GetDifferentRandomWeather(weatherA.weatherData);
            }
            else
            {
                weather = CurrentRegion.GetRandomWeather();
            }
            // A null pick stops the current weather; in either case the random timer restarts.
            if (weather == null)
            {
                StopCurrentWeather(transitionTime, instant, CurrentRegion.instantParticleTransitionOnEnter.Get());
                lastRandomWeatherChange = Time.time;
            }
            else
            {
                StartWeather(weather, transitionTime, instant);
                lastRandomWeatherChange = Time.time;
            }
        }

        /// <summary>
        /// Starts a single fade-out of A over time seconds with no incoming weather. When Update
        /// completes it, A is released and the current weather becomes null.
        /// instantParticleOverride zeros A's particles immediately. The call is ignored when there
        /// is no current weather.
        /// </summary>
        public void StopCurrentWeather(float time, bool instant = false, bool instantParticleOverride = false)
        {
            if (weatherA == null)
            {
                return;
            }
            weatherTransitionSingle = true;
            weatherTransitionEnabled = true;
            weatherTransTotalTime = time;
            weatherTransTime = 0;
            weatherA.TransitionOut(time, instantParticleOverride);
        }

        /// <summary>
        /// Null is ignored. With no current weather, the change is forced to be instant.
        /// </summary>
        public void StartWeather(Weather weather, float time, bool instant = false)
        {
            if (weather == null)
            {
                return;
            }


            if (weatherA == null)
            {
                instant = true;
            }

            // Instant path: any incoming and current weathers are released at once, the main and
            // battle music pools are updated for the new weather, and the new instance is
            // installed at full strength, with the transition flags cleared and both events fired
            // back to back.
            if (instant)
            {
                WeatherInstance newInstance = weather.CreateWeatherInstance();
                if (weatherB != null)
                {
                    weatherB.OnTransitionOutComplete();
                    weatherB = null;
                }
                if (weatherA != null)
                {
                    weatherA.OnTransitionOutComplete();
                    // remove any existing music
                    MusicManager.Instance.RemoveAndAddSongs(MusicManager.MusicPlayer.main, newInstance.weatherData.mainSongs.Get(), weatherA.weatherData.mainSongs.Get(), true);
                    MusicManager.Instance.RemoveAndAddSongs(MusicManager.MusicPlayer.battle, newInstance.weatherData.battleSongs.Get(), weatherA.weatherData.battleSongs.Get(), true);
                }
                else // new
                {
                    MusicManager.Instance.AddSongs(MusicManager.MusicPlayer.main, newInstance.weatherData.mainSongs.Get());
                    MusicManager.Instance.AddSongs(MusicManager.MusicPlayer.battle, newInstance.weatherData.battleSongs.Get());
                }

                weatherA = newInstance;
                weatherA.TransitionIn(true);
                weatherTransitionSingle = false;
                weatherTransitionEnabled = false;
                weatherTransTime = 0f;
                OnWeatherChangeStart?.Invoke(newInstance);
                OnWeatherChangeComplete?.Invoke(newInstance);
            }
            else
            {
                // Crossfade path: an in-flight incoming weather is discarded at once. The new one
                // becomes B and fades in from zero while A fades out over time seconds.
                if (weatherB != null)
                {
                    weatherB.OnTransitionOutComplete();
                }
                weatherB = weather.CreateWeatherInstance();
                weatherTransitionSingle = false;
                weatherTransitionEnabled = true;
                weatherTransTotalTime = time;
                weatherTransTime = 0;
                weatherB.TransitionIn(false);
                OnWeatherChangeStart?.Invoke(weatherB);
                if (weatherA != null)
                {
                    // remove and add music incase both have mixed music
                    MusicManager.Instance.RemoveAndAddSongs(MusicManager.MusicPlayer.main, weatherB.weatherData.mainSongs.Get(), weatherA.weatherData.mainSongs.Get(), false);
                    MusicManager.Instance.RemoveAndAddSongs(MusicManager.MusicPlayer.battle, weatherB.weatherData.battleSongs.Get(), weatherA.weatherData.battleSongs.Get(), false);
                    weatherA.TransitionOut(time);
                }
                else // new
                {
                    MusicManager.Instance.AddSongs(MusicManager.MusicPlayer.main, weatherB.weatherData.mainSongs.Get());
                    MusicManager.Instance.AddSongs(MusicManager.MusicPlayer.battle, weatherB.weatherData.battleSongs.Get());
                }
            }
        }

        public void Update()
        {
            if (weatherA == null && weatherB == null)
            {
                return;
            }

            // update weathers
            if (weatherA != null)
            {
                // During a transition, A is fading out and B fading in; outside one, both get a
                // transition amount of 1.
                weatherA.UpdateWeather(this, weatherTransitionEnabled, !weatherTransitionEnabled);
            }
            if (weatherB != null)
            {
                weatherB.UpdateWeather(this, weatherTransitionEnabled, weatherTransitionEnabled);
            }

            // Weather transition
            if (weatherTransitionEnabled)
            {
                weatherTransTime += Time.unscaledDeltaTime;
                // At the end, A is released and B promoted. After a single fade-out B is null, so
                // afterwards there is no current weather.
                if (weatherTransTime >= weatherTransTotalTime)
                {
                    // end transition
                    weatherTransitionEnabled = false;
                    weatherTransitionSingle = false;
                    if (weatherA != null)
                    {
                        weatherA.OnTransitionOutComplete();
                    }
                    weatherA = weatherB;
                    weatherB = null;
                    OnWeatherChangeComplete?.Invoke(weatherA);
                }
            }

            // Keyframe tracking, temperature and the random timer below all need a current
            // weather, so none of them runs while there is none.
            if (weatherA == null)
            {
                return;
            }

            // Update TOD on each weather instance
            weatherA.UpdateTOD(TimeManager.Instance.GetTime());
            temperature = GetSkyFloat("temperature");
            // B's keyframes are tracked only during a two-weather crossfade, the only case where
            // sky sampling blends B in.
            if (weatherTransitionEnabled && !weatherTransitionSingle)
            {
                weatherB.UpdateTOD(TimeManager.Instance.GetTime());
            }

            // randomize weather
            if ((lastRandomWeatherChange + randomWeatherDelay) < Time.time && weatherBasedOnRegion)
            {
                // Picks a random weather with a normal crossfade once randomWeatherDelay seconds
                // have passed since the last change; RandomWeather then resets the timer.
                RandomWeather(false, false);
            }
        }
        #endregion FUNCTIONS

        #region HELPER FUNCTIONS
        private Weather.TimeOfDayContainer GetSkyTOD(Weather weather, int index)
        {
            return weather.times.Get()[index];
        }

        /// <summary>
        /// Samples a colour parameter. Each weather blends its two bracketing keyframes by
        /// GetFixedTODTime, and during a two-weather crossfade the two results are blended by
        /// transition progress. Returns magenta when there is no current weather.
        /// </summary>
        public Color GetSkyColor(string parameter)
        {
            // first is the current weather
            if (weatherA == null)
            {
                return Color.magenta;
            }
            SkyTimeOfDay skyA = GetSkyTOD(weatherA.weatherData, weatherA.skyTodA).sky;
            SkyTimeOfDay skyB = GetSkyTOD(weatherA.weatherData, weatherA.skyTodB).sky;
            SkyTimeOfDay skyA2 = null;
            SkyTimeOfDay skyB2 = null;
            float ft1 = GetFixedTODTime(weatherA.weatherData);
            float ft2 = 0;
            // the alter weather
            if (weatherB != null)
            {
                skyA2 = GetSkyTOD(weatherB.weatherData, weatherB.skyTodA).sky;
                skyB2 = GetSkyTOD(weatherB.weatherData, weatherB.skyTodB).sky;
                ft2 = GetFixedTODTime(weatherB.weatherData);
            }

            if (!weatherTransitionEnabled || weatherTransitionSingle)
            {
                return GetColor(skyA, skyB, parameter, ft1);
            }
            else
            {
                Color color1 = GetColor(skyA, skyB, parameter, ft1);
                Color color2 = GetColor(skyA2, skyB2, parameter, ft2);

                return Color.Lerp(color1, color2, WeatherTransTimeNormalized);
            }
        }
        /// <summary>
        /// Looks up a Color parameter by name on both keyframes and lerps between them; a t of 0.25
        /// between black and white gives 25% grey.
        /// </summary>
        public static Color GetColor(SkyTimeOfDay objectA, SkyTimeOfDay objectB, string parameter, float t)
        {
            Color colorA = objectA.GetParameterByName<Parameter<Color>>(parameter).Get();
            Color colorB = objectB.GetParameterByName<Parameter<Color>>(parameter).Get();

            return Color.Lerp(colorA, colorB, t);
        }
        /// <summary>
        /// Gives the current time's position between the current weather A's two bracketing
        /// keyframes, clamped to 0..1: keyframes at 0.25 and 0.5 with a time of 0.3 give 0.2. Equal
        /// keyframe times, as at either end of the list, give 1, which selects the later keyframe.
        /// </summary>
        public float GetFixedTODTime(Weather weather)
        {
            // figure out normalized time... normalized between the two kf
            float timeA = GetSkyTOD(weatherA.weatherData, weatherA.skyTodA).time;
            float timeB = GetSkyTOD(weatherA.weatherData, weatherA.skyTodB).time;

            if (timeB - timeA == 0)
            {
                return 1;
            }

            return Mathf.Clamp((TimeManager.Instance.GetTime() - timeA) / (timeB - timeA), 0f, 1.0f);
        }
        /// <summary>
        /// The float counterpart of GetSkyColor. It returns -1 when there is no current weather, so
        /// callers such as WindManager receive -1 in that case.
        /// </summary>
        public float GetSkyFloat(string parameter)
        {
            // first is the current weather
            if (weatherA == null)
            {
                return -1;
            }
            SkyTimeOfDay skyA = GetSkyTOD(weatherA.weatherData, weatherA.skyTodA).sky;
            SkyTimeOfDay skyB = GetSkyTOD(weatherA.weatherData, weatherA.skyTodB).sky;
            SkyTimeOfDay skyA2 = null;
            SkyTimeOfDay skyB2 = null;
            float ft1 = GetFixedTODTime(weatherA.weatherData);
            float ft2 = 0;
            // the alter weather
            if (weatherB != null)
            {
                skyA2 = GetSkyTOD(weatherB.weatherData, weatherB.skyTodA).sky;
                skyB2 = GetSkyTOD(weatherB.weatherData, weatherB.skyTodB).sky;
                ft2 = GetFixedTODTime(weatherB.weatherData);
            }

            if (!weatherTransitionEnabled || weatherTransitionSingle)
            {
                return GetFloat(skyA, skyB, parameter, ft1);
            }
            else
            {
                float val1 = GetFloat(skyA, skyB, parameter, ft1);
                float val2 = GetFloat(skyA2, skyB2, parameter, ft2);

                return Mathf.Lerp(val1, val2, WeatherTransTimeNormalized);
            }
        }
        /// <summary>
        /// Looks up a float parameter on both keyframes and lerps between them; Mathf.Lerp clamps t
        /// to 0..1.
        /// </summary>
        public static float GetFloat(SkyTimeOfDay objectA, SkyTimeOfDay objectB, string parameter, float t)
        {
            float valueA = objectA.GetParameterByName<Parameter<float>>(parameter).Get();
            float valueB = objectB.GetParameterByName<Parameter<float>>(parameter).Get();

            return Mathf.Lerp(valueA, valueB, t);
        }
        #endregion HELPER FUNCTIONS
    }
}
