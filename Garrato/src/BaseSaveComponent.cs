/*
 * Base MonoBehaviour for per-object saving. It finds the SceneSaver that owns the object and
 * gathers or restores the state of each sibling component that implements IComponentSaver.
 * FindSaveParent picks the saver by the CellRoot at the transform root when there is one,
 * otherwise by the object's scene, and asks WorldManager to create a saver when none is found.
 * SaveComponents tags each state with its component's runtime type name, and LoadComponents
 * matches states back by that same name, so the two must be used as a pair. Save, Load and
 * GetAsyncCost are virtual defaults for subclasses to replace.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// The base class for all save components. Contains functions that are useful for
    /// working with the "IComponentSaver" interface.
    /// </summary>
    [RequireComponent(typeof(GuidComponent))]
    public class BaseSaveComponent : MonoBehaviour
    {
        protected SceneSaver SaveParent;

        public virtual void ForceInitialize()
        {
        }

        protected SceneSaver FindSaveParent()
        {
            SceneSaver returner = null;

            CellRoot root = gameObject.transform.root.GetComponent<CellRoot>();
            if (root == null)
            {
                // Any exception from the scene lookup is swallowed, so a failed lookup is treated
                // like a missing saver and a new one is created.
                try {
                    returner = WorldManager.instance.GetSceneSaver(this.gameObject.scene);
                }
                catch { }
                if (returner is null)
                {
                    returner = WorldManager.instance.AddSceneSaver(this.gameObject.scene);
                }
            }
            else
            {
                // Objects under a CellRoot are keyed by the root's id rather than by scene, and a
                // new saver is built from the root's cell and GameObject.
                returner = WorldManager.instance.GetSceneSaver(root.id);
                if (returner is null)
                {
                    returner = WorldManager.instance.AddSceneSaver(root.cell, root.gameObject);
                }

            }

            return returner;
        }

        public virtual ObjectSave Save(SaveReason reason)
        {
            return null;
        }

        public virtual void Load(ObjectSave objectSave, SaveReason reason)
        {
        }

        /// <summary>
        /// Default cost for base components; subclasses return their own value.
        /// </summary>
        public virtual float GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0.1f;
        }

        protected List<ComponentState> SaveComponents(SaveReason reason)
        {
            List<ComponentState> saveData = new();
            
            MonoBehaviour[] behaviours = GetComponents<MonoBehaviour>();

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour is IComponentSaver)
                {
                    // A component can opt out for this save by returning null, and its state is
                    // then skipped.
                    ComponentState state = (behaviour as IComponentSaver).SaveState(reason);
                    if (state != null)
                    {
                        // The id is the full type name, for example "Garrato.MovingPlatform",
                        // which is what LoadComponents compares against.
                        state.id = behaviour.GetType().ToString();
                        saveData.Add(state);
                    }
                }
            }

            return saveData;
        }

        protected void LoadComponents(List<ComponentState> componentData, SaveReason reason)
        {
            MonoBehaviour[] behaviours = GetComponents<MonoBehaviour>();
            

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour is IComponentSaver)
                {
                    IComponentSaver saver = (IComponentSaver)behaviour;
                    // For each saver component, the first non-null state whose id equals its type
                    // name is applied, and components with no matching state are left as they are.
                    foreach(ComponentState state in componentData)
                    {
                        if (state != null && state.id == behaviour.GetType().ToString())
                        {
                            saver.LoadState(state, reason);
                            // Only one state is applied per component, so components of the same
                            // type on one object all read the first state with that id.
                            break;
                        }
                    }

                    
                }
            }
        }
    }
}
