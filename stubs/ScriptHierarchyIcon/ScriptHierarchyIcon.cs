// Stand-in for the editor hierarchy-icon plugin: the [ScriptHierarchyIcon] attribute, which only marks a component class.
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class ScriptHierarchyIconAttribute : Attribute
{
}
