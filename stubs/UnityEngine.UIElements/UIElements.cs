// Stand-in for UnityEngine.UIElements: the game uses only HelpBoxMessageType; a minimal VisualElement tree is here too.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum HelpBoxMessageType { None = 0, Info = 1, Warning = 2, Error = 3 }

    /// <summary>A node of a UI Toolkit tree: a name and child elements.</summary>
    public class VisualElement
    {
        readonly List<VisualElement> m_Children = new List<VisualElement>();
        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public int childCount { get { return m_Children.Count; } }
        public IEnumerable<VisualElement> Children() { return m_Children; }
        public VisualElement this[int index] { get { return m_Children[index]; } }
        public void Add(VisualElement child) { if (child == null) return; if (child.parent != null) child.parent.Remove(child); child.parent = this; m_Children.Add(child); }
        public void Remove(VisualElement child) { if (m_Children.Remove(child)) child.parent = null; }
        public void Clear() { foreach (var c in m_Children) c.parent = null; m_Children.Clear(); }
    }
}
