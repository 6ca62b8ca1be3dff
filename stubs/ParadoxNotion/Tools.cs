// Stand-in for ParadoxNotion's runtime helpers: compare/operation enums and tools, string and reflection utilities, MonoManager.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ParadoxNotion
{
    public enum CompareMethod { EqualTo, GreaterThan, LessThan, GreaterOrEqualTo, LessOrEqualTo, NotEqualTo }

    public enum OperationMethod { Set, Add, Subtract, Multiply, Divide }

    public static class OperationTools
    {
        public static string GetOperationString(OperationMethod om)
        {
            switch (om)
            {
                case OperationMethod.Set: return " = ";
                case OperationMethod.Add: return " += ";
                case OperationMethod.Subtract: return " -= ";
                case OperationMethod.Multiply: return " *= ";
                case OperationMethod.Divide: return " /= ";
            }
            return string.Empty;
        }

        public static string GetCompareString(CompareMethod cm)
        {
            switch (cm)
            {
                case CompareMethod.EqualTo: return " == ";
                case CompareMethod.GreaterThan: return " > ";
                case CompareMethod.LessThan: return " < ";
                case CompareMethod.GreaterOrEqualTo: return " >= ";
                case CompareMethod.LessOrEqualTo: return " <= ";
                case CompareMethod.NotEqualTo: return " != ";
            }
            return string.Empty;
        }

        public static bool Operate(bool a, bool b, OperationMethod om)
        {
            if (om == OperationMethod.Set) { return b; }
            if (om == OperationMethod.Add) { return a || b; }
            if (om == OperationMethod.Multiply) { return a && b; }
            return a;
        }

        public static int Operate(int a, int b, OperationMethod om)
        {
            switch (om)
            {
                case OperationMethod.Set: return b;
                case OperationMethod.Add: return a + b;
                case OperationMethod.Subtract: return a - b;
                case OperationMethod.Multiply: return a * b;
                case OperationMethod.Divide: return b != 0 ? a / b : a;
            }
            return a;
        }

        public static float Operate(float a, float b, OperationMethod om, float delta = 1f)
        {
            switch (om)
            {
                case OperationMethod.Set: return b;
                case OperationMethod.Add: return a + b * delta;
                case OperationMethod.Subtract: return a - b * delta;
                case OperationMethod.Multiply: return a * (b * delta);
                case OperationMethod.Divide: return b != 0 ? a / (b * delta) : a;
            }
            return a;
        }


        public static bool Compare(int a, int b, CompareMethod cm)
        {
            switch (cm)
            {
                case CompareMethod.EqualTo: return a == b;
                case CompareMethod.GreaterThan: return a > b;
                case CompareMethod.LessThan: return a < b;
                case CompareMethod.GreaterOrEqualTo: return a >= b;
                case CompareMethod.LessOrEqualTo: return a <= b;
                case CompareMethod.NotEqualTo: return a != b;
            }
            return true;
        }

        /// Equality tests treat values closer than floatingPoint as equal.
        public static bool Compare(float a, float b, CompareMethod cm, float floatingPoint = 0f)
        {
            bool equal = Math.Abs(a - b) <= floatingPoint;
            switch (cm)
            {
                case CompareMethod.EqualTo: return equal;
                case CompareMethod.GreaterThan: return a > b;
                case CompareMethod.LessThan: return a < b;
                case CompareMethod.GreaterOrEqualTo: return a > b || equal;
                case CompareMethod.LessOrEqualTo: return a < b || equal;
                case CompareMethod.NotEqualTo: return !equal;
            }
            return true;
        }
    }

    public static class StringUtils
    {
        /// Replaces each span from startChar to the next endChar (delimiters included) with
        /// process applied to the text between them; an unclosed span is left as it is.
        public static string ReplaceWithin(this string text, char startChar, char endChar, Func<string, string> process)
        {
            if (text == null) { return null; }
            var sb = new System.Text.StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                int start = text.IndexOf(startChar, i);
                if (start < 0) { break; }
                int end = text.IndexOf(endChar, start + 1);
                if (end < 0) { break; }
                sb.Append(text, i, start - i);
                sb.Append(process(text.Substring(start + 1, end - start - 1)));
                i = end + 1;
            }
            sb.Append(text, i, text.Length - i);
            return sb.ToString();
        }

        public static string CapitalizeFirst(this string s)
        {
            if (string.IsNullOrEmpty(s)) { return s; }
            return char.ToUpper(s[0]) + s.Substring(1);
        }

        public static string SplitCamelCase(this string s)
        {
            if (string.IsNullOrEmpty(s)) { return s; }
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1])) { sb.Append(' '); }
                sb.Append(i == 0 ? char.ToUpper(s[i]) : s[i]);
            }
            return sb.ToString();
        }
    }

    public static class ReflectionTools
    {
        /// The first class or interface constraint of a generic parameter, or typeof(object).
        public static Type GetFirstGenericParameterConstraintType(Type type)
        {
            if (type == null || !type.IsGenericParameter) { return type; }
            var constraints = type.GetGenericParameterConstraints();
            return constraints.Length > 0 ? constraints[0] : typeof(object);
        }

        public static string FriendlyName(this Type type)
        {
            if (type == null) { return "NULL"; }
            // This stub returns Type.Name as it is, so float gives "Single" and int gives "Int32";
            // ParadoxNotion's FriendlyName uses C# aliases such as float and int.
            if (!type.IsGenericType) { return type.Name; }
            var name = type.Name.Substring(0, type.Name.IndexOf('`'));
            return name + "<" + string.Join(", ", type.GetGenericArguments().Select(t => t.FriendlyName())) + ">";
        }

        public static bool RTIsSubclassOf(this Type type, Type other) { return type != null && type.IsSubclassOf(other); }
        public static bool RTIsAssignableFrom(this Type type, Type other) { return type != null && type.IsAssignableFrom(other); }
    }
}

namespace ParadoxNotion.Services
{
    /// Ticks registered callbacks from a hidden MonoBehaviour.
    public class MonoManager : MonoBehaviour
    {
        private static MonoManager _current;
        public event Action onUpdate;
        public event Action onLateUpdate;
        public event Action onFixedUpdate;

        public static MonoManager current
        {
            get
            {
                if (_current == null)
                {
                    // This stub creates a plain GameObject with no hide flags and no
                    // DontDestroyOnLoad call, so the object shows in the hierarchy and a scene
                    // load destroys it, after which the next access builds a new one without the
                    // old callbacks; NodeCanvas's MonoManager persists across scene loads.
                    var go = new GameObject("_MonoManager");
                    _current = go.AddComponent<MonoManager>();
                }
                return _current;
            }
        }

        protected void Update() { onUpdate?.Invoke(); }
        protected void LateUpdate() { onLateUpdate?.Invoke(); }
        protected void FixedUpdate() { onFixedUpdate?.Invoke(); }
    }
}
