using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garrato
{
    #region Data Containers

    /// <summary>
    /// The base class for saving. This contains all that is needed for the base class,
    /// which is an object in the world that we need to save.
    /// </summary>
    [Serializable]
    public class ObjectSave
    {
        public string id;
        public List<ComponentState> componentData = new();
    }

    /// <summary>
    /// A varient of the ObjectSave class that is used with DynamicSaveComponents. Contains
    /// transform data for saving.
    /// </summary>
    [Serializable]
    public class DynamicObjectSave : ObjectSave
    {
        /// <summary>
        /// Transform values are kept in raw integer form. rotation and scale are null when they
        /// hold default values, to keep the save small.
        /// </summary>
        public int[] rotation;
        public int[] scale;
        public int[] position;

        /// <summary>
        /// Rounds the vector to the desired precision so that transform information can be 
        /// saved to a reduced footprint.
        /// </summary>
        /// <param name="vector">Vector to be rounded</param>
        /// <param name="amount">Precision to be used for rounding the vector</param>
        /// <returns>The rounded vector</returns>
        private Vector3 RoundVector(Vector3 vector, int amount)
        {
            // With amount 100, an x of 1.2345 becomes 123.45, rounds to 123 and ends up as 1.23.
            vector *= amount;
            vector = new Vector3(Mathf.Round(vector.x), Mathf.Round(vector.y), Mathf.Round(vector.z));
            vector /= amount;
            return vector;
        }

        /// <summary>
        /// Saves the passed transform's data to this object
        /// </summary>
        /// <param name="obj">Gameobject to save</param>
        public void SaveTransform(GameObject obj)
        {
            // convert the position, rotation, and scale to their raw forms
            position = SaveHelpers.GetVector3Raw(obj.transform.position);
            rotation = SaveHelpers.GetQuaternionRaw(obj.transform.rotation);
            // Scale is saved as lossyScale but restored as localScale, so both match only when
            // parents are unscaled.
            scale = SaveHelpers.GetVector3Raw(obj.transform.lossyScale);

            // if it's default or not
            if (SaveHelpers.GetQuaternion(rotation).eulerAngles == Vector3.zero)
            {
                rotation = null;
            }
            if (SaveHelpers.GetVector3(scale) == Vector3.one)
            {
                scale = null;
            }
        }

        /// <summary>
        /// Called when an object is loaded
        /// </summary>
        public void OnLoad()
        {
            // restore defaults
            if (rotation == null)
            {
                // Must run before LoadTransform, which expects rotation and scale to be non-null.
                rotation = SaveHelpers.GetQuaternionRaw(Quaternion.Euler(Vector3.zero));
            }
            if (scale == null)
            {
                scale = SaveHelpers.GetVector3Raw(Vector3.one);
            }
            
        }

        /// <summary>
        /// This function is called when the DynamicSaveComponent needs to reconstruct an
        /// object from scratch. It does some basic setup to prepare for the more customizable
        /// ConstructObject call that comes next, but there should rarely be a reason to override
        /// this function unless you want to override default behavior.
        /// </summary>
        /// <param name="container">The save container that is being loaded</param>
        /// <returns>A reference to the newly constructed object</returns>
        public virtual GameObject SpawnerConstruct(SceneSaver container)
        {
            // create a brand new gameobject out in the world
            GameObject newObject = new();
            newObject.name = "Dynamically Constructed Object";

            if (componentData == null)
            {
                Debug.LogError("componentData is null: Dynamic Saver must save components by using SaveComponents()");
                return newObject;
            }

            // add the saved components to it
            foreach (ComponentState componentState in componentData)
            {
                // The id has to be a type name that Type.GetType can resolve.
                System.Type componentType = System.Type.GetType(componentState.id);
                newObject.AddComponent(componentType);
            }

            // this will load the transform for us
            newObject = LoadTransform(container, newObject);
            return newObject;
        }

        /// <summary>
        /// Loads transform information into the passed object
        /// </summary>
        /// <param name="container">The save container that is being accessed during the load operation</param>
        /// <param name="obj">The object being loaded</param>
        /// <returns>The passed object</returns>
        public GameObject LoadTransform(SceneSaver container, GameObject obj)
        {
            // Objects are moved into the saver's scene unless the cell is in prefab mode, in which
            // case they are parented under the root when one exists.
            if (container.cell == null)
            {
                Scene loadScene = SceneManager.GetSceneByName(container.sceneId);
                SceneManager.MoveGameObjectToScene(obj, loadScene);
            }
            else if (container.cell.EnablePrefabMode())
            {
                if (container.root != null)
                {
                    obj.transform.parent = container.root.transform;
                }
            }
            else
            {
                Scene loadScene = SceneManager.GetSceneByName(container.sceneId);
                SceneManager.MoveGameObjectToScene(obj, loadScene);
            }

            obj.transform.position = SaveHelpers.GetVector3(position);
            obj.transform.rotation = SaveHelpers.GetQuaternion(rotation);
            obj.transform.localScale = SaveHelpers.GetVector3(scale);
            return obj;
        }

        
    }

    /// <summary>
    /// A container for component IDs and the object data that they use.
    /// </summary>
    [Serializable]
    public class ComponentState
    {
        public string id;
        [OdinSerialize] public object basicdata;

        public ComponentState()
        {

        }

        public ComponentState(object basicdata)
        {
            this.basicdata = basicdata;
        }
    }
    #endregion
}
