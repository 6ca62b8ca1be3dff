// Stand-in for ParadoxNotion's design and serialization attributes (editor hints, no behaviour).
using System;

namespace ParadoxNotion.Design
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class CategoryAttribute : Attribute
    {
        public readonly string category;
        public CategoryAttribute(string category) { this.category = category; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class NameAttribute : Attribute
    {
        public readonly string name;
        public readonly int priority;
        public NameAttribute(string name, int order = 0) { this.name = name; this.priority = order; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionAttribute : Attribute
    {
        public readonly string description;
        public DescriptionAttribute(string description) { this.description = description; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class IconAttribute : Attribute
    {
        public readonly string iconName;
        public readonly bool fixedColor;
        public readonly string runtimeIconTypeCallback;
        public readonly Type fromType;
        public IconAttribute(string iconName = "", bool fixedColor = false, string runtimeIconTypeCallback = "") { this.iconName = iconName; this.fixedColor = fixedColor; this.runtimeIconTypeCallback = runtimeIconTypeCallback; }
        public IconAttribute(Type fromType) { this.fromType = fromType; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ColorAttribute : Attribute
    {
        public readonly string hexColor;
        public ColorAttribute(string hexColor) { this.hexColor = hexColor; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ContextDefinedInputsAttribute : Attribute
    {
        public readonly Type[] types;
        public ContextDefinedInputsAttribute(params Type[] types) { this.types = types; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ContextDefinedOutputsAttribute : Attribute
    {
        public readonly Type[] types;
        public ContextDefinedOutputsAttribute(params Type[] types) { this.types = types; }
    }

    [AttributeUsage(AttributeTargets.All)] public class DoNotListAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class HasRefreshButtonAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExposeAsDefinitionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ProtectedSingletonAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class ExposeFieldAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class RequiredFieldAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class BlackboardOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class DelayedFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class ExecutionPriorityAttribute : Attribute
    {
        public readonly int priority;
        public ExecutionPriorityAttribute(int priority) { this.priority = priority; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SliderFieldAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;
        public SliderFieldAttribute(float min, float max) { this.min = min; this.max = max; }
        public SliderFieldAttribute(int min, int max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaFieldAttribute : Attribute
    {
        public readonly int numberOfLines;
        public TextAreaFieldAttribute(int numberOfLines = 3) { this.numberOfLines = numberOfLines; }
    }

    /// Shows the field only while the named field's value (as int) equals checkValue.
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public readonly string fieldName;
        public readonly int checkValue;
        public ShowIfAttribute(string fieldName, int checkValue = 1) { this.fieldName = fieldName; this.checkValue = checkValue; }
    }

    /// Base of custom field drawers.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public abstract class DrawerAttribute : Attribute
    {
        public virtual int priority { get { return int.MaxValue; } }
        public virtual bool isDecorator { get { return false; } }
    }

    public interface IEditorMenuCallbackReceiver { }
}

namespace ParadoxNotion.Serialization
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DeserializeFromAttribute : Attribute
    {
        public readonly string[] previousTypeFullNames;
        public DeserializeFromAttribute(params string[] previousTypeFullNames) { this.previousTypeFullNames = previousTypeFullNames; }
    }
}

namespace ParadoxNotion.Serialization.FullSerializer
{
    /// Saves the member under another key.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsSerializeAsAttribute : Attribute
    {
        public readonly string Name;
        public fsSerializeAsAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsIgnoreAttribute : Attribute { }
}
