/*
 * A serializable pointer to a static scene object, identified by GUID and scene path. A lookup
 * scans the GuidComponents in loaded scenes, caches the first match, and records its position and
 * the loaded map id as its last known location. While playing, a lookup also needs the object's
 * scene to be loaded.
 */
using Garrato;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class StaticObjectReference
{
    public string scenepath;
    public string friendlyName;
    public string guid;
    public Vector3 lastKnownPosition;
    public string lastKnownMap;
    
    GameObject cachedObject;
    public bool IsValid()
    {
        return !string.IsNullOrWhiteSpace( guid ) && !string.IsNullOrWhiteSpace( scenepath );
    }

    /// <summary>
    /// Reports true only while playing with the scene loaded and no matching object found. An
    /// unloaded scene or edit mode reports false.
    /// </summary>
    public bool IsDeleted()
    {
        if (Application.isPlaying)
        {
            if (SceneManager.GetSceneByPath( scenepath ).IsValid())
            {
                if (TryGetObject() == null)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public GameObject TryGetObject()
    {
        // Unity's equality makes a destroyed cached object count as null, which forces a new
        // search.
        if (cachedObject != null)
        {
            return cachedObject;
        }

        return LoadGameObject();
    }

    public T TryGetComponent<T>() where T : Component
    {
        if (cachedObject != null)
        {
            return cachedObject.GetComponent<T>();
        }
        
        var go = LoadGameObject();
        if (go == null)
        {
            return null;
        }

        return go.GetComponent<T>();
    }

    GameObject LoadGameObject()
    {
        if (IsValid() == false)
        {
            return null;
        }
        
        if (Application.isPlaying)
        {
            if (SceneManager.GetSceneByPath( scenepath ).IsValid() == false)
            {
                return null;
            }
        }
        
        // FindObjectsOfType returns active objects in every loaded scene, so the search is not
        // limited to the scene at scenepath.
        var guids = Object.FindObjectsOfType<GuidComponent>();

        foreach (var comp in guids)
        {
            if (comp.GuidString == guid)
            {
                cachedObject = comp.gameObject;
                
                this.lastKnownPosition = comp.gameObject.transform.position;
                this.lastKnownMap = WorldManager.instance.loadedMap.id;
                return comp.gameObject;
            }
        }

        return null;
    }
}

/// <summary>
/// Carries a type that callers read back through GetTypeFilter.
/// </summary>
public class StaticObjectReferenceFilterAttribute: System.Attribute
{
    System.Type type;
    public StaticObjectReferenceFilterAttribute(System.Type type)
    {
        this.type = type;
    }

    public System.Type GetTypeFilter()
    {
        return this.type;
    }
}
