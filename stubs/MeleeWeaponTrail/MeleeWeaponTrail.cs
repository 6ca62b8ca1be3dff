// Stand-in for Melee Weapon Trail: the trail component with its base and tip transforms (settings stored; no trail mesh is built).
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
    [SerializeField] private bool _emit = true;
    [SerializeField] private float _emitTime;
    [SerializeField] private Material _material;
    [SerializeField] private float _lifeTime = 1f;
    [SerializeField] private Color[] _colors;
    [SerializeField] private float[] _sizes;
    [SerializeField] private float _minVertexDistance = 0.1f;
    [SerializeField] private float _maxVertexDistance = 10f;
    [SerializeField] private float _maxAngle = 3f;
    [SerializeField] private bool _autoDestruct;
    [SerializeField] private int subdivisions = 4;

    public Transform _base;
    public Transform _tip;

    public bool Emit { get => _emit; set => _emit = value; }
    public bool Use { get => enabled; set => enabled = value; }
    public Material material { get => _material; set => _material = value; }
    public float lifeTime { get => _lifeTime; set => _lifeTime = value; }
    public Color[] colors { get => _colors; set => _colors = value; }
    public float[] sizes { get => _sizes; set => _sizes = value; }
    public int Subdivisions { get => subdivisions; set => subdivisions = value; }

    /// <summary>Length from base to tip, the width of the trail.</summary>
    public float BladeLength => _base != null && _tip != null ? Vector3.Distance(_base.position, _tip.position) : 0f;

    private void Update()
    {
        if (_emit && _emitTime > 0f)
        {
            _emitTime -= Time.deltaTime;
            if (_emitTime <= 0f) _emit = false;
        }
    }
}
