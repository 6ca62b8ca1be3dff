/*
 * Pairs one statement with an OnComplete callback; the constructor stores both references as
 * given.
 */
using System;
using UnityEngine;

namespace Garrato.Dialog
{
    public class StatementInfo
    {
        public Statement statement;
        public Action OnComplete;

        public StatementInfo(Statement statement, Action OnComplete)
        {
            this.statement = statement;
            this.OnComplete = OnComplete;
        }
    }
}
