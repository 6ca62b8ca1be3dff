// Stand-in for Unity's Resources (and TextAsset), served from an in-memory registry the host fills (UnityEngine.StandIn.Assets).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        readonly string m_Text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; m_Bytes = Encoding.UTF8.GetBytes(m_Text); }
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; m_Text = Encoding.UTF8.GetString(m_Bytes); }
        public string text => m_Text;
        public byte[] bytes => m_Bytes;
        public long dataSize => m_Bytes.Length;
        public override string ToString() => text;
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public static class Resources
    {
        public static Object Load(string path) => StandIn.Assets.Find(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => StandIn.Assets.Find(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => (T)StandIn.Assets.Find(path, typeof(T));
        public static Object[] LoadAll(string path) => StandIn.Assets.FindAll(path, typeof(Object)).ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance) => StandIn.Assets.FindAll(path, systemTypeInstance).ToArray();
        public static T[] LoadAll<T>(string path) where T : Object => StandIn.Assets.FindAll(path, typeof(T)).Cast<T>().ToArray();
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The request is complete before it is returned, so isDone is already true and the
            // asset is set at once, whereas in Unity a LoadAsync request finishes on a later
            // frame.
            var r = new ResourceRequest { m_Asset = StandIn.Assets.Find(path, type) };
            r.Complete();
            return r;
        }
        /// <summary>
        /// Built-in resources come from the same host registry as Resources.Load here, not from
        /// Unity's own built-in set, so a path finds only what the host has added.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => Load<T>(path);
        public static Object GetBuiltinResource(Type type, string path) => Load(path, type);
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which unloads the asset's data from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Returns an operation that is already complete and frees nothing, unlike Unity, where the
        /// unload runs and the operation finishes later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var r = Lifecycle.FindAll(type, true);
            foreach (var a in StandIn.Assets.All()) if (type.IsInstanceOfType(a) && !r.Contains(a)) r.Add(a);
            return r.ToArray();
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        public static Object InstanceIDToObject(int instanceID) => Lifecycle.FindAll(typeof(Object), true).FirstOrDefault(o => o.GetInstanceID() == instanceID) ?? StandIn.Assets.All().FirstOrDefault(o => o.GetInstanceID() == instanceID);
    }
}

namespace UnityEngine.StandIn
{
    // The asset registry behind Resources: the host adds objects under paths relative to a Resources folder, without extension.
    public static class Assets
    {
        static readonly List<KeyValuePair<string, Object>> s_Assets = new List<KeyValuePair<string, Object>>();
        // Called when nothing is registered under a path: may make the asset on demand (return null for none).
        public static Func<string, Type, Object> resolver;

        static string Norm(string path)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            int dot = path.LastIndexOf('.');
            if (dot > path.LastIndexOf('/') && dot > 0) path = path.Substring(0, dot);
            return path;
        }

        public static void Add(string path, Object asset)
        {
            if (asset == null) return;
            path = Norm(path);
            if (string.IsNullOrEmpty(asset.name)) asset.name = path.Substring(path.LastIndexOf('/') + 1);
            // A GameObject asset is a prefab: it leaves its scene.
            if (asset is GameObject go && !Prefabs.IsPrefab(go)) Prefabs.MakePrefab(go);
            s_Assets.Add(new KeyValuePair<string, Object>(path, asset));
        }
        public static T Add<T>(string path, T asset) where T : Object { Add(path, (Object)asset); return asset; }
        // Makes a ScriptableObject asset the way a loaded asset comes to life: its fields are set up first,
        // then it gets Awake and OnEnable. Registered under the path when one is given.
        public static T Create<T>(string path, Action<T> setup) where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Cloner.FillSerializedDefaults(so);
            so.name = path == null ? typeof(T).Name : path.Substring(path.Replace('\\', '/').LastIndexOf('/') + 1);
            setup?.Invoke(so);
            Lifecycle.ScriptableObjectCreated(so);
            if (path != null) Add(path, so);
            return so;
        }
        public static void Remove(string path) { path = Norm(path); s_Assets.RemoveAll(kv => kv.Key == path); }
        // Forgets every registered asset (they are destroyed by the next PlayerLoop.Reset).
        public static void Clear() => s_Assets.Clear();
        public static IEnumerable<Object> All() => s_Assets.Where(kv => kv.Value).Select(kv => kv.Value).ToList();
        internal static void Forget(Object o) => s_Assets.RemoveAll(kv => ReferenceEquals(kv.Value, o));

        static Object Match(Object o, Type type)
        {
            if (o == null) return null;
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        public static Object Find(string path, Type type)
        {
            path = Norm(path);
            foreach (var kv in s_Assets)
                if (kv.Key == path) { var m = Match(kv.Value, type); if (m != null) return m; }
            if (resolver != null)
            {
                var made = resolver(path, type);
                if (made != null) { Add(path, made); return Match(made, type); }
            }
            return null;
        }

        public static List<Object> FindAll(string folder, Type type)
        {
            folder = Norm(folder);
            var r = new List<Object>();
            foreach (var kv in s_Assets)
                if (folder.Length == 0 || kv.Key == folder || kv.Key.StartsWith(folder + "/"))
                {
                    var m = Match(kv.Value, type);
                    if (m != null) r.Add(m);
                }
            return r;
        }
    }
}
