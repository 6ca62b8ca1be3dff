// Stand-in for NodeCanvas' GlobalBlackboard: a scene blackboard that graphs and code find by its identifier.
using System.Collections.Generic;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public class GlobalBlackboard : Blackboard
    {
        [SerializeField] private string _identifier;

        private static readonly List<GlobalBlackboard> s_All = new List<GlobalBlackboard>();

        /// The name graphs use to find this blackboard; the object's name when left empty.
        public new string identifier
        {
            get { return string.IsNullOrEmpty(_identifier) ? name : _identifier; }
            set { _identifier = value; }
        }

        public static IReadOnlyList<GlobalBlackboard> allGlobals { get { return s_All; } }

        /// The enabled global blackboard with the given identifier, or null.
        public static GlobalBlackboard Find(string name)
        {
            s_All.RemoveAll(g => g == null);
            return s_All.Find(g => g.identifier == name);
        }

        protected virtual void OnEnable() { if (!s_All.Contains(this)) s_All.Add(this); }
        protected virtual void OnDisable() { s_All.Remove(this); }
    }
}
