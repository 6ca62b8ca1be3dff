/*
 * Named, serializable parameter values that fall back to an owner's lookup when they are not set
 * locally. Parameter holds the name, the owner and the isSet flag, and offers untyped hooks.
 * Parameter<T> stores the value and resolves Get in order: its own value if set, the stored value
 * when the owner has no parent, and otherwise the value found through the owner's GetValue, cached
 * outside the editor. Init must run after deserialization, because owner is not serialized.
 */
using System;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class Parameter
    {
        [SerializeField]
        protected bool isSet = false;
        [SerializeField]
        protected string name;
        [NonSerialized]
        public ParameterizedObject owner;

        public bool IsSet => isSet;

        public virtual void Init(string name, ParameterizedObject owner)
        {
            this.name = name;
            this.owner = owner;
        }

        /// <summary>
        /// Only clears the flag; the stored value stays and is still returned when the owner has no
        /// parent.
        /// </summary>
        public virtual void ClearValue()
        {
            isSet = false;
        }

        public virtual Type GetValueType()
        {
            return null;
        }

        public virtual object SaveState()
        {
            return null;
        }

        public virtual void LoadState(object value)
        {

        }

        public virtual void WeakSet(object value)
        {

        }

        public virtual object WeakGet()
        {
            return null;
        }
    }

    [Serializable]
    public class Parameter<T> : Parameter
    {
        [SerializeField]
        protected T value;

        /// <summary>
        /// Resolved inherited value, valid only while setCachedValue is true; Init and ClearCache
        /// reset that flag.
        /// </summary>
        private T cachedValue;
        private bool setCachedValue = false;

        protected void ClearCache()
        {
            setCachedValue = false;
        }

        public Parameter()
        {

        }

        public Parameter(T value)
        {
            this.value = value;
        }

        public override void Init(string name, ParameterizedObject owner)
        {
            base.Init(name, owner);
            setCachedValue = false;
        }

        /// <summary>
        /// Refuses writes when the owner is an asset, which also covers the Value setter and
        /// WeakSet. It reads owner, so Init must have run first.
        /// </summary>
        public virtual void Set(T value)
        {
            if (owner.isAsset)
            {
                Debug.LogError("Cannot set value for parameterized object asset");
                return;
            }

            isSet = true;
            this.value = value;
        }

        public override void WeakSet(object value)
        {
            // The cast throws for a value of another type, and for null when T is a value type.
            Set((T)value);
        }

        public virtual T Get()
        {
            if (isSet)
            {
                return value;
            }

            if (owner == null)
            {
                Debug.LogError("Owner value is null for parameter " + name + ", this will cause issues (Value = " + this.value + ")");
                return default(T);
            }

            if (owner.parent == null)
            {
                if (this.value == null)
                {
                    return default(T);
                }

                return value;
            }

            // Example: for "speed" unset on an owner with a parent, the first Get takes what the
            // owner's GetValue returns for "speed" and calls its Get, which can repeat these
            // steps. A result that is null or not a Parameter<T> gives default(T).
            if (setCachedValue == false)
            {
                Parameter<T> parameter = owner.GetValue(name) as Parameter<T>;

                if (parameter == null)
                {
                    cachedValue = default(T);
                }
                else
                {
                    cachedValue = parameter.Get();
                }

                // In the editor the cache is never marked valid, so changes elsewhere show up on
                // the next call.
                if (!UnityEngine.Application.isEditor)
                {
                    setCachedValue = true;
                }
            }

            return cachedValue;
        }

        public override object WeakGet()
        {
            return Get();
        }

        public virtual T Value
        {
            get
            {
                return Get();
            }
            set
            {
                Set(value);
            }
        }

        public override Type GetValueType()
        {
            return typeof(T);
        }

        /// <summary>
        /// Saves the raw value even when isSet is false, while LoadState always marks the parameter
        /// as set and bypasses the asset check in Set.
        /// </summary>
        public override object SaveState()
        {
            return value;
        }

        public override void LoadState(object value)
        {
            isSet = true;
            this.value = (T)value;
        }
    }
}
