using System;
using System.Collections.Generic;

namespace Garrato
{
    /// <summary>
    /// A stack of modifiers that a value is routed through: RunStack hands the value to each
    /// registered mod in turn, each getting what the one before returned. A mod registered with
    /// index -1 (or past the end) runs last; any other index inserts it at that place.
    /// </summary>
    public class EventStack<T>
    {
        private readonly List<Func<T, T>> mods = new List<Func<T, T>>();

        public void RegisterMod(Func<T, T> mod, int index = -1)
        {
            EventStackMods.Insert(mods, mod, index);
        }

        public void UnregisterMod(Func<T, T> mod)
        {
            mods.Remove(mod);
        }

        public T RunStack(T value = default)
        {
            foreach (Func<T, T> mod in mods.ToArray())
            {
                value = mod(value);
            }
            return value;
        }
    }

    /// <summary>
    /// An EventStack whose mods also see an argument that describes the value.
    /// </summary>
    public class EventStack<T, T1>
    {
        private readonly List<Func<T, T1, T>> mods = new List<Func<T, T1, T>>();

        public void RegisterMod(Func<T, T1, T> mod, int index = -1)
        {
            EventStackMods.Insert(mods, mod, index);
        }

        public void UnregisterMod(Func<T, T1, T> mod)
        {
            mods.Remove(mod);
        }

        public T RunStack(T value, T1 arg1)
        {
            foreach (Func<T, T1, T> mod in mods.ToArray())
            {
                value = mod(value, arg1);
            }
            return value;
        }
    }

    /// <summary>
    /// An EventStack whose mods also see two arguments that describe the value.
    /// </summary>
    public class EventStack<T, T1, T2>
    {
        private readonly List<Func<T, T1, T2, T>> mods = new List<Func<T, T1, T2, T>>();

        public void RegisterMod(Func<T, T1, T2, T> mod, int index = -1)
        {
            EventStackMods.Insert(mods, mod, index);
        }

        public void UnregisterMod(Func<T, T1, T2, T> mod)
        {
            mods.Remove(mod);
        }

        public T RunStack(T value, T1 arg1, T2 arg2)
        {
            foreach (Func<T, T1, T2, T> mod in mods.ToArray())
            {
                value = mod(value, arg1, arg2);
            }
            return value;
        }
    }

    internal static class EventStackMods
    {
        public static void Insert<TMod>(List<TMod> mods, TMod mod, int index)
        {
            if (index < 0 || index >= mods.Count)
            {
                mods.Add(mod);
            }
            else
            {
                mods.Insert(index, mod);
            }
        }
    }
}
