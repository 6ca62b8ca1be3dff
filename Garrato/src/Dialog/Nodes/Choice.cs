/*
 * Holds one dialog option: its statement, an optional condition task, a single-use flag and a
 * ChoiceCheck, which EnableCheck reports as active only when enabled and the check is valid.
 */
using System;
using UnityEngine;

using ParadoxNotion;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using FlowCanvas;
using NodeCanvas.Tasks.Conditions;

namespace Garrato.Dialog.Nodes
{
    [Serializable]
    public class Choice
    {
        [NonSerialized]
        public bool isUnfolded = false;
        public bool singleUse;
        public Statement statement;
        public ConditionTask condition;

        public bool enableCheck;
        public bool EnableCheck => enableCheck && choiceCheck.IsValid();
        public ChoiceCheck choiceCheck = new ChoiceCheck();

        public Choice() : base() { }
        public Choice(Statement statement) : base() { this.statement = statement; }
    }
}
