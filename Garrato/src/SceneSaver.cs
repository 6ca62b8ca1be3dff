/*
 * Tracks the static and dynamic save components registered to one scene container and converts
 * them to or from a SceneState. Each operation exists in a synchronous form and in a form spread
 * over frames. An async run fills currentLoadStack and sets stackMode. OnStackFrameComplete then
 * processes items until their summed GetAsyncCost reaches the per-frame budget, reschedules itself
 * for the next frame, and fires the stored callback once the stack is empty. Static entries are
 * matched to scene objects by GUID string, while dynamic entries spawn their own objects through
 * SpawnerConstruct. All async runs on one instance share the same stack, mode, state and callback
 * fields.
 */
using System;
using System.Collections.Generic;
using Garrato;
using Garrato.Utility;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garrato
{
    public class SceneSaver
    {
        /// <summary>
        /// Components add themselves here; the Add methods skip an entry that is already present,
        /// so each appears once.
        /// </summary>
        [NonSerialized] public List<StaticSaveComponent> staticSaveComponents = new List<StaticSaveComponent>();
        [NonSerialized] public List<DynamicSaveComponent> dynamicSaveComponents = new List<DynamicSaveComponent>();
        public enum StackMode{ create, save, load, start }
        public string id;
        public string sceneId;
        public Scene scene;
        public GameObject root;
        public CellData cell;

        SceneState cachedSaveData;

        Action OnStackLoadComplete;
        Action<SceneState > OnStackSaveComplete;

        /// <summary>
        /// In save mode this collects the results; in load mode it is set to the incoming data.
        /// </summary>
        SceneState currentLoadStackState;
        
        #region Static Data

        /// <summary>
        /// Walks every scene saver known to WorldManager and gets T from the GameObject of each
        /// registered static component. Objects without a T are skipped.
        /// </summary>
        public static List<T> GetAllStaticSaveComponentsWithType<T>() where T : MonoBehaviour
        {
            List<T> returnStaticComponents = new List<T>();

            var allSavers = WorldManager.instance.GetAllSceneSavers();
            foreach (var save in allSavers)
            {
                foreach (var saveComponent in save.staticSaveComponents)
                {
                    var component = saveComponent.GetComponent<T>();
                    if (component != null)
                    {
                        returnStaticComponents.Add( component );
                    }
                }
            }

            return returnStaticComponents;
        }

        /// <summary>
        /// StaticSaveComponent calls this from Awake, and the Contains check makes a repeated call
        /// harmless.
        /// </summary>
        public void AddStaticSaveComponent(StaticSaveComponent obj)
        {
            if (staticSaveComponents.Contains( obj ) == false)
            {
                staticSaveComponents.Add( obj );
            }
        }

        public void RemoveStaticSaveComponent(StaticSaveComponent obj)
        {
            staticSaveComponents.Remove( obj );
        }

        public void AddDynamicSaveComponent(DynamicSaveComponent obj)
        {
            if (dynamicSaveComponents.Contains( obj ) == false)
            {
                dynamicSaveComponents.Add( obj );
            }
        }

        public void RemoveDynamicSaveComponent(DynamicSaveComponent obj)
        {
            dynamicSaveComponents.Remove( obj );
        }

        #endregion

        #region Loading 

        

        /// <summary>
        /// One pending unit of async work. It holds either a live component (for create and save)
        /// or an ObjectSave (for load), and isStatic picks the static or the dynamic path.
        /// </summary>
        struct StackItem
        {
            public BaseSaveComponent component;
            public ObjectSave saveData;
            public bool isStatic;

            public StackItem(BaseSaveComponent component, bool isStatic)
            {
                this.component = component;
                this.isStatic = isStatic;
                this.saveData = null;
            }

            public StackItem(ObjectSave saveData, bool isStatic)
            {
                this.component = null;
                this.isStatic = isStatic;
                this.saveData = saveData;
            }
        }
        List<StackItem> currentLoadStack;
        int totalLoadStackCount;
        StackMode stackMode;

        /// <summary>
        /// Save mode passes the built state to its callback; create and load both report through
        /// OnStackLoadComplete.
        /// </summary>
        void OnStackComplete()
        {
            if (stackMode != StackMode.save)
            {
                OnStackLoadComplete?.Invoke();
                return;
            }
            
            OnStackSaveComplete?.Invoke(currentLoadStackState);
        }

        /// <summary>
        /// Handles one frame of work. The budget is checked before each item, so the last item may
        /// push the frame over it: with a budget of 1 and a load cost of 0.5 per item, the totals
        /// run 0, 0.5, then 1.0, and the frame stops after two items. An item that costs 0, such as
        /// a failed load, uses none of the budget. The method reschedules itself even after
        /// emptying the stack, so completion fires on the following frame through the check at
        /// entry.
        /// </summary>
        public void OnStackFrameComplete(SaveReason reason)
        {
            if (currentLoadStack.Count == 0)
            {
                OnStackComplete();
                return;
            }
            
            var amountPerFrame = GarratoMasterData.Instance.asyncSaveCostPerFrame;
            var validItemsCount  = 0;
            var currentFrameCost = 0f;
            
            while (currentFrameCost < amountPerFrame)
            {
                if (currentLoadStack.Count == 0)
                {
                    break;
                }
                
                // Items are taken from the front, so processing follows the order in which the
                // stack was filled.
                var item = currentLoadStack[0];
                float cost = 0;

                // Any mode other than load or save, create included, goes to CreateStackItem.
                if (stackMode == StackMode.load)
                {
                    cost = LoadStackItem( item, reason );
                } else if (stackMode == StackMode.save)
                {
                    cost = SaveStackItem( item, reason );
                }
                else
                {
                    cost = CreateStackItem( item );
                }

                currentLoadStack.RemoveAt( 0 );

                validItemsCount++;
                currentFrameCost += cost;
            }

            CoroutineManager.RunFrameCoroutine( () => { OnStackFrameComplete( reason ); } );
        }

        /// <summary>
        /// For a static entry, scans the registered components for a matching GUID string, then
        /// runs Init and Load and returns that component's cost. An entry with no match logs the
        /// ids of its saved component data and costs 0. For a dynamic entry, OnLoad and
        /// SpawnerConstruct run inside a try, and an exception is logged and costs 0. The spawned
        /// object must carry a DynamicSaveComponent, which then loads the saved data.
        /// </summary>
        float LoadStackItem(StackItem data, SaveReason reason)
        {
            if (data.isStatic)
            {
                foreach (var stat in staticSaveComponents)
                {
                    var guid = stat.guidComponent.Guid;
                    var guidStr = guid.ToString();
                    if (data.saveData.id == guidStr )
                    {
                        stat.Init();
                        stat.Load( data.saveData, reason );

                        return stat.GetAsyncCost( stackMode );
                    }
                }

                var componentsDebug = "";
                if (data.saveData.componentData != null)
                {
                    componentsDebug = " - Components: ";
                    for (int i = 0; i < data.saveData.componentData.Count; i++)
                    {
                        componentsDebug += data.saveData.componentData[i].id; 

                        componentsDebug += ",";
                    }
                }
                else
                {
                    componentsDebug = " NULL";
                }
                UnityEngine.Debug.LogError( $"SAVE SYSTEM :: Could not find a static in scene with GUID {data.saveData.id}{componentsDebug}" );
                return 0f;
            }
            else
            {
                GameObject go = null;

                try
                {
                    ((DynamicObjectSave) data.saveData).OnLoad();
                    go = ((DynamicObjectSave) data.saveData).SpawnerConstruct(this);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError( "SAVE SYSTEM :: Could not construct spawner for " + data.saveData.id + ". " + e );
                    return 0f;
                }
                
                var sc = go.GetComponent<DynamicSaveComponent>();
                if (sc == null)
                {
                    UnityEngine.Debug.LogError( "SAVE SYSTEM :: Cannot find dynamic save object component");
                    return 0f;
                }
                
                sc.Load( data.saveData, reason );
                return sc.GetAsyncCost( stackMode );
            } 
        }

        /// <summary>
        /// Only static components are created, with Init before Create as on the synchronous path.
        /// Dynamic items and null components cost 0.
        /// </summary>
        float CreateStackItem(StackItem data)
        {
            if (data.component == null)
            {
                return 0f;
            }

            if (data.isStatic)
            {
                ((StaticSaveComponent) data.component).Init();
                ((StaticSaveComponent) data.component).Create();
                
                return data.component.GetAsyncCost( stackMode );
            }

            return 0f;
        }
        
        /// <summary>
        /// A static save with an empty componentData list is dropped; every dynamic save is kept.
        /// </summary>
        float SaveStackItem(StackItem data, SaveReason reason)
        {
            if (data.component == null)
            {
                return 0f;
            }
            
            ObjectSave save = null;
            if (data.isStatic)
            {
                save = ((StaticSaveComponent) data.component).Save( reason );
                if (save.componentData.Count > 0)
                {
                    currentLoadStackState.staticObjects.Add( save );
                }
            }
            else
            {
                save = ((DynamicSaveComponent) data.component).Save( reason );
                currentLoadStackState.dynamicObjects.Add( save );
            }

            return data.component.GetAsyncCost( stackMode );
        }
        #region Save
        /// <summary>
        /// Synchronous save with the same filtering as the async path. When nothing is registered
        /// it returns null rather than an empty state.
        /// </summary>
        public SceneState SaveObjectData(SaveReason reason)
        {
            if (staticSaveComponents.Count == 0 && dynamicSaveComponents.Count == 0)
            {
                return null;
            }
            
            SceneState state = new SceneState();
            state.id = this.id;

            foreach (var staticSaveComponent in staticSaveComponents)
            {
                // Unity's overloaded equality treats a destroyed object as null, so components
                // whose objects are gone are skipped.
                if (staticSaveComponent.gameObject == null)
                {
                    continue;
                }

                var saveObj = staticSaveComponent.Save( reason );
                if (saveObj.componentData.Count > 0)
                {
                    state.staticObjects.Add( saveObj );   
                }
            }

            foreach (var dynamicSaveComponent in dynamicSaveComponents)
            {
                if (dynamicSaveComponent == null)
                {
                    continue;
                }
                
                var saveObj = dynamicSaveComponent.Save( reason );
                state.dynamicObjects.Add( saveObj );    
            }

            return state;
        }

        /// <summary>
        /// Queues all static items first, then all dynamic ones. When nothing is registered, the
        /// callback receives null at once.
        /// </summary>
        public void SaveObjectDataAsync(SaveReason reason, Action<SceneState> OnComplete)
        {
            if (staticSaveComponents.Count == 0 && dynamicSaveComponents.Count == 0)
            {
                OnComplete?.Invoke(null);
                return;
            }
            
            currentLoadStackState = new SceneState();
            currentLoadStackState.id = this.id;
            
            currentLoadStack = new List<StackItem>();
            
            foreach (var staticSaveComponent in staticSaveComponents)
            {
                if (staticSaveComponent.gameObject == null)
                {
                    continue;
                }
                
                currentLoadStack.Add( new StackItem(staticSaveComponent, true) );
            }
            
            foreach (var dynamicSaveComponent in dynamicSaveComponents)
            {
                if (dynamicSaveComponent == null)
                {
                    continue;
                }
                
                currentLoadStack.Add( new StackItem(dynamicSaveComponent, false) );
            }
            stackMode = StackMode.save;
            OnStackSaveComplete = OnComplete;

            CoroutineManager.RunFrameCoroutine( () => {OnStackFrameComplete(reason);} );
        }
        #endregion

        #region Load & Create

        /// <summary>
        /// Null data means a fresh scene, so every registered static gets Init and then Create.
        /// Otherwise each saved static entry is matched by GUID to a registered component, with a
        /// warning if none matches, and each dynamic entry is respawned. On this path, statics that
        /// are absent from the data are neither initialized nor loaded.
        /// </summary>
        public void LoadObjectData(SceneState data, SaveReason reason)
        {
            cachedSaveData = data;
            
            if (data == null)
            {
                InitObjectData();
                CreateObjectData();
            }
            else
            {
                if (data.staticObjects != null)
                {
                    foreach (var obj in data.staticObjects)
                    {
                        bool foundObj = false;
                        
                        foreach (var stat in staticSaveComponents)
                        {
                            var guid = stat.guidComponent.Guid;
                            var guidStr = guid.ToString();
                            if (obj.id == guidStr )
                            {
                                stat.Init();
                                stat.Load( obj, reason );
                                foundObj = true;
                                // The first component with a matching GUID wins.
                                break;
                            }
                        }

                        if (foundObj == false)
                        {
                            UnityEngine.Debug.LogWarning( $"Could not find a static in scene with GUID {obj.id}" );
                        }
                    }   
                }

                if (data.dynamicObjects != null)
                {
                    foreach (var obj in data.dynamicObjects)
                    {
                        ((DynamicObjectSave) obj).OnLoad();
                        // The cast requires every dynamic entry to be a DynamicObjectSave.
                        var go = ((DynamicObjectSave) obj).SpawnerConstruct(this);
                        var sc = go.GetComponent<DynamicSaveComponent>();
                        if (sc == null)
                        {
                            UnityEngine.Debug.LogError( "Cannot find dynamic save object component");
                            continue;
                        }
                
                        sc.Load( obj, reason );
                    }     
                }
            }
        }

        void InitObjectData()
        {
            foreach (var obj in this.staticSaveComponents)
            {
                obj.Init();
            }
        }

        void CreateObjectData()
        {
            foreach (var obj in this.staticSaveComponents)
            {
                obj.Create();
            }
        }

        /// <summary>
        /// Queues every registered static, in registration order, for Init and Create spread over
        /// frames.
        /// </summary>
        void CreateObjectDataAsync( Action OnComplete)
        {
            currentLoadStack = new List<StackItem>();
            
            foreach (var obj in this.staticSaveComponents)
            {
                currentLoadStack.Add( new StackItem(obj, true) );
            }
            
            stackMode = StackMode.create;
            OnStackLoadComplete = OnComplete;

            CoroutineManager.RunFrameCoroutine( () =>  {  OnStackFrameComplete( SaveReason.Loading ); } );
        }

        #region Async

        /// <summary>
        /// Null data takes the create path. When both lists are empty, OnComplete fires at once.
        /// Null entries are skipped. Unlike the synchronous path, this one needs both lists to be
        /// non-null.
        /// </summary>
        public void LoadObjectDataAsync(SceneState data, SaveReason reason, Action OnComplete)
        {
            cachedSaveData = data;
            currentLoadStackState = data;
            
            if (data == null)
            {
                CreateObjectDataAsync( OnComplete );
                return;
            }

            if (data.staticObjects.Count == 0 && data.dynamicObjects.Count == 0)
            {
                OnComplete?.Invoke();
                return;
            }

            this.currentLoadStack = new List<StackItem>();
            foreach (var obj in data.staticObjects)
            {
                if (obj == null)
                {
                    continue;
                }
                this.currentLoadStack.Add( new StackItem(obj, true) );
            }
            
            foreach (var obj in data.dynamicObjects)
            {
                if (obj == null)
                {
                    continue;
                }
                this.currentLoadStack.Add( new StackItem(obj, false) );
            }

            this.stackMode = StackMode.load;
            this.OnStackLoadComplete = OnComplete;

            CoroutineManager.RunFrameCoroutine( () =>  {  OnStackFrameComplete( reason ); } );
        }

        #endregion
        #endregion
        
        #endregion
    }

    /// <summary>
    /// The data stored for one scene saver: id is copied from SceneSaver.id, static entries are
    /// keyed by GUID, and dynamic entries are what SpawnerConstruct rebuilds from.
    /// </summary>
    [Serializable]
    public class SceneState
    {
        public string id;
        
        public List<ObjectSave> staticObjects = new List<ObjectSave>();
        public List<ObjectSave> dynamicObjects = new List<ObjectSave>();
    }
}
