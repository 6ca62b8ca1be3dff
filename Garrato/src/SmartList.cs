/*
 * A list that layers its own entries on top of a chain of parent lists. Each item carries an id
 * and a depth: 0 for the list's own entries, plus one for each step up the chain. A level hides an
 * inherited item by recording that item's id and depth in the two removed lists. Init must supply
 * the parent and set-flag delegates before Set or the merged Get can work. A Set made during play
 * overrides the merge, and Get then returns the raw values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class SmartList<T>
    {
        /// <summary>
        /// An item paired with its id and its depth, counted in steps from the list that reads it.
        /// </summary>
        public struct ItemValue<K>
        {
            public K value;
            [HideInInspector]
            public int parent;
            [HideInInspector]
            public int id;
        }

        [SerializeField]
        private List<T> values = new List<T>();

        /// <summary>
        /// Matched to values by index.
        /// </summary>
        [SerializeField]
        private List<int> valueIds = new List<int>();

        /// <summary>
        /// Not serialized, so an override made during play is never saved with the object.
        /// </summary>
        private bool overriden;

        /// <summary>
        /// Entry i of this list and entry i of removedParentIds form one (depth, id) pair;
        /// IsParentRemoved indexes both lists with the same i.
        /// </summary>
        [SerializeField]
        public List<int> removedParentParents = new List<int>();

        [SerializeField]
        public List<int> removedParentIds = new List<int>();

        [SerializeField]
        public int idCount = 0;

        private List<T> cachedValue = null;

        private Func<SmartList<T>> getParentValue;
        private Func<bool> getIsSet;
        private Action<bool> setIsSet;

        public void Init(Func<SmartList<T>> GetParentValue, Func<bool> GetIsSet, Action<bool> SetIsSet)
        {
            cachedValue = null;

            getParentValue = GetParentValue;
            getIsSet = GetIsSet;
            setIsSet = SetIsSet;
        }

        /// <summary>
        /// Linear search over the pairs; when either list is null, nothing counts as removed.
        /// </summary>
        public bool IsParentRemoved(int id, int parent)
        {
            if (removedParentParents == null)
                return false;

            if (removedParentIds == null)
                return false;

            for (int i = 0; i < removedParentIds.Count; i++)
            {
                if (removedParentIds[i] == id && removedParentParents[i] == parent)
                    return true;
            }

            return false;
        }

        public List<ItemValue<T>> GetSelfItemValues()
        {
            // Own entries count only once the owner reports the list as set, so an unset level
            // passes on inherited items and adds nothing of its own.
            if (getIsSet == null)
                return new List<ItemValue<T>>();

            if (getIsSet() == false)
                return new List<ItemValue<T>>();

            if (values == null)
                return new List<ItemValue<T>>();

            List<ItemValue<T>> items = new List<ItemValue<T>>();
            for (int i = 0; i < values.Count; i++)
            {
                // Stops at the shorter of values and valueIds, so values without an id are left
                // out.
                if (i >= values.Count || i >= valueIds.Count)
                    break;

                items.Add(new ItemValue<T> { value = values[i], id = valueIds[i], parent = 0 });
            }

            return items;
        }

        public List<ItemValue<T>> GetDirectParentItemValues()
        {
            if (getParentValue != null && getParentValue() != null)
            {
                // Depths are raised by one so they are relative to this list, but this list's own
                // removals are not applied, so hidden items still appear in this result.
                List<ItemValue<T>> parent = getParentValue().GetFilteredItemValues();
                for (int i = 0; i < parent.Count; i++)
                {
                    parent[i] = new ItemValue<T>
                    {
                        id = parent[i].id,
                        parent = parent[i].parent + 1,
                        value = parent[i].value
                    };
                }
                return parent;
            }

            return new List<ItemValue<T>>();
        }

        protected List<ItemValue<T>> GetFilteredItemValues()
        {
            List<ItemValue<T>> items = new List<ItemValue<T>>();

            if (getParentValue != null)
            {
                SmartList<T> smartListParent = getParentValue();
                // A missing parent is replaced by an uninitialized list, which yields no items
                // because its getIsSet delegate is null.
                if (smartListParent == null)
                {
                    smartListParent = new SmartList<T>();
                }

                List<ItemValue<T>> parent = smartListParent.GetFilteredItemValues();
                foreach (ItemValue<T> value in parent)
                {
                    // A grandparent item with id 7 arrives from the parent at depth 1 and becomes
                    // depth 2 here. It is dropped if removedParentIds holds 7 at an index where
                    // removedParentParents holds 2.
                    if (IsParentRemoved(value.id, value.parent + 1) == false)
                    {
                        items.Add(new ItemValue<T>
                        {
                            id = value.id,
                            parent = value.parent + 1,
                            value = value.value
                        });
                    }
                }
            }

            // Own items are appended after the inherited ones, so inherited entries come first.
            items.AddRange(GetSelfItemValues());

            return items;
        }

        protected List<T> GetValues()
        {
            List<T> values = new List<T>();
            foreach (ItemValue<T> itemValue in GetFilteredItemValues())
            {
                values.Add(itemValue.value);
            }

            return values;
        }

        public virtual void Set(List<T> value)
        {
            // Both branches mark the owner as set and store the given list reference as is; only
            // play mode sets the override.
            if (Application.isPlaying)
            {
                setIsSet(true);
                overriden = true;
                this.values = value;
            }
            else
            {
                setIsSet(true);
                overriden = false;
                this.values = value;
            }
        }

        public virtual List<T> Get(bool cache = false)
        {
            if (overriden)
            {
                if (values == null)
                    return new List<T>();
                return values;
            }

            // With cache true, an earlier result is reused even if a parent has changed since; a
            // call with cache false rebuilds the list and refreshes the cache.
            if (cachedValue != null && cache == true)
                return cachedValue;
            cachedValue = GetValues();

            return cachedValue;
        }

        public virtual void Reset()
        {
            overriden = false;
        }

        public object SaveState()
        {
            // Saves a freshly built merged list, not the cached one.
            return Get(false);
        }

        public void LoadState(object value)
        {
        }
    }
}
