/*
 * Blends ambient lighting and fog from any number of registered callbacks each frame and writes
 * the result into Unity's RenderSettings. A caller registers a Func with an importance, and each
 * list is re-sorted by descending importance on every registration, so more important sources are
 * asked first. In Update, each callback's colours and distances are weighted by its
 * effectStrength, and the weights add up until their total reaches 1. Less important sources only
 * get whatever weight is left. If no source adds any weight, RenderSettings keep their previous
 * values, except that disableLighting forces a flat white ambient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato
{
    [ScanClassForReloadAttribute]
    public class AmbienceManager : WorldSingleton<AmbienceManager>
    {
        /// <summary>
        /// Always kept sorted by descending importance, and that order is the blending priority
        /// used in UpdateAmbientLighting.
        /// </summary>
        List<UpdateFunction<AmbientLightingSettings>> ambientLightingFunctions = new List<UpdateFunction<AmbientLightingSettings>>();

        List<UpdateFunction<FogSettings>> fogFunctions = new List<UpdateFunction<FogSettings>>();

        /// <summary>
        /// When true, ambient lighting is forced to flat white every frame and no lighting callback
        /// runs; fog blending is not affected.
        /// </summary>
        public bool disableLighting;

        /// <summary>
        /// Registering the same delegate twice adds two entries, and both are called each frame;
        /// entries with equal importance keep their registration order because OrderByDescending is
        /// a stable sort.
        /// </summary>
        public void RegisterAmbientLightingFunction(float importance, Func<AmbientLightingSettings> updateFunction)
        {
            var v = new UpdateFunction<AmbientLightingSettings>();
            v.importance = importance;
            v.updateFunction = updateFunction;

            ambientLightingFunctions.Add(v);
            // SortList builds a new list, so the field is replaced rather than sorted in place.
            ambientLightingFunctions = SortList(ambientLightingFunctions);
        }
        /// <summary>
        /// Matches by delegate equality (same target and method) and removes only the first match;
        /// does nothing if none match.
        /// </summary>
        public void UnregisterAmbientLightingFunction(Func<AmbientLightingSettings> updatefunction)
        {
            for (int i = 0; i < ambientLightingFunctions.Count; i++)
            {
                if (ambientLightingFunctions[i].updateFunction == updatefunction)
                {
                    ambientLightingFunctions.RemoveAt(i);
                    return;
                }
            }
        }
        public void RegisterFogFunction(float importance, Func<FogSettings> updateFunction)
        {
            var v = new UpdateFunction<FogSettings>();
            v.importance = importance;
            v.updateFunction = updateFunction;

            fogFunctions.Add(v);
            fogFunctions = SortList(fogFunctions);
        }
        public void UnregisterFogFunction(Func<FogSettings> updatefunction)
        {
            for (int i = 0; i < fogFunctions.Count; i++)
            {
                if (fogFunctions[i].updateFunction == updatefunction)
                {
                    fogFunctions.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Unity calls this once per frame: lighting first, then fog.
        /// </summary>
        private void Update()
        {
            UpdateAmbientLighting();
            UpdateFog();
        }

        private void UpdateAmbientLighting()
        {
            if (disableLighting)
            {
                RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
                RenderSettings.ambientSkyColor = Color.white;
                return;
            }
            //since lists are already sorted we can just loop through them
            AmbientLightingSettings ambientLightingSettings = new AmbientLightingSettings();


            // Sum of the weights used so far; the clipping below keeps it from going above 1.
            float totalStrengthFilled = 0;

            foreach (var function in ambientLightingFunctions)
            {
                if (function.updateFunction == null)
                {
                    continue;
                }

                AmbientLightingSettings currentSettings = function.updateFunction();

                // Sources with zero or negative strength are skipped and use up none of the
                // weight.
                if (currentSettings.effectStrength <= 0)
                {
                    continue;
                }

                float currentStrength = currentSettings.effectStrength;
                // Example: strengths 0.7 then 0.5 give a second weight of 0.3, the total reaches 1
                // and the loop breaks, so a third source is never called that frame.
                if (totalStrengthFilled + currentStrength > 1)
                {
                    currentStrength = 1 - totalStrengthFilled;
                }

                // The colours start at default (all zero), so the result is a plain weighted sum
                // with no normalising; a lone source at strength 0.5 with a white sky gives a sky
                // of (0.5, 0.5, 0.5, 0.5).
                ambientLightingSettings.ambientSkyColor += currentSettings.ambientSkyColor * currentStrength;
                ambientLightingSettings.ambientEquatorColor += currentSettings.ambientEquatorColor * currentStrength;
                ambientLightingSettings.ambientGroundColor += currentSettings.ambientGroundColor * currentStrength;

                totalStrengthFilled += currentStrength;
                if (totalStrengthFilled >= 1)
                {
                    break;
                }
            }
            //we cant get filled up over 1 ez

            if (totalStrengthFilled == 0)
            {
                // No contribution: leave the previous RenderSettings in place instead of writing
                // black.
                return;
            }

            // Trilight mode is the ambient mode that uses the three blended colours below.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = ambientLightingSettings.ambientSkyColor;
            RenderSettings.ambientEquatorColor = ambientLightingSettings.ambientEquatorColor;
            RenderSettings.ambientGroundColor = ambientLightingSettings.ambientGroundColor;
        }
        private void UpdateFog()
        {
            // Same blending as lighting, and distances are weighted too: one source at strength
            // 0.5 with start 10 and end 100 yields start 5 and end 50.
            FogSettings fogSettings = new FogSettings();
            float totalStrengthFilled = 0;

            foreach (var function in fogFunctions)
            {
                if (function.updateFunction == null)
                {
                    continue;
                }

                FogSettings currentSettings = function.updateFunction();

                if (currentSettings.effectStrength <= 0)
                {
                    continue;
                }

                float currentStrength = currentSettings.effectStrength;
                if (totalStrengthFilled + currentStrength > 1)
                {
                    currentStrength = 1 - totalStrengthFilled;
                }

                fogSettings.fogColor += currentSettings.fogColor * currentStrength;
                fogSettings.fogEndDistance += currentSettings.fogEndDistance * currentStrength;
                fogSettings.fogStartDistance += currentSettings.fogStartDistance * currentStrength;

                totalStrengthFilled += currentStrength;
                if (totalStrengthFilled >= 1)
                {
                    break;
                }
            }
            //we cant get filled up over 1 ez

            if (totalStrengthFilled == 0)
            {
                return;
            }


            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = fogSettings.fogColor;
            RenderSettings.fogStartDistance = fogSettings.fogStartDistance;
            RenderSettings.fogEndDistance = fogSettings.fogEndDistance;
        }

        /// <summary>
        /// Used after each Add so the update loops can rely on importance order.
        /// </summary>
        private List<UpdateFunction<T>> SortList<T>(List<UpdateFunction<T>> functionList)
        {
            return functionList.OrderByDescending(o => o.importance).ToList();
        }
        /// <summary>
        /// effectStrength is the blend weight; a value that would push the running total past 1 is
        /// cut to the remainder.
        /// </summary>
        public struct AmbientLightingSettings
        {
            public Color ambientSkyColor;
            public Color ambientEquatorColor;
            public Color ambientGroundColor;
            public float effectStrength;
        }
        public struct FogSettings
        {
            public Color fogColor;
            public float fogStartDistance;
            public float fogEndDistance;
            public float effectStrength;
        }
        /// <summary>
        /// Pairs a callback with the importance used to order it.
        /// </summary>
        struct UpdateFunction<T>
        {
            public float importance;
            public Func<T> updateFunction;
        }
    }
}
