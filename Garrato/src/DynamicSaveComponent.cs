/*
 * Saving for objects created and destroyed at runtime. On Start the object registers with its
 * SceneSaver, and on destroy it unregisters. Save writes the GUID, the transform and the sibling
 * component states into a DynamicObjectSave. Load fills in defaulted transform fields and restores
 * component states. UpdateCellScene moves the object into the scene of the cell its position now
 * falls in and registers it with that scene's saver.
 */
using System;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Save component for "dynamically generated" objects- that is, objects that are 
    /// created and destroyed by the world in the lifetime of the game. This could be
    /// level design assets, clutter, etc.
    /// </summary>
    public class DynamicSaveComponent : BaseSaveComponent
    {
        [NonSerialized] public GuidComponent guidComponent;

        private void Start()
        {
            // Registration stops at the first missing piece, either no saver or no GuidComponent,
            // and the object is then never added to a saver.
            SaveParent = FindSaveParent();
            if (SaveParent is null)
            {
                Debug.LogError("Could not find save container component in parent!");
                return;
            }

            guidComponent = GetComponent<GuidComponent>();
            if(guidComponent == null)
            {
                Debug.LogError("GUID Component missing on object: " + name + " in container " + SaveParent.id + " ~ Object Instance ID: " + gameObject.GetInstanceID());
                return;
            }

            SaveParent.AddDynamicSaveComponent(this);
        }

        private void OnDestroy()
        {
            // Unregisters only when Start found a saver.
            if (SaveParent is not null)
            {
                SaveParent.RemoveDynamicSaveComponent(this);
            }
        }

        /// <summary>
        /// The cell argument is the cell the object is currently filed under, and nothing happens
        /// when the position maps to that same cell or to no cell.
        /// </summary>
        public virtual void UpdateCellScene(CellData cell)
        {
            if (cell == null)
            {
                return;
            }

            CellData localCell = WorldManager.instance.currentMap.GetCellByGlobalPosition(transform.position);
            if (localCell != cell && localCell != null)
            {
                // The parent is cleared first because Unity only moves root GameObjects between
                // scenes.
                transform.parent = null;
                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(gameObject, localCell.runtimeData.gameObject.scene);

                SaveParent = FindSaveParent();
                if (SaveParent is null)
                {
                    Debug.LogError("Could not find save container component in parent!");
                    return;
                }

                SaveParent.AddDynamicSaveComponent(this);
            }
        }

        /// <summary>
        /// Factory hook so subclasses can return a derived DynamicObjectSave carrying extra fields.
        /// </summary>
        public virtual DynamicObjectSave CreateSaveObject()
        {
            return new DynamicObjectSave();
        }

        public override ObjectSave Save(SaveReason reason)
        {
            DynamicObjectSave saveData = CreateSaveObject();

            // The GUID is the object's save id.
            saveData.id = GetComponent<GuidComponent>().Guid.ToString();
            saveData.SaveTransform(gameObject);

            // If component saving throws, the error is logged and the save is still returned,
            // keeping the empty componentData list it was created with.
            try
            {
                saveData.componentData = SaveComponents(reason);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to save Component State:" + e.Message + "\n\n" + e.StackTrace, gameObject);
            }

            return saveData;
        }

        /// <summary>
        /// The save must be a DynamicObjectSave, because the cast throws otherwise. OnLoad puts
        /// back the default rotation and scale that SaveTransform dropped.
        /// </summary>
        public override void Load(ObjectSave save, SaveReason reason)
        {
            ((DynamicObjectSave)save).OnLoad();
            
            // When componentData is null, only the transform defaults are restored.
            if(save.componentData != null)
            {
                try
                {
                    LoadComponents(save.componentData, reason);
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to load Component State:" + e.Message + "\n\n" + e.StackTrace, gameObject);
                }
            }
        }
    }
}
