// Stand-in for Unity's guid-based-reference package (GuidComponent) and the registry of live GuidComponents.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A stable id per object: a Guid created once (or kept from serialized data) and never changed afterwards.</summary>
public class GuidComponent : MonoBehaviour
{
    private System.Guid guid = System.Guid.Empty;

    [SerializeField]
    private byte[] serializedGuid;

    public System.Guid Guid
    {
        get
        {
            if (guid == System.Guid.Empty && serializedGuid != null && serializedGuid.Length == 16)
            {
                guid = new System.Guid(serializedGuid);
            }
            return guid;
        }
    }

    public string GuidString => Guid.ToString();

    public System.Guid GetGuid()
    {
        if (Guid == System.Guid.Empty) CreateGuid();
        return guid;
    }

    /// <summary>Makes the id if there is none yet; an existing id is kept.</summary>
    public void CreateGuid()
    {
        if (Guid != System.Guid.Empty) return;
        guid = System.Guid.NewGuid();
        serializedGuid = guid.ToByteArray();
    }

    // A copy (Instantiate) that clashes with a live object's id gets a fresh one.
    private void RegenerateGuid()
    {
        guid = System.Guid.NewGuid();
        serializedGuid = guid.ToByteArray();
    }

    private void Awake()
    {
        CreateGuid();
    }

    private void OnEnable()
    {
        CreateGuid();
        if (!GuidComponentRegistrar.Register(this))
        {
            RegenerateGuid();
            GuidComponentRegistrar.Register(this);
        }
    }

    private void OnDestroy()
    {
        GuidComponentRegistrar.Unregister(this);
    }
}

/// <summary>Every enabled GuidComponent by its Guid string, and an event when one enables.</summary>
public static class GuidComponentRegistrar
{
    private static readonly Dictionary<string, GuidComponent> registered = new Dictionary<string, GuidComponent>();

    public static event Action<GuidComponent> OnGUIDComponentEnable;

    public static Dictionary<string, GuidComponent> RegisteredComponents => registered;

    /// <summary>False when a different live component already holds the id.</summary>
    public static bool Register(GuidComponent component)
    {
        string key = component.GuidString;
        if (registered.TryGetValue(key, out GuidComponent existing) && existing != null && !ReferenceEquals(existing, component))
        {
            return false;
        }
        registered[key] = component;
        OnGUIDComponentEnable?.Invoke(component);
        return true;
    }

    public static void Unregister(GuidComponent component)
    {
        string key = component.GuidString;
        if (registered.TryGetValue(key, out GuidComponent existing) && ReferenceEquals(existing, component))
        {
            registered.Remove(key);
        }
    }

    public static GuidComponent FindComponent(string guid)
    {
        if (guid == null) return null;
        return registered.TryGetValue(guid, out GuidComponent component) && component != null ? component : null;
    }

    public static GuidComponent FindComponent(System.Guid guid)
    {
        return FindComponent(guid.ToString());
    }
}
