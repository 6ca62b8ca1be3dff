// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): an analytics service that accepts events and sends nothing.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Undefined = 0,
        Source = 1,
        Sink = 2
    }

    public enum GAProgressionStatus
    {
        Undefined = 0,
        Start = 1,
        Complete = 2,
        Fail = 3
    }

    public enum GAErrorSeverity
    {
        Undefined = 0,
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Critical = 5
    }

    /// <summary>No network: calls are accepted and dropped.</summary>
    public static class GameAnalytics
    {
        public static bool Initialized { get; private set; }
        public static string Build { get; private set; }

        /// <summary>
        /// Only the flag is set. Unlike the SDK, no settings are read and no session is started.
        /// </summary>
        public static void Initialize()
        {
            Initialized = true;
        }

        public static void SetBuildAllPlatforms(string build)
        {
            Build = build;
        }

        /// <summary>
        /// These event overloads have empty bodies. Unlike the SDK, which queues events and sends
        /// them to the GameAnalytics servers, nothing is queued or sent.
        /// </summary>
        public static void NewDesignEvent(string eventName) { }
        public static void NewDesignEvent(string eventName, float eventValue) { }
        public static void NewDesignEvent(string eventName, IDictionary<string, object> fields) { }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) { }
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02) { }
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03) { }
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score) { }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) { }

        public static void NewErrorEvent(GAErrorSeverity severity, string message) { }
    }
}
