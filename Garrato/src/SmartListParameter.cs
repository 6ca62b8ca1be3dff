/*
 * Exposes a SmartList as a named parameter of a ParameterizedObject, linked to the parameter of
 * the same name on the owner's parent. Through that link the list can inherit the parent's entries
 * and extend them. Init must run first, because it wires the list's parent lookup and set flag to
 * this parameter. Get uses this level's own list when the parameter is set or has no parent, and
 * otherwise returns the parent parameter's result.
 */
using NodeCanvas.Framework;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class SmartListParameter<T> : Parameter
    {
        public SmartList<T> SmartList
        {
            get
            {
                return smartList;
            }
        }

        [OdinSerialize]
        private SmartList<T> smartList = new SmartList<T>();
        private List<T> cachedValue = null;

        private bool setCachedParentValue = false;

        public override void Init(string name, ParameterizedObject owner)
        {
            base.Init(name, owner);
            // Clears the cached parent result so that the next Get looks it up again.
            setCachedParentValue = false;

            // Replaces a missing list so that Init and every later call always have an instance.
            if (smartList == null)
                smartList = new SmartList<T>();

            smartList.Init(GetParentSmartList, GetIsSet, SetIsSet);
        }

        public override Type GetValueType()
        {
            return typeof(List<T>);
        }

        public List<T> Get()
        {
            if (isSet || owner?.parent == null)
                return smartList.Get();
            else
            {
                // Outside the editor, the parent's list is fetched once and then reused; in the
                // editor it is looked up on every call. If the parent has no matching parameter,
                // the result is an empty list.
                if (!setCachedParentValue)
                {
                    SmartListParameter<T> parameter = owner.parent.GetValue(name) as SmartListParameter<T>;
                    if (parameter == null)
                    {
                        cachedValue = new List<T>();
                    }
                    else
                        cachedValue = parameter.Get();

                    if (Application.isEditor == false)
                        setCachedParentValue = true;
                }
                return cachedValue;
            }
        }

        public void Set(List<T> value)
        {
            // Values cannot be set on asset owners; this logs an error and leaves the list
            // unchanged.
            if (owner.isAsset)
            {
                Debug.LogError("Cannot set value for parameterized asset");
                return;
            }

            smartList.Set(value);
        }

        public override object SaveState()
        {
            return smartList.SaveState();
        }

        public override void LoadState(object value)
        {
            // Loading marks the parameter as set, so Get then reads this level's own list instead
            // of the parent's.
            isSet = true;
            smartList.LoadState(value);
        }

        private void SetIsSet(bool isSet)
        {
            this.isSet = isSet;
        }

        private bool GetIsSet()
        {
            return isSet;
        }

        /// <summary>
        /// Returns the same-named list from the parent, or null, which the SmartList treats as
        /// having nothing to inherit.
        /// </summary>
        private SmartList<T> GetParentSmartList()
        {
            if (owner.parent == null)
                return null;

            SmartListParameter<T> parameter = owner.parent.GetValue(name) as SmartListParameter<T>;
            if (parameter == null)
                return null;

            return parameter.SmartList;
        }
    }
}
