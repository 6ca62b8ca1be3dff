// Stand-in for UnityFx.Outline: outline layers and their collection (settings and member objects stored; nothing is rendered).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityFx.Outline
{
    [Flags]
    public enum OutlineRenderFlags { None = 0, Blurred = 1, EnableDepthTesting = 2, EnableAlphaTesting = 4 }

    public interface IOutlineSettings
    {
        Color OutlineColor { get; set; }
        int OutlineWidth { get; set; }
        float OutlineIntensity { get; set; }
        OutlineRenderFlags OutlineRenderMode { get; set; }
    }

    [Serializable]
    public class OutlineSettings : IOutlineSettings
    {
        [SerializeField] private Color _outlineColor = Color.red;
        [SerializeField] private int _outlineWidth = 4;
        [SerializeField] private float _outlineIntensity = 2f;
        [SerializeField] private OutlineRenderFlags _outlineMode;

        public Color OutlineColor { get => _outlineColor; set => _outlineColor = value; }
        public int OutlineWidth { get => _outlineWidth; set => _outlineWidth = Mathf.Clamp(value, 1, 32); }
        public float OutlineIntensity { get => _outlineIntensity; set => _outlineIntensity = Mathf.Clamp(value, 0.1f, 100f); }
        public OutlineRenderFlags OutlineRenderMode { get => _outlineMode; set => _outlineMode = value; }
    }

    /// <summary>A named set of objects drawn with the same outline settings.</summary>
    [Serializable]
    public class OutlineLayer : OutlineSettings
    {
        [SerializeField] private string _name;
        [SerializeField] private bool _enabled = true;
        private readonly HashSet<GameObject> objects = new HashSet<GameObject>();

        public OutlineLayer() { }
        public OutlineLayer(string name) { _name = name; }

        public string Name { get => _name; set => _name = value; }
        public bool Enabled { get => _enabled; set => _enabled = value; }
        public OutlineLayerCollection ParentCollection { get; internal set; }
        public int Count => objects.Count;
        public IEnumerable<GameObject> Objects => objects;

        public void Add(GameObject go) { if (go != null) objects.Add(go); }
        public bool Remove(GameObject go) => objects.Remove(go);
        public bool Contains(GameObject go) => objects.Contains(go);
        public void Clear() => objects.Clear();
    }

    public class OutlineLayerCollection : ScriptableObject
    {
        [SerializeField] private List<OutlineLayer> _layers = new List<OutlineLayer>();
        [SerializeField] private int _layerMask;

        public int Count => _layers.Count;
        public OutlineLayer this[int index] => _layers[index];
        public int IgnoreLayerMask { get => _layerMask; set => _layerMask = value; }
        public IReadOnlyList<OutlineLayer> Layers => _layers;

        public OutlineLayer GetOrAddLayer(int index)
        {
            while (_layers.Count <= index) Add(new OutlineLayer("Layer " + _layers.Count));
            return _layers[index];
        }

        public void Add(OutlineLayer layer)
        {
            if (layer == null || _layers.Contains(layer)) return;
            layer.ParentCollection = this;
            _layers.Add(layer);
        }

        public bool Remove(OutlineLayer layer)
        {
            if (!_layers.Remove(layer)) return false;
            layer.ParentCollection = null;
            return true;
        }

        public void ClearLayerContent()
        {
            foreach (OutlineLayer l in _layers) l.Clear();
        }
    }
}
