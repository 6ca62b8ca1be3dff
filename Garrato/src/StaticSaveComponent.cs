/*
 * Marks a scene object as persistent under its GuidComponent and passes lifecycle calls on to
 * every IComponentSaver on the same GameObject. In edit mode, Awake only makes sure a GUID exists.
 * In play mode, Awake registers with the SceneSaver that FindSaveParent finds, and OnDestroy
 * unregisters. SceneSaver calls Init before either Create, for a fresh scene, or Load, for saved
 * data. Save stores the GUID string as the id that loading matches against.
 */
using System;
using Garrato;
using Garrato.Sky;
using Garrato.Utility;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent( typeof(GuidComponent) )]
[ExecuteInEditMode]
public class StaticSaveComponent : BaseSaveComponent
{
    [NonSerialized] public GuidComponent guidComponent;

    public override void ForceInitialize()
    {
        Awake();
    }
    /// <summary>
    /// ExecuteInEditMode makes this run in the editor as well, where it adds a GUID and seeds it.
    /// </summary>
    void Awake()
    {
        var scene = gameObject.scene;

        if (Application.isPlaying == false)
        {
            if (GetComponent<GuidComponent>() == null)
            {
                var guid = gameObject.AddComponent<GuidComponent>();
                guid.CreateGuid();
            }

            return;
        }

        SaveParent = FindSaveParent();

        // An object with no save parent stays unregistered, so no SceneSaver saves or loads it.
        if (SaveParent == null)
        {
            return;
        }

        guidComponent = GetComponent<GuidComponent>();
        if (guidComponent == null)
        {
            Debug.LogError( $"GUID Component missing on object: {this.name} in container {SaveParent.id} ~ Object Instance ID: {gameObject.GetInstanceID()}", gameObject );
            return;
        }
        SaveParent.AddStaticSaveComponent( this );
    }

    void OnDestroy()
    {
        if (SaveParent != null)
        {
            SaveParent.RemoveStaticSaveComponent( this );
        }
    }
    
    public void Create()
    {
        MonoBehaviour[] monos = GetComponents<MonoBehaviour>();

        foreach (var mono in monos)
        {
            if (mono is IComponentSaver c)
            {
                c.CreateState();
            }
        }
    }
    
    public void Init()
    {
        MonoBehaviour[] monos = GetComponents<MonoBehaviour>();

        foreach (var mono in monos)
        {
            switch (mono)
            {
                case IComponentSaver c:
                {
                    // Each component's Init is isolated: a failure is logged and the remaining
                    // components still run.
                    try
                    {
                        c.Init();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError( "Failed to initialize Component:" + e.Message + "\n\n" + e.StackTrace, gameObject );
                    }
                }
                    break;

            }
        }
    }
    
    /// <summary>
    /// A null componentData leaves the components untouched, and an exception from LoadComponents
    /// is logged.
    /// </summary>
    public override void Load(ObjectSave save, SaveReason reason)
    {
        if (save.componentData != null)
        {
            try
            {
                LoadComponents( save.componentData, reason );   
            }
            catch (Exception e)
            {
                Debug.LogError( "Failed to load Component State:" + e.Message + "\n\n" + e.StackTrace, gameObject );
            }

        }
    }

    public override ObjectSave Save( SaveReason reason )
    {
        var save = new ObjectSave();
        // This is the same string SceneSaver compares against guidComponent.Guid.ToString() when
        // loading.
        save.id = GetComponent<GuidComponent>().Guid.ToString();

        try
        {
            // If SaveComponents throws, componentData keeps the default value of a new ObjectSave.
            save.componentData = SaveComponents( reason );   
        }
        catch (Exception e)
        {
            Debug.LogError( "Failed to save Component State:" + e.Message + "\n\n" + e.StackTrace, gameObject );
        }

        return save;
    }

    /// <summary>
    /// Sums the cost of every IComponentSaver on the object; an object with none costs 0 and uses
    /// no frame budget.
    /// </summary>
    public override float GetAsyncCost(SceneSaver.StackMode mode)
    {
        float cost = 0f;
        MonoBehaviour[] monos = GetComponents<MonoBehaviour>();

        foreach (var mono in monos)
        {
            if (mono is IComponentSaver)
            {
                IComponentSaver c = (IComponentSaver)mono;
                cost += c.GetAsyncCost( mode );
            }
        }

        return cost;
    }
}
