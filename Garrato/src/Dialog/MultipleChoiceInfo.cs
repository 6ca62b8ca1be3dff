/*
 * Bundles a list of option statements with an OnSelect callback taking an int; both are stored as
 * given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Dialog
{
    public class MultipleChoiceInfo
    {
        public List<Statement> options;
        public Action<int> OnSelect;

        public MultipleChoiceInfo(List<Statement> options, Action<int> OnSelect)
        {
            this.options = options;
            this.OnSelect = OnSelect;
        }
    }
}
