/*
 * Forwards each variable added to a NodeCanvas blackboard to a caller-supplied callback, passing
 * the blackboard along with the new variable.
 */
using Garrato.Questing;
using NodeCanvas.Framework;
using System;
using UnityEngine;

namespace Garrato.Dialog
{
    public class BlackboardListener
    {
        private IBlackboard blackboard;

        private Action<Variable, IBlackboard> OnBlackboardChange;

        /// <summary>
        /// Start must run before Stop, because Stop unsubscribes through the stored blackboard.
        /// Calling Start twice without Stop adds the handler twice, so each added variable is
        /// reported twice.
        /// </summary>
        public void Start(IBlackboard blackboard, Action<Variable, IBlackboard> OnBlackboardChange)
        {
            this.blackboard = blackboard;
            this.OnBlackboardChange = OnBlackboardChange;

            blackboard.onVariableAdded += OnValueAdd;
        }

        public void Stop()
        {
            blackboard.onVariableAdded -= OnValueAdd;
        }

        private void OnValueAdd(Variable variable)
        {
            OnBlackboardChange?.Invoke(variable, blackboard);
        }

        private void OnValueChanged(string id, object value)
        {
            OnBlackboardChange?.Invoke(blackboard.GetVariable(id), blackboard);
        }
    }
}
