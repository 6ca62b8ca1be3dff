/*
 * Tracks which region the current cell belongs to and applies that region's post-processing,
 * ambient light, fog and reverb. On a region change it replaces the reverb object and sets up
 * post-processing volumes: it switches at once while the load screen is on, and otherwise
 * cross-fades from the old region to the new one. The same transition amount drives the ambient
 * and fog blend that AmbienceManager pulls through the functions registered in Init. Update moves
 * the reverb to the listener, checks for region changes and, on a timer, may fire one of the
 * region's weighted random events. Init must run before Update, since Update reads the manager
 * that Init stores.
 */
using Garrato;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato
{
    public class RegionManager
    {
        /// <summary>
        /// Region of the current cell as set by UpdateCurrentRegion; it stays null until the first
        /// region is found.
        /// </summary>
        public Region currentRegion;
        /// <summary>
        /// Map that was current at the last region change. Update tracks regions only while the
        /// current map still equals it, and RegionChange is told whether it differed.
        /// </summary>
        private MapData currentRegionMap;

        private WorldManager manager;
        /// <summary>
        /// A holds the newest region's volume and B the outgoing one during a cross-fade. regionA
        /// and regionB mirror them and stay set even when a region has no profile and its volume is
        /// null.
        /// </summary>
        private Volume volumeA;
        private Volume volumeB;
        private Region regionA;
        private Region regionB;
        /// <summary>
        /// Cross-fade progress, reset to 0 when a fade starts and raised by UpdatePostProcessing;
        /// once it reaches 1 the outgoing side is dropped. It also becomes effectStrength for the
        /// ambient and fog blend.
        /// </summary>
        private float volumeTransitionAmount = 0f;
        /// <summary>
        /// Time.time of the last random-event check; because it starts at 0, the first check comes
        /// once Time.time passes randomEventDelay.
        /// </summary>
        private float lastRandomEventTime = 0f;
        /// <summary>
        /// Instance of the current region's reverb prefab, destroyed on every region change.
        /// </summary>
        private GameObject currentReverb = null;

        public void Init(WorldManager manager)
        {
            this.manager = manager;
            
            // These callbacks let AmbienceManager pull lighting and fog from this object; Destroy
            // removes them through the same method references.
            WorldSingleton<AmbienceManager>.Instance.RegisterAmbientLightingFunction(0.01f, UpdateAmbientLighting);
            WorldSingleton<AmbienceManager>.Instance.RegisterFogFunction(0.01f, UpdateFog);
        }

        public void Destroy()
        {
            // While AmbienceManager is quitting or reloading, its Instance is left untouched and
            // nothing is unregistered.
            if (WorldSingleton<AmbienceManager>.IsQuittingOrReloading)
            {
                return;
            }
            
            WorldSingleton<AmbienceManager>.Instance.UnregisterFogFunction(UpdateFog);
            WorldSingleton<AmbienceManager>.Instance.UnregisterAmbientLightingFunction(UpdateAmbientLighting);
        }

        /// <summary>
        /// With no fade state, the current region's colors are used at full strength if it
        /// overrides ambient color, and at zero strength otherwise. During a fade, effectStrength
        /// is the clamped transition amount, and it is 1 when only one side is set.
        /// </summary>
        private AmbienceManager.AmbientLightingSettings UpdateAmbientLighting()
        {
            AmbienceManager.AmbientLightingSettings ambientLightingSettings = new AmbienceManager.AmbientLightingSettings();

            if (regionA == null && regionB == null)
            {
                if (currentRegion != null)
                {
                    ambientLightingSettings.ambientSkyColor = currentRegion.ambientColor.Get();
                    ambientLightingSettings.ambientEquatorColor = currentRegion.ambientEquatorColor.Get();
                    ambientLightingSettings.ambientGroundColor = currentRegion.ambientGroundColor.Get();

                    ambientLightingSettings.effectStrength = currentRegion.overrideAmbientColor.Get() ? 1 : 0;
                    
                    return ambientLightingSettings;
                }
            }

            // This point is also reached when no region is known at all; then neither block below
            // runs and the settings come back as constructed. hasColorA makes sure B's colors are
            // halved only when they were added onto A's.
            bool hasColorA = false;
            if (regionA != null && regionA.overrideAmbientColor.Get())
            {
                ambientLightingSettings.ambientSkyColor = regionA.ambientColor.Get();
                ambientLightingSettings.ambientEquatorColor = regionA.ambientEquatorColor.Get();
                ambientLightingSettings.ambientGroundColor = regionA.ambientGroundColor.Get();
                if (regionB == null)
                {
                    ambientLightingSettings.effectStrength = 1.0f;
                }
                else
                {
                    ambientLightingSettings.effectStrength = Mathf.Clamp(volumeTransitionAmount, 0.0f, 1.0f);
                }
                
                hasColorA = true;
            }
            
            if (regionB != null && regionB.overrideAmbientColor.Get())
            {
                ambientLightingSettings.ambientSkyColor += regionB.ambientColor.Get();
                ambientLightingSettings.ambientEquatorColor += regionB.ambientEquatorColor.Get();
                ambientLightingSettings.ambientGroundColor += regionB.ambientGroundColor.Get();
                if (regionA == null)
                {
                    ambientLightingSettings.effectStrength = 1.0f;
                }
                else
                {
                    ambientLightingSettings.effectStrength = Mathf.Clamp(volumeTransitionAmount, 0.0f, 1.0f);
                }
                
                // When both regions override, their colors are summed and halved, an even mix not
                // weighted by the transition: sky colors (0.2, 0.2, 0.2) and (0.6, 0.6, 0.6) give
                // (0.4, 0.4, 0.4).
                if (hasColorA)
                {
                    ambientLightingSettings.ambientSkyColor /= 2;    
                    ambientLightingSettings.ambientEquatorColor /= 2;    
                    ambientLightingSettings.ambientGroundColor /= 2;
                }
            }

            return ambientLightingSettings;
        }

        /// <summary>
        /// Follows the same steps as UpdateAmbientLighting, with overrideFog deciding whether each
        /// region contributes.
        /// </summary>
        private AmbienceManager.FogSettings UpdateFog()
        {
            AmbienceManager.FogSettings fogSettings = new AmbienceManager.FogSettings();

            if (regionA == null && regionB == null)
            {
                if (currentRegion != null)
                {
                    fogSettings.fogColor = currentRegion.fogColor.Get();
                    fogSettings.fogStartDistance = currentRegion.fogStartDistance.Get();
                    fogSettings.fogEndDistance = currentRegion.fogEndDistance.Get();

                    fogSettings.effectStrength = currentRegion.overrideFog.Get() ? 1 : 0;
                    
                    return fogSettings;
                }
            }

            bool hasColorA = false;
            if (regionA != null && regionA.overrideFog.Get())
            {
                fogSettings.fogColor = regionA.fogColor.Get();
                fogSettings.fogStartDistance = regionA.fogStartDistance.Get();
                fogSettings.fogEndDistance = regionA.fogEndDistance.Get();
                
                if (regionB == null)
                {
                    fogSettings.effectStrength = 1.0f;
                }
                else
                {
                    fogSettings.effectStrength = Mathf.Clamp(volumeTransitionAmount, 0.0f, 1.0f);
                }
                
                hasColorA = true;
            }
            
            if (regionB != null && regionB.overrideFog.Get())
            {
                fogSettings.fogColor += regionB.fogColor.Get();
                fogSettings.fogStartDistance += regionB.fogStartDistance.Get();
                fogSettings.fogEndDistance += regionB.fogEndDistance.Get();
                if (regionA == null)
                {
                    fogSettings.effectStrength = 1.0f;
                }
                else
                {
                    fogSettings.effectStrength = Mathf.Clamp(volumeTransitionAmount, 0.0f, 1.0f);
                }
                
                // Start and end distances are averaged like the color, so fog starts of 10 and 30
                // give 20.
                if (hasColorA)
                {
                    fogSettings.fogColor /= 2;    
                    fogSettings.fogStartDistance /= 2;    
                    fogSettings.fogEndDistance /= 2;
                }
            }

            return fogSettings;
        }

        /// <summary>
        /// Compares the current cell's region with currentRegion and, on a change, rebuilds the
        /// reverb and volumes before advancing any fade. While there is no current cell nothing
        /// happens here, and the fade is not advanced either.
        /// </summary>
        public void UpdateCurrentRegion()
        {
            if (manager.currentCell != null)
            {
                Region newRegion = WorldManager.instance.currentCell.GetRegion();
                
                if (currentRegion != newRegion)
                {
                    if (currentReverb != null)
                    {
                        GameObject.Destroy(currentReverb);
                    }

                    if (newRegion.reverbPrefab.Get() != null)
                    {
                        currentReverb = GameObject.Instantiate(newRegion.reverbPrefab.Get());
                    }
                    
                    // When no volume exists yet and the new region has a profile, its volume
                    // becomes A and is shown at once at priority 25, with no fade.
                    if (volumeA == null && volumeB == null && newRegion.postProcessingProfile.Get() != null)
                    {
                        volumeTransitionAmount = 0;
                        volumeA = CreateVolume(newRegion);
                        volumeA.priority = 25;
                        regionA = newRegion;
                    }
                    else if (currentRegion != null && newRegion != null)
                    {
                        // Behind a load screen the switch is immediate: both volumes are
                        // destroyed, only the new region's volume remains and regionB is cleared,
                        // so no fade and no ambient or fog blend runs.
                        if (GarratoGame.instance.isLoadScreenEnabled)
                        {
                            if (volumeA != null)
                            {
                                DestroyVolume(volumeA);
                            }
                            
                            if (volumeB != null)
                            {
                                DestroyVolume(volumeB);
                            }
                    
                            volumeB = null;
                            regionB = null;
                            volumeA = CreateVolume(newRegion);
                            regionA = newRegion;
                        }
                        else
                        {
                            // Otherwise a cross-fade starts, with the old A becoming B and the new
                            // region's volume becoming A. A fade already in progress is cut short
                            // by destroying its B first.
                            if (volumeB != null)
                            {
                                DestroyVolume(volumeB);
                            }
                    
                            volumeTransitionAmount = 0;
                            volumeB = volumeA;
                            volumeA = CreateVolume(newRegion);
                            regionB = regionA;
                            regionA = newRegion;
                        }
                    }

                    currentRegion = newRegion;
                    
                    // The flag tells RegionChange whether this region change came with a map
                    // change; the map is recorded only afterwards, so the comparison uses the
                    // previous map.
                    GarratoGame.instance.RegionChange(currentRegionMap != manager.currentMap);

                    currentRegionMap = manager.currentMap;
                }

                // This runs on every call while a cell exists, not only on changes, so an ongoing
                // fade advances with each call.
                UpdatePostProcessing();
            }
        }

        /// <summary>
        /// Destroys the whole GameObject, which CreateVolume makes for this volume alone.
        /// </summary>
        private void DestroyVolume(Volume volume)
        {
            GameObject.Destroy(volume.gameObject);    
        }
        
        /// <summary>
        /// Returns null for a region without a post-processing profile, and callers still keep that
        /// region in regionA or regionB. Otherwise it makes a global Volume, which applies
        /// regardless of camera position, on GarratoGame.postProcessLayer.
        /// </summary>
        private Volume CreateVolume(Region region)
        {
            if (region.postProcessingProfile.Get() == null)
            {
                return null;
            }
            
            var go = new GameObject()
            {
                name = " Region Volume (" + region.name + ")",
                layer = GarratoGame.postProcessLayer
            };

            var volume = go.AddComponent<Volume>();
            volume.profile = region.postProcessingProfile.Get();
            volume.isGlobal = true;

            return volume;
        }

        /// <summary>
        /// Advances the fade by Time.deltaTime times postProcessTransitionSpeed, so with a speed of
        /// 0.5 a fade lasts about 2 seconds.
        /// </summary>
        private void UpdatePostProcessing()
        {
            if (volumeA != null && volumeB != null)
            {
                volumeTransitionAmount += Time.deltaTime * manager.postProcessTransitionSpeed;
                
                // B, the outgoing volume, keeps the higher priority while its weight falls: at a
                // transition amount of 0.25, A weighs 0.25 and B 0.75.
                volumeA.priority = 30;
                volumeB.priority = 35;
                
                volumeA.weight = volumeTransitionAmount;
                volumeB.weight = 1 - volumeTransitionAmount;

                // At 1 or more the outgoing volume and region are dropped, which also ends the
                // ambient and fog blend; A keeps its last weight and priority 30.
                if (volumeTransitionAmount >= 1)
                {
                    DestroyVolume(volumeB);
                    volumeB = null;
                    regionB = null;
                }
            }
            else if (regionB != null)
            {
                // Without two volumes to fade, the ambient and fog blend still runs its course.
                volumeTransitionAmount += Time.deltaTime * manager.postProcessTransitionSpeed;
                if (volumeTransitionAmount >= 1)
                {
                    regionB = null;
                }
            }
        }

        /// <summary>
        /// Weighted pick. With weights 1 and 3, selectNumber lies in 0..3. Cumulative sums are 1
        /// and 4, so 0 selects the first event and 1–3 the second. The chosen event then rolls
        /// its own chance. At most one event is tried per call.
        /// </summary>
        private void TryTriggerRandomEvent()
        {
            // Relies on currentRegion being set, which Update checks before calling.
            var randomEvents = currentRegion.randomEvents.Get();
            int weightSum = 0;

            for (int i = 0; i < randomEvents.Count; i++)
            {
                weightSum += randomEvents[i].weight;
            }

            // Random.Range with int arguments excludes the maximum. If the list is empty or all
            // weights sum to 0, it returns 0 and the loop below never finds a sum above it, so
            // nothing is tried; an event with weight 0 is never picked.
            int selectNumber = UnityEngine.Random.Range(0, weightSum);

            weightSum = 0;

            for (int i = 0; i < randomEvents.Count; i++)
            {
                weightSum += randomEvents[i].weight;

                if (weightSum > selectNumber)
                {
                    // chance is compared with Random.value, so a chance of 0.25 lets about a
                    // quarter of picks through, and the event's own CanTrigger must also agree.
                    if (UnityEngine.Random.value < randomEvents[i].chance)
                    {
                        if (randomEvents[i].randomEvent != null && randomEvents[i].randomEvent.CanTrigger())
                        {
                            randomEvents[i].randomEvent.Trigger();
                        }
                    }

                    return;
                }
            }
        }

        public void Update()
        {
            if (currentReverb != null && CameraManager.CurrentListener != null)
            {
                currentReverb.transform.position = CameraManager.CurrentListener.transform.position;
            }
            
            // Region tracking runs only while the map is unchanged since the last region; the first
            // map's region, like a new map's, comes when its scene has loaded (LoadMapTask).
            if(WorldManager.instance.currentMap == currentRegionMap)
            {
                UpdateCurrentRegion();
            }

            if (currentRegion != null)
            {
                // The check runs at most once per randomEventDelay seconds, and the timer restarts
                // whether or not the roll passes: with a delay of 30 and randomEventChance 0.1,
                // about one check in ten reaches TryTriggerRandomEvent.
                if (lastRandomEventTime + manager.randomEventDelay < Time.time)
                {
                    lastRandomEventTime = Time.time;
                    
                    if (Random.value < manager.randomEventChance)
                    {
                        TryTriggerRandomEvent();
                    }
                }
            }
        }
    }
}
