/*
 * Starts GameAnalytics, lets AnalyticsUtil submit events, and optionally reports the application
 * version as every platform's build.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class AnalyticsInitializer : MonoBehaviour
{
    public bool setBuildToVersion = true;
    
    void OnEnable()
    {
        GameAnalytics.Initialize();
        AnalyticsUtil.Initialize();
        
        if (setBuildToVersion) {
            GameAnalytics.SetBuildAllPlatforms(Application.version);
        }

    }
}
