// Stand-in for small Unity core pieces: UnityEngine.Assertions, SystemInfo, Gizmos (no-op), PlayerConnection, UnityEngine.Windows.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : UnityException
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    // Unity's runtime assertions: failures are logged as assertion errors unless raiseExceptions is set.
    public static class Assert
    {
        public static bool raiseExceptions = false;

        /// <summary>
        /// Assertions are checked and reported in every build of this stub; Unity strips Assert
        /// calls from builds where UNITY_ASSERTIONS is not defined.
        /// </summary>
        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion("Assertion failed. " + message + (userMessage != null ? "\n" + userMessage : ""));
        }

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class { if (!IsNullLike(value)) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class { if (IsNullLike(value)) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message); }
        public static void AreApproximatelyEqual(float expected, float actual) => AreApproximatelyEqual(expected, actual, 1e-5f, null);
        public static void AreApproximatelyEqual(float expected, float actual, string message) => AreApproximatelyEqual(expected, actual, 1e-5f, message);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) => AreApproximatelyEqual(expected, actual, tolerance, null);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message) { if (Math.Abs(expected - actual) > tolerance) Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message); }
        public static void AreNotApproximatelyEqual(float expected, float actual) => AreNotApproximatelyEqual(expected, actual, 1e-5f, null);
        public static void AreNotApproximatelyEqual(float expected, float actual, float tolerance, string message) { if (Math.Abs(expected - actual) <= tolerance) Fail("Values are close.\nExpected: " + expected + " != " + actual, message); }

        static bool IsNullLike(object o) => o == null || (o is Object uo && uo == null);
    }
}

namespace UnityEngine
{
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        /// <summary>
        /// From here on most values are constants rather than read from the machine, unlike Unity:
        /// the OS family is always Linux, memory sizes, graphics device data, shader level and the
        /// device identifier are fixed, and processorFrequency is always 0.
        /// </summary>
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Linux;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => "CPU";
        public static int processorFrequency => 0;
        public static int systemMemorySize => 16384;
        public static int graphicsMemorySize => 4096;
        public static string graphicsDeviceName => "Stand-in Graphics";
        public static string graphicsDeviceVendor => "Stand-in";
        public static string graphicsDeviceVersion => "Stand-in 1.0";
        public static int graphicsShaderLevel => 50;
        public static bool supportsComputeShaders => true;
        public static bool supportsInstancing => true;
        public static int maxTextureSize => 16384;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
        public static string deviceUniqueIdentifier => "standin-device";
        public static DeviceType deviceType => DeviceType.Desktop;
        public const string unsupportedIdentifier = "n/a";
    }

    // Editor-only drawing: all calls do nothing outside the editor; color is kept.
    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static bool exposure { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static float probeSize => 0.5f;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
    }
}

namespace UnityEngine.Networking.PlayerConnection
{
    public class MessageEventArgs
    {
        public int playerId;
        public byte[] data;
    }

    // The editor connection: never connected in the stand-in, so messages go nowhere.
    public class PlayerConnection : ScriptableObject
    {
        static PlayerConnection s_Instance;
        public static PlayerConnection instance => s_Instance ? s_Instance : (s_Instance = CreateInstance<PlayerConnection>());
        public bool isConnected => false;
        readonly Dictionary<Guid, Events.UnityAction<MessageEventArgs>> m_Handlers = new Dictionary<Guid, Events.UnityAction<MessageEventArgs>>();
        /// <summary>
        /// Only one callback is kept per message id, so a second Register replaces the first, and
        /// Unregister drops the id whatever callback is passed; Unity keeps several callbacks per
        /// id and removes only the given one.
        /// </summary>
        public void Register(Guid messageId, Events.UnityAction<MessageEventArgs> callback) { m_Handlers[messageId] = callback; }
        public void Unregister(Guid messageId, Events.UnityAction<MessageEventArgs> callback) { m_Handlers.Remove(messageId); }
        public void Send(Guid messageId, byte[] data) { }
        public bool TrySend(Guid messageId, byte[] data) => false;
        public void DisconnectAll() { }
    }
}

namespace UnityEngine.Windows
{
    public static class LicenseInformation
    {
        public static bool isOnAppTrial => false;
    }
}
