// Stand-in for Unity's Shader, Material and MaterialPropertyBlock: properties stored by name/id, keywords, globals.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Name-to-value storage shared by Material, MaterialPropertyBlock and Shader globals.</summary>
    internal sealed class ShaderPropertyStore
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal readonly Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();
        internal readonly Dictionary<int, Vector2> textureScales = new Dictionary<int, Vector2>();
        internal readonly Dictionary<int, float[]> floatArrays = new Dictionary<int, float[]>();
        internal readonly Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();
        internal readonly Dictionary<int, ComputeBuffer> buffers = new Dictionary<int, ComputeBuffer>();

        internal bool Has(int id) => floats.ContainsKey(id) || ints.ContainsKey(id) || colors.ContainsKey(id) || vectors.ContainsKey(id)
            || matrices.ContainsKey(id) || textures.ContainsKey(id) || floatArrays.ContainsKey(id) || vectorArrays.ContainsKey(id);

        internal bool IsEmpty => floats.Count + ints.Count + colors.Count + vectors.Count + matrices.Count + textures.Count + floatArrays.Count + vectorArrays.Count == 0;

        internal void Clear()
        {
            floats.Clear(); ints.Clear(); colors.Clear(); vectors.Clear(); matrices.Clear(); textures.Clear();
            textureOffsets.Clear(); textureScales.Clear(); floatArrays.Clear(); vectorArrays.Clear();
        }

        internal void CopyFrom(ShaderPropertyStore o)
        {
            Clear();
            foreach (var kv in o.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in o.ints) ints[kv.Key] = kv.Value;
            foreach (var kv in o.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in o.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in o.matrices) matrices[kv.Key] = kv.Value;
            foreach (var kv in o.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in o.textureOffsets) textureOffsets[kv.Key] = kv.Value;
            foreach (var kv in o.textureScales) textureScales[kv.Key] = kv.Value;
            foreach (var kv in o.floatArrays) floatArrays[kv.Key] = (float[])kv.Value.Clone();
            foreach (var kv in o.vectorArrays) vectorArrays[kv.Key] = (Vector4[])kv.Value.Clone();
        }

        // Unity converts between float/int/color/vector on read; mirror that for the common cases.
        internal float GetFloat(int id)
        {
            if (floats.TryGetValue(id, out var f)) return f;
            if (ints.TryGetValue(id, out var i)) return i;
            return 0f;
        }

        internal int GetInt(int id)
        {
            if (ints.TryGetValue(id, out var i)) return i;
            if (floats.TryGetValue(id, out var f)) return (int)f;
            return 0;
        }

        internal Color GetColor(int id)
        {
            if (colors.TryGetValue(id, out var c)) return c;
            if (vectors.TryGetValue(id, out var v)) return new Color(v.x, v.y, v.z, v.w);
            return new Color(0f, 0f, 0f, 0f);
        }

        internal Vector4 GetVector(int id)
        {
            if (vectors.TryGetValue(id, out var v)) return v;
            if (colors.TryGetValue(id, out var c)) return new Vector4(c.r, c.g, c.b, c.a);
            return new Vector4(0f, 0f, 0f, 0f);
        }

        internal void SetColor(int id, Color c) { colors[id] = c; vectors.Remove(id); }
        internal void SetVector(int id, Vector4 v) { vectors[id] = v; colors.Remove(id); }
        internal void SetFloat(int id, float f) { floats[id] = f; ints.Remove(id); }
        internal void SetInt(int id, int i) { ints[id] = i; floats.Remove(id); }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly List<string> idNames = new List<string>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal static readonly ShaderPropertyStore globals = new ShaderPropertyStore();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        /// <summary>
        /// Every shader made here starts at a render queue of 2000, and scripts can change it; in
        /// Unity, Shader.renderQueue is read-only and comes from the shader source.
        /// </summary>
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Always true in this stub, while Unity reports whether the shader can run on the current
        /// graphics hardware.
        /// </summary>
        public bool isSupported => true;
        public int maximumLOD { get; set; } = -1;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public Shader() { }
        private Shader(string name) { this.name = name; }

        /// <summary>Stable id per property name for the process lifetime.</summary>
        public static int PropertyToID(string name)
        {
            name = name ?? string.Empty;
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = idNames.Count + 1;
                    ids[name] = id;
                    idNames.Add(name);
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (ids) return id >= 1 && id <= idNames.Count ? idNames[id - 1] : null;
        }

        /// <summary>Any name finds a shader; the same name gives the same instance.</summary>
        public static Shader Find(string name)
        {
            // Unity returns null for a name that matches no shader. Here any non-null name gives a
            // shader, made on first request and cached per name, so a misspelt name goes
            // unnoticed.
            if (name == null) return null;
            lock (shaders)
            {
                if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader(name);
                return s;
            }
        }

        public static void SetGlobalFloat(string name, float value) => globals.SetFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int id, float value) => globals.SetFloat(id, value);
        public static float GetGlobalFloat(string name) => globals.GetFloat(PropertyToID(name));
        public static float GetGlobalFloat(int id) => globals.GetFloat(id);
        public static void SetGlobalInt(string name, int value) => globals.SetInt(PropertyToID(name), value);
        public static void SetGlobalInt(int id, int value) => globals.SetInt(id, value);
        public static int GetGlobalInt(string name) => globals.GetInt(PropertyToID(name));
        public static int GetGlobalInt(int id) => globals.GetInt(id);
        public static void SetGlobalColor(string name, Color value) => globals.SetColor(PropertyToID(name), value);
        public static void SetGlobalColor(int id, Color value) => globals.SetColor(id, value);
        public static Color GetGlobalColor(string name) => globals.GetColor(PropertyToID(name));
        public static Color GetGlobalColor(int id) => globals.GetColor(id);
        public static void SetGlobalVector(string name, Vector4 value) => globals.SetVector(PropertyToID(name), value);
        public static void SetGlobalVector(int id, Vector4 value) => globals.SetVector(id, value);
        public static Vector4 GetGlobalVector(string name) => globals.GetVector(PropertyToID(name));
        public static Vector4 GetGlobalVector(int id) => globals.GetVector(id);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals.matrices[PropertyToID(name)] = value;
        public static void SetGlobalMatrix(int id, Matrix4x4 value) => globals.matrices[id] = value;
        public static void SetGlobalTexture(string name, Texture value) => globals.textures[PropertyToID(name)] = value;
        public static void SetGlobalTexture(int id, Texture value) => globals.textures[id] = value;
        public static Texture GetGlobalTexture(string name) => GetGlobalTexture(PropertyToID(name));
        public static Texture GetGlobalTexture(int id) => globals.textures.TryGetValue(id, out var t) ? t : null;
        public static void SetGlobalFloatArray(string name, float[] values) => SetGlobalFloatArray(PropertyToID(name), values);
        public static void SetGlobalFloatArray(int id, float[] values) => globals.floatArrays[id] = (float[])values.Clone();
        public static void SetGlobalFloatArray(string name, List<float> values) => SetGlobalFloatArray(PropertyToID(name), values.ToArray());
        public static void SetGlobalFloatArray(int id, List<float> values) => SetGlobalFloatArray(id, values.ToArray());
        public static float[] GetGlobalFloatArray(string name) => GetGlobalFloatArray(PropertyToID(name));
        public static float[] GetGlobalFloatArray(int id) => globals.floatArrays.TryGetValue(id, out var a) ? (float[])a.Clone() : null;
        public static void SetGlobalVectorArray(string name, Vector4[] values) => SetGlobalVectorArray(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int id, Vector4[] values) => globals.vectorArrays[id] = (Vector4[])values.Clone();
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => SetGlobalVectorArray(PropertyToID(name), values.ToArray());
        public static void SetGlobalVectorArray(int id, List<Vector4> values) => SetGlobalVectorArray(id, values.ToArray());
        public static Vector4[] GetGlobalVectorArray(string name) => GetGlobalVectorArray(PropertyToID(name));
        public static Vector4[] GetGlobalVectorArray(int id) => globals.vectorArrays.TryGetValue(id, out var a) ? (Vector4[])a.Clone() : null;

        public static void EnableKeyword(string keyword) { lock (globalKeywords) globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (globalKeywords) globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (globalKeywords) return globalKeywords.Contains(keyword); }
        /// <summary>
        /// Does nothing here, while Unity compiles the shader variants ahead of use.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    public class Material : Object, ICloneTarget
    {
        internal readonly ShaderPropertyStore props = new ShaderPropertyStore();
        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        private int customRenderQueue = -1;

        private static readonly int mainTexId = Shader.PropertyToID("_MainTex");
        private static readonly int colorId = Shader.PropertyToID("_Color");

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        /// <summary>
        /// Fixed at 1 for every shader here, while Unity returns the number of passes the shader
        /// defines.
        /// </summary>
        public int passCount => 1;

        private Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
        }

        public int renderQueue
        {
            get => customRenderQueue >= 0 ? customRenderQueue : (shader != null ? shader.renderQueue : 2000);
            set => customRenderQueue = value;
        }

        public Color color { get => GetColor(colorId); set => SetColor(colorId, value); }
        public Texture mainTexture { get => GetTexture(mainTexId); set => SetTexture(mainTexId, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(mainTexId); set => SetTextureOffset(mainTexId, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(mainTexId); set => SetTextureScale(mainTexId, value); }

        public string[] shaderKeywords
        {
            get { var a = new string[keywords.Count]; keywords.CopyTo(a); return a; }
            set { keywords.Clear(); if (value != null) foreach (var k in value) keywords.Add(k); }
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        void ICloneTarget.OnCloned(Object original)
        {
            var m = (Material)original;
            shader = m.shader;
            CopyPropertiesFromMaterial(m);
            tags.Clear();
            foreach (var kv in m.tags) tags[kv.Key] = kv.Value;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            props.CopyFrom(mat.props);
            keywords.Clear();
            foreach (var k in mat.keywords) keywords.Add(k);
            customRenderQueue = mat.customRenderQueue;
            enableInstancing = mat.enableInstancing;
            globalIlluminationFlags = mat.globalIlluminationFlags;
        }

        /// <summary>
        /// Unity answers from the properties the shader declares. Here only values already set on
        /// this material count, so a declared but unset property gives false.
        /// </summary>
        public bool HasProperty(string name) => props.Has(Shader.PropertyToID(name));
        public bool HasProperty(int id) => props.Has(id);
        public bool HasFloat(string name) => props.floats.ContainsKey(Shader.PropertyToID(name));
        public bool HasColor(string name) => props.colors.ContainsKey(Shader.PropertyToID(name));
        public bool HasTexture(string name) => props.textures.ContainsKey(Shader.PropertyToID(name));

        public void SetFloat(string name, float value) => props.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => props.SetFloat(id, value);
        public float GetFloat(string name) => props.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => props.GetFloat(id);
        public void SetInt(string name, int value) => props.SetInt(Shader.PropertyToID(name), value);
        public void SetInt(int id, int value) => props.SetInt(id, value);
        public int GetInt(string name) => props.GetInt(Shader.PropertyToID(name));
        public int GetInt(int id) => props.GetInt(id);
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetInteger(int id, int value) => SetInt(id, value);
        public int GetInteger(string name) => GetInt(name);
        public int GetInteger(int id) => GetInt(id);
        public void SetColor(string name, Color value) => props.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => props.SetColor(id, value);
        public Color GetColor(string name) => props.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => props.GetColor(id);
        public void SetVector(string name, Vector4 value) => props.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int id, Vector4 value) => props.SetVector(id, value);
        public Vector4 GetVector(string name) => props.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => props.GetVector(id);
        public void SetMatrix(string name, Matrix4x4 value) => props.matrices[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int id, Matrix4x4 value) => props.matrices[id] = value;
        public Matrix4x4 GetMatrix(string name) => GetMatrix(Shader.PropertyToID(name));
        public Matrix4x4 GetMatrix(int id) => props.matrices.TryGetValue(id, out var m) ? m : default;
        public void SetTexture(string name, Texture value) => props.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => props.textures[id] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => props.textures.TryGetValue(id, out var t) ? t : null;
        public void SetTextureOffset(string name, Vector2 value) => props.textureOffsets[Shader.PropertyToID(name)] = value;
        public void SetTextureOffset(int id, Vector2 value) => props.textureOffsets[id] = value;
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));
        public Vector2 GetTextureOffset(int id) => props.textureOffsets.TryGetValue(id, out var v) ? v : new Vector2(0f, 0f);
        public void SetTextureScale(string name, Vector2 value) => props.textureScales[Shader.PropertyToID(name)] = value;
        public void SetTextureScale(int id, Vector2 value) => props.textureScales[id] = value;
        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));
        public Vector2 GetTextureScale(int id) => props.textureScales.TryGetValue(id, out var v) ? v : new Vector2(1f, 1f);
        public void SetFloatArray(string name, float[] values) => props.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone();
        public void SetFloatArray(int id, float[] values) => props.floatArrays[id] = (float[])values.Clone();
        public float[] GetFloatArray(string name) => props.floatArrays.TryGetValue(Shader.PropertyToID(name), out var a) ? (float[])a.Clone() : null;
        public void SetVectorArray(string name, Vector4[] values) => props.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
        public void SetVectorArray(int id, Vector4[] values) => props.vectorArrays[id] = (Vector4[])values.Clone();
        public Vector4[] GetVectorArray(string name) => props.vectorArrays.TryGetValue(Shader.PropertyToID(name), out var a) ? (Vector4[])a.Clone() : null;

        public string[] GetTexturePropertyNames()
        {
            var list = new List<string>();
            foreach (var id in props.textures.Keys) list.Add(Shader.IDToName(id));
            return list.ToArray();
        }

        public int[] GetTexturePropertyNameIDs() => new List<int>(props.textures.Keys).ToArray();

        public void SetOverrideTag(string tag, string val) => tags[tag] = val;
        /// <summary>
        /// The stub ignores searchFallbacks and finds only tags set through SetOverrideTag. Unity
        /// also reads the tags written in the shader itself.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => tags.TryGetValue(tag, out var v) ? v : defaultValue;
        /// <summary>
        /// Binds nothing and always returns true; in Unity this activates the pass for immediate
        /// drawing.
        /// </summary>
        public bool SetPass(int pass) => true;
        /// <summary>
        /// Always -1 here, as if no pass had that name; Unity returns the index of a matching pass.
        /// </summary>
        public int FindPass(string passName) => -1;
        /// <summary>
        /// Has no effect in this stub.
        /// </summary>
        public void SetShaderPassEnabled(string passName, bool enabled) { }
        public void Lerp(Material start, Material end, float t)
        {
            foreach (var kv in end.props.floats) props.SetFloat(kv.Key, start.props.GetFloat(kv.Key) + (kv.Value - start.props.GetFloat(kv.Key)) * t);
            foreach (var kv in end.props.colors)
            {
                var a = start.props.GetColor(kv.Key); var b = kv.Value;
                props.SetColor(kv.Key, new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t));
            }
        }
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderPropertyStore props = new ShaderPropertyStore();

        public bool isEmpty => props.IsEmpty;
        public void SetBuffer(string name, ComputeBuffer value) => props.buffers[Shader.PropertyToID(name)] = value;
        public void Clear() => props.Clear();
        public bool HasProperty(string name) => props.Has(Shader.PropertyToID(name));
        public bool HasProperty(int id) => props.Has(id);
        public void SetFloat(string name, float value) => props.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => props.SetFloat(id, value);
        public float GetFloat(string name) => props.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => props.GetFloat(id);
        public void SetInt(string name, int value) => props.SetInt(Shader.PropertyToID(name), value);
        public void SetInt(int id, int value) => props.SetInt(id, value);
        public int GetInt(string name) => props.GetInt(Shader.PropertyToID(name));
        public int GetInt(int id) => props.GetInt(id);
        public void SetColor(string name, Color value) => props.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => props.SetColor(id, value);
        public Color GetColor(string name) => props.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => props.GetColor(id);
        public void SetVector(string name, Vector4 value) => props.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int id, Vector4 value) => props.SetVector(id, value);
        public Vector4 GetVector(string name) => props.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => props.GetVector(id);
        public void SetMatrix(string name, Matrix4x4 value) => props.matrices[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int id, Matrix4x4 value) => props.matrices[id] = value;
        public Matrix4x4 GetMatrix(int id) => props.matrices.TryGetValue(id, out var m) ? m : default;
        public void SetTexture(string name, Texture value) => props.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => props.textures[id] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => props.textures.TryGetValue(id, out var t) ? t : null;
        public void SetFloatArray(string name, float[] values) => props.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone();
        public void SetFloatArray(int id, float[] values) => props.floatArrays[id] = (float[])values.Clone();
        public void SetFloatArray(int id, List<float> values) => props.floatArrays[id] = values.ToArray();
        public float[] GetFloatArray(int id) => props.floatArrays.TryGetValue(id, out var a) ? (float[])a.Clone() : null;
        public void SetVectorArray(string name, Vector4[] values) => props.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
        public void SetVectorArray(int id, Vector4[] values) => props.vectorArrays[id] = (Vector4[])values.Clone();
        public void SetVectorArray(int id, List<Vector4> values) => props.vectorArrays[id] = values.ToArray();
        public Vector4[] GetVectorArray(int id) => props.vectorArrays.TryGetValue(id, out var a) ? (Vector4[])a.Clone() : null;
    }

    /// <summary>A GPU buffer: here the data is kept in memory.</summary>
    public sealed class ComputeBuffer
    {
        private readonly byte[] data;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
            data = new byte[count * stride];
        }

        public int count { get; }
        public int stride { get; }
        public bool IsValid() => !released;
        private bool released;

        public void SetData(Array source, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(source.GetType().GetElementType());
            Buffer.BlockCopy(ToBytes(source), managedBufferStartIndex * size, data, computeBufferStartIndex * size, count * size);
        }

        public void SetData(Array source) => SetData(source, 0, 0, source.Length);

        public void GetData(Array destination)
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(destination.GetType().GetElementType());
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(destination, System.Runtime.InteropServices.GCHandleType.Pinned);
            try { System.Runtime.InteropServices.Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), Math.Min(data.Length, destination.Length * size)); }
            finally { handle.Free(); }
        }

        /// <summary>
        /// Unity frees the buffer's GPU memory here. This stub only makes IsValid return false; the
        /// bytes stay, and SetData and GetData keep working on them.
        /// </summary>
        public void Release() => released = true;

        private static byte[] ToBytes(Array source)
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(source.GetType().GetElementType());
            var bytes = new byte[source.Length * size];
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(source, System.Runtime.InteropServices.GCHandleType.Pinned);
            try { System.Runtime.InteropServices.Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, bytes.Length); }
            finally { handle.Free(); }
            return bytes;
        }
    }
}
