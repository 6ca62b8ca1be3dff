/*
 * Objects whose Parameter fields inherit from a parent chain. A child is a clone of its parent
 * with every parameter cleared, so reads fall through to the nearest ancestor that has a value
 * set. Fields are found by reflection, and Init creates any missing Parameter instance and binds
 * it to its field name and owner. Saving records only parameters that are set, plus a parent
 * reference. That reference is a lookup-table ID when the parent is in BuiltLookupTable, otherwise
 * a nested state, and loading resolves it the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using Garrato.Reflection;

namespace Garrato
{
    public class ParameterizedObject : SerializedScriptableObject, IInitializedScriptableObject
    {
        public ParameterizedObject parent;
        public bool isAsset;
        /// <summary>
        /// Lets Init(false) skip objects that are already bound. It is reset by OnDisable and
        /// ClearParameters.
        /// </summary>
        private bool initiated;

        static readonly Unity.Profiling.ProfilerMarker instantiateMarker = new Unity.Profiling.ProfilerMarker("Paramterized Object Instantiate");

        /// <summary>
        /// Carries the list of visited objects up the chain. For A → B → A, A adds itself, B adds
        /// itself, then B's parent A is found in the list, so the result is true.
        /// </summary>
        public bool DetectInfiniteParentChain(List<ParameterizedObject> objects = null)
        {
            if (parent == null) return false;

            if (objects == null) objects = new List<ParameterizedObject>();
            objects.Add(this);

            if (objects.Contains(parent)) return true;

            return parent.DetectInfiniteParentChain(objects);
        }

        public bool HasParentInChain(ParameterizedObject parent)
        {
            if (this.parent == null) return false;

            if (this.parent == parent) return true;

            // Only in the editor, and at every level of the walk, the chain is checked for a cycle
            // first, so a loop ends with an error instead of endless recursion.
            if (Application.isEditor && DetectInfiniteParentChain())
            {
                Debug.LogError("Detected infinite Parent Chain in object " + name + "! This should never happen");
                return false;
            }

            return this.parent.HasParentInChain(parent);
        }

        public static ParameterizedObject CreateInstanceFromState(ParameterizedObjectState saveData, ParameterizedObject parent = null)
        {
            // An explicit parent wins. Otherwise the parent is resolved from the state, which may
            // itself build a parent instance from a nested state.
            var realParent = parent ? parent : GetParentFromState(saveData);
            if (realParent == null)
            {
                Debug.LogWarning("Could not create character instance for " + saveData.type + " due to missing parent reference");
                return null;
            }

            var created = CreateChildInstance(realParent);
            created.Load(saveData);
            return created;
        }

        public static ParameterizedObject CreateChildInstance(ParameterizedObject parent)
        {
            // Instantiate copies the parent's current values. ClearParameters then unsets them, so
            // the clone holds only overrides and reads the rest through GetValue.
            var instance = Instantiate(parent);
            instance.ClearParameters();
            instance.parent = parent;
            instance.isAsset = false;
            return instance;
        }

        public void OnEnable()
        {
            Init(true);
        }

        public void InitThroughParents()
        {
            Init(false);
            // Init(false) leaves objects that are already initiated alone, so walking the whole
            // chain binds only the uninitialized ancestors.
            if (parent != null) parent.InitThroughParents();
        }

        public void OnDisable()
        {
            initiated = false;
        }

        void IInitializedScriptableObject.Initialize()
        {
            Init(true);
        }

        public void Init(bool force = false)
        {
            if (initiated && !force) return;

            foreach (var f in ReflectionCache.GetFields(GetType()))
            {
                var parameter = f.GetValue(this) as Parameter;
                if (parameter != null)
                {
                    parameter.Init(f.Name, this);
                }
                else if (typeof(Parameter).IsAssignableFrom(f.FieldType))
                {
                    // Fields typed as Parameter but holding null get a new instance from the
                    // parameterless constructor before being bound.
                    f.SetValue(this, Activator.CreateInstance(f.FieldType));
                    (f.GetValue(this) as Parameter).Init(f.Name, this);
                }
            }
            initiated = true;
        }

        public void ClearParameters()
        {
            initiated = false;
            foreach (var f in ReflectionCache.GetFields(GetType()))
            {
                var parameter = f.GetValue(this) as Parameter;
                if (parameter != null)
                {
                    parameter.ClearValue();
                }
            }
        }

        /// <summary>
        /// Returns the Parameter object itself, not its inner value, from the first object up the
        /// chain where it is set, or null if no object sets it. The name must match a field on this
        /// type.
        /// </summary>
        public object GetValue(string name)
        {
            var parameter = (Parameter)ReflectionCache.GetField(GetType(), name).GetValue(this);
            if (parameter.IsSet) return parameter;
            if (parent == null) return null;
            return parent.GetValue(name);
        }

        public virtual ParameterizedObjectState Save()
        {
            var save = new ParameterizedObjectState();

            SaveParameters(save);

            return save;
        }

        public virtual string GetEditorName()
        {
            return name;
        }

        protected ParameterizedObjectState SaveParameters(ParameterizedObjectState save)
        {
            save.type = GetType().ToString();

            save.parameters = new Dictionary<string, object>();
            if (parent != null)
            {
                // Parent reference order: lookup-table ID if the parent is registered there,
                // otherwise the parent's own parameters saved recursively as a nested state. With
                // no lookup table, the parent is left out with a warning.
                if (BuiltLookupTable.Instance == null)
                {
                    Debug.LogWarning("LookupTable instance is not set. This may cause problems.");
                }
                else if (BuiltLookupTable.Instance.IsInTable(parent))
                {
                    save.parentID = BuiltLookupTable.Instance.GetGuid(parent);
                }
                else
                {
                    save.parentObjectState = parent.SaveParameters(new ParameterizedObjectState());
                }
            }

            foreach (var f in ReflectionCache.GetFields(GetType()))
            {
                var parameter = f.GetValue(this) as Parameter;
                if (parameter != null && parameter.IsSet)
                {
                    save.parameters.Add(f.Name, parameter.SaveState());
                }
            }

            // Null instead of an empty dictionary when no parameter is set. Load accepts both.
            if (save.parameters.Count == 0) save.parameters = null;

            return save;
        }

        public void Load(ParameterizedObjectState data, bool overwrite = true)
        {
            if (overwrite)
            {
                // With overwrite, the fields are rebound before loading. Init runs again at the
                // end so any parameter state that was just loaded is bound to this owner.
                Init(true);
            }

            if (BuiltLookupTable.Instance == null)
            {
                Debug.LogError("LookupTable instance is not set. This may cause problems.");
            }

            // An existing parent is kept, so a parent set by CreateChildInstance is not replaced
            // by the one in the state.
            if (parent == null) parent = GetParentFromState(data);

            if (data.parameters != null)
            {
                foreach (var para in data.parameters)
                {
                    var field = (Parameter)ReflectionCache.GetField(GetType(), para.Key).GetValue(this);
                    field.LoadState(para.Value);
                }
            }

            Init(true);
        }

        public static ParameterizedObject GetParentFromState(ParameterizedObjectState data)
        {
            ParameterizedObject parent = null;

            if (BuiltLookupTable.Instance == null)
            {
                Debug.LogError("LookupTable instance is not set. This may cause problems.");
            }

            // Resolution priority: direct object reference, then lookup-table ID, then nested
            // state. Only the first one present is used.
            if (data.parentObject != null)
            {
                parent = data.parentObject;
            }
            else if (!string.IsNullOrEmpty(data.parentID))
            {
                var parentObject = BuiltLookupTable.Instance.GetValue(data.parentID);
                if (parentObject != null) parent = (ParameterizedObject)parentObject;
            }
            else if (data.parentObjectState != null)
            {
                // Rebuilds the parent as a new child instance of its own resolved parent. This can
                // recurse up several levels of nested states.
                parent = CreateInstanceFromState(data.parentObjectState);
            }
            return parent;
        }
    }

    [Serializable]
    public class ParameterizedObjectState
    {
        public string parentID;
        public ParameterizedObjectState parentObjectState;
        public ParameterizedObject parentObject;
        public string type;
        public string count;

        public Dictionary<string, object> parameters;
    }


}
