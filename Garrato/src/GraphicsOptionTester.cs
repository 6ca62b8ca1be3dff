/*
 * Benchmarks graphics settings by stepping each option through its values and timing frames at
 * each value. StartTest runs RunTest as a coroutine. For each option, RunTest resets settings to
 * level 0 through a save and reload, then for every value calls SwitchOption, applies the settings
 * and waits on GetAverageFramerate, whose result comes back through the static averageFramerate
 * field. The completion lambda in StartTest wraps the collected dictionary with the elapsed
 * unscaled time. All state is static and shared between runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using Garrato;
using Garrato.FoliageV2;
using Sirenix.Serialization;
using Garrato.Utility;

namespace Garrato
{
    public class GraphicsOptionTester
    {
        public class GraphicsOption
        {
            public string id;
            public int count;
            public float testTime = 3;
            public float delayTime = 2;

            public Action<int> SwitchOption;
            Func<int, string> _GetIndexName;

            public GraphicsOption(string id, int count, Action<int> switchOption, Func<int, string> GetIndexName = null)
            {
                this.id = id;
                this.count = count;
                this.SwitchOption = switchOption;

                _GetIndexName = GetIndexName;
            }

            public string GetIndexName(int index)
            {
                if (_GetIndexName == null)
                {
                    return index.ToString();
                }
                return _GetIndexName(index);
            }
        }

        [Serializable]
        public class GraphicsOptionTestResults
        {
            /// <summary>
            /// The outer key is the option id and the inner key is the value name from
            /// GetIndexName. Each entry is the mean frame time in milliseconds.
            /// </summary>
            [OdinSerialize]
            public Dictionary<string, Dictionary<string, float>> averageFramerates;

            public float totalTestTime;
        }

        static FoliageRenderer foliageRenderer;

        static float averageFramerate;
        static Dictionary<string, Dictionary<string, float>> averageFramerates;

        static float percentage;
        static Coroutine currentCoroutine;

        public static void StopTest()
        {
            CoroutineManager.StopACoroutine(currentCoroutine);
        }

        public static float GetPercentage()
        {
            return percentage;
        }

        public static void StartTest(bool allCombinations, Action<GraphicsOptionTestResults> onComplete, Action<float> UpdatePercentage)
        {
            float startTime = Time.unscaledTime;
            currentCoroutine = CoroutineManager.RunExternalCoroutine(RunTest(allCombinations, () =>
            {
                var results = new GraphicsOptionTestResults();
                // This is the static dictionary itself, not a copy; the next RunTest assigns a new
                // one, so these results are not overwritten.
                results.averageFramerates = averageFramerates;
                results.totalTestTime = Time.unscaledTime - startTime;

                onComplete.Invoke(results);
            }, UpdatePercentage));
        }

        static IEnumerator RunTest(bool allCombinations, Action onComplete, Action<float> UpdatePercentage)
        {
            UpdatePercentage.Invoke(0);

            var options = GetAllGraphicsOptions();

            // With the three built-in options the total is 4 + 2 + 2 = 8, so each value adds 1/8
            // to the percentage. allCombinations squares the total to 64, so each step adds 1/64.
            int totalCount = 0;
            foreach (var option in options)
            {
                totalCount += option.count;
            }
            if (allCombinations)
            {
                totalCount *= totalCount;
            }

            int currentCount = 0;
            averageFramerates = new Dictionary<string, Dictionary<string, float>>();
            foreach (var op in options)
            {
                averageFramerates[op.id] = new Dictionary<string, float>();
                //set graphics settings option to the base and enable rendering

                GarratoSettings.currentGameSettings.currentGraphicsSettingLevel = 0; 
                GarratoSettings.SaveGameSettings();
                GarratoSettings.LoadAllSettingsFromFile();
                EnableFoliage();

                for (int i = 0; i < op.count; i++)
                {
                    op.SwitchOption.Invoke(i);
                    GarratoSettings.UpdateSettings(GarratoSettings.currentGraphicsSettings, -1);
                    // Yielding the enumerator suspends this loop until the measurement finishes,
                    // after which averageFramerate holds its result.
                    yield return GetAverageFramerate(op.delayTime, op.testTime);
                    averageFramerates[op.id][op.GetIndexName(i)] = averageFramerate;
                    percentage = (float)(++currentCount) / totalCount;
                    UpdatePercentage?.Invoke(percentage);
                }
            }
            onComplete?.Invoke();
        }

        static IEnumerator GetAverageFramerate(float delayTime, float waitTime)
        {
            averageFramerate = 0;

            yield return new WaitForSeconds(delayTime);

            float t = Time.time;
            float frameTime = 0;
            int frameCount = 0;
            // Counts every frame that starts within waitTime seconds of scaled time. A waitTime of
            // 0 or less leaves frameCount at 0, and the division below then gives NaN.
            while (t + waitTime > Time.time)
            {
                frameTime += Time.deltaTime * 1000f;
                frameCount++;
                yield return null;
            }

            // The stored value is the mean frame time in milliseconds: 180 frames totalling 3000
            // ms give 16.67.
            averageFramerate = frameTime / frameCount;
        }

        public static List<GraphicsOption> GetAllGraphicsOptions()
        {
            // Each count matches its option's values: Shadow Quality casts indices 0 to 3 to the
            // enum, Foliage Shadows maps 0 to None and 1 to Fancy, and Foliage Rendering turns
            // foliage off at 0 and on at 1.
            return new List<GraphicsOption>()
                {
                    new GraphicsOption("Shadow Quality", 4, (index) => { GarratoSettings.currentGraphicsSettings.shadowQuality = (GraphicSettings.ShadowQuality)index; }, (i) => Enum.GetName(typeof(GraphicSettings.ShadowQuality), i)),
                    new GraphicsOption("Foliage Shadows", 2, (index) => { GarratoSettings.currentGraphicsSettings.foliageShadows = index == 0 ? GraphicSettings.FoliageShadows.None : GraphicSettings.FoliageShadows.Fancy; }, (i) => Enum.GetName(typeof(GraphicSettings.FoliageShadows), (i == 0 ? GraphicSettings.FoliageShadows.None : GraphicSettings.FoliageShadows.Fancy))),
                    new GraphicsOption("Foliage Rendering", 2, (index) => { if (index == 0) DisableFoliage(); else EnableFoliage(); }, (i) => i == 0 ? "Disable" : "Enable"),
                };
        }

        static void EnableFoliage()
        {
            // The renderer is looked up only in DisableFoliage and cached there, so this does
            // nothing until that has run once.
            if (foliageRenderer != null)
            {
                foliageRenderer.EnableRendering();
            }
        }

        static void DisableFoliage()
        {
            if (foliageRenderer == null)
            {
                foliageRenderer = (FoliageRenderer)UnityEngine.Object.FindObjectOfType(typeof(FoliageRenderer));
            }

            if (foliageRenderer != null)
            {
                foliageRenderer.DisableRendering();
            }
        }
    }
}
