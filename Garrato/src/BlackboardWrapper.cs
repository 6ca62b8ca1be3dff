using System;
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.Framework;

namespace Garrato
{
    /// <summary>
    /// A blackboard for characters, objects and graphs, with typed helpers to read and write
    /// variables and to save and restore their values.
    /// </summary>
    public class BlackboardWrapper
    {
        /// <summary>
        /// The saved form of one variable: its type (so the variable can be recreated even when the
        /// value is null) and its value.
        /// </summary>
        [Serializable]
        public class BlackboardValueState
        {
            public Type type;
            public object value;

            public BlackboardValueState()
            {
            }

            public BlackboardValueState(Type type, object value)
            {
                this.type = type;
                this.value = value;
            }
        }

        public IBlackboard blackboard { get; private set; }

        public Dictionary<string, Variable> variables => blackboard.variables;

        /// <summary>
        /// Makes a new, empty blackboard.
        /// </summary>
        public BlackboardWrapper() : this(new BlackboardSource())
        {
        }

        /// <summary>
        /// Wraps an existing blackboard; changes go straight to it.
        /// </summary>
        public BlackboardWrapper(IBlackboard blackboard)
        {
            this.blackboard = blackboard ?? new BlackboardSource();
        }

        public bool ContainsVariable(string name)
        {
            return blackboard.GetVariable(name) != null;
        }

        /// <summary>
        /// True when the variable exists and holds (or can hold) a T.
        /// </summary>
        public bool ContainsVariable<T>(string name)
        {
            return blackboard.GetVariable(name, typeof(T)) != null;
        }

        /// <summary>
        /// The variable's value, or default(T) when it is missing or of another type.
        /// </summary>
        public T GetValue<T>(string name)
        {
            return blackboard.GetVariableValue<T>(name);
        }

        /// <summary>
        /// Sets the variable, adding it as a T when it is missing or cannot hold a T.
        /// </summary>
        public void SetValue<T>(string name, T value)
        {
            Variable variable = blackboard.GetVariable(name);
            if (variable != null && variable.CanConvertFrom(typeof(T)))
            {
                variable.value = value;
                return;
            }

            blackboard.AddVariable(name, typeof(T)).value = value;
        }

        /// <summary>
        /// Sets the variable, adding it with the value's type when it is missing or cannot hold the
        /// value (a null value keeps the existing variable).
        /// </summary>
        public void SetValue(string name, object value)
        {
            blackboard.SetVariableValue(name, value);
        }

        public void RemoveVariable(string name)
        {
            blackboard.RemoveVariable(name);
        }

        public Dictionary<string, BlackboardValueState> SaveState()
        {
            return SaveBlackboardState(blackboard);
        }

        public void LoadState(Dictionary<string, BlackboardValueState> state)
        {
            LoadBlackboardState(state, blackboard);
        }

        /// <summary>
        /// The values of the blackboard's own variables (not its parents'), by name.
        /// </summary>
        public static Dictionary<string, BlackboardValueState> SaveBlackboardState(IBlackboard blackboard)
        {
            var state = new Dictionary<string, BlackboardValueState>();
            if (blackboard == null)
                return state;

            foreach (KeyValuePair<string, Variable> pair in blackboard.variables)
                state[pair.Key] = new BlackboardValueState(pair.Value.varType, pair.Value.value);

            return state;
        }

        /// <summary>
        /// Writes saved values into the blackboard. A variable that is missing, or whose type no
        /// longer fits, is created with the saved type; variables not in the state are left as
        /// they are.
        /// </summary>
        public static void LoadBlackboardState(Dictionary<string, BlackboardValueState> state, IBlackboard blackboard)
        {
            if (state == null || blackboard == null)
                return;

            foreach (KeyValuePair<string, BlackboardValueState> pair in state)
            {
                if (pair.Value == null)
                    continue;

                Type type = pair.Value.type ?? pair.Value.value?.GetType() ?? typeof(object);
                if (blackboard.variables.TryGetValue(pair.Key, out Variable variable) && variable.CanConvertFrom(type))
                {
                    variable.value = pair.Value.value;
                    continue;
                }

                blackboard.AddVariable(pair.Key, type).value = pair.Value.value;
            }
        }

        /// <summary>
        /// Sets every variable of the blackboard back to the default of its type. The variables
        /// themselves are kept, so nodes bound to them stay bound.
        /// </summary>
        public static void ClearBlackboardValues(IBlackboard blackboard)
        {
            if (blackboard == null)
                return;

            foreach (Variable variable in blackboard.variables.Values.ToList())
                variable.value = variable.varType.IsValueType ? Activator.CreateInstance(variable.varType) : null;
        }

        /// <summary>
        /// Writes the values of the source's variables into the target, adding the ones the target
        /// lacks. Target variables the source does not have are left as they are.
        /// </summary>
        public static void CopyBlackboardValues(IBlackboard source, IBlackboard target)
        {
            if (source == null || target == null || source == target)
                return;

            foreach (KeyValuePair<string, Variable> pair in source.variables.ToList())
            {
                if (target.variables.TryGetValue(pair.Key, out Variable variable) && variable.CanConvertFrom(pair.Value.varType))
                {
                    variable.value = pair.Value.value;
                    continue;
                }

                target.AddVariable(pair.Key, pair.Value.varType).value = pair.Value.value;
            }
        }
    }
}
