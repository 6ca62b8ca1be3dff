/*
 * Static helpers that test list membership in one of several modes and produce matching editor
 * labels. Null elements in the first list are ignored by the two-list check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato.Dialog.Nodes
{
    public class ListCompareMethodUtility
    {
        public enum ListCompareMethod
        {
            containsAny,
            containsAll,
            notContainsAny,
            notContainsAll
        }

        public enum SingleListCompareMethod
        {
            contains,
            notContains
        }

        public static bool Check<T>(List<T> a, T b, SingleListCompareMethod method)
        {
            if (a.Contains(b))
            {
                return method == SingleListCompareMethod.contains;
            }
            return method == SingleListCompareMethod.notContains;
        }

        public static string GetText<T>(List<T> items, Func<int, string> getText, SingleListCompareMethod method)
        {
            // An empty list or a null first item yields null rather than a label; `getText` is
            // only ever called with index 0.
            if(items.Count == 0 || items[0] == null)
            {
                return null;
            }

            if(items.Count == 1)
            {
                string text = method == SingleListCompareMethod.contains ? "Is " : "Is Not ";
                return text + getText(0);
            }
            return method == SingleListCompareMethod.contains ? "Contains Multiple" : "Does Not Contain Multiple";
        }

        public static string GetTitle(ListCompareMethod method)
        {
            if (method == ListCompareMethod.containsAll)
            {
                return "Contains all";
            }
            if (method == ListCompareMethod.containsAny)
            {
                return "Contains any";
            }
            if (method == ListCompareMethod.notContainsAll)
            {
                return "NOT contains all";
            }
            return "NOT contains any";
        }

        public static bool Check<T>(List<T> a, List<T> b, ListCompareMethod method)
        {
            if (method == ListCompareMethod.containsAll || method == ListCompareMethod.notContainsAll)
            {
                // Stops at the first non-null element of `a` missing from `b`. For example,
                // `a`=[x,y] and `b`=[x] fails `containsAll` and passes `notContainsAll`. An empty
                // `a` passes `containsAll`.
                for (int i = 0; i < a.Count; i++)
                {
                    if (a[i] != null && !b.Contains(a[i]))
                    {
                        return method == ListCompareMethod.notContainsAll;
                    }
                }
                return method == ListCompareMethod.containsAll;
            }

            if (method == ListCompareMethod.containsAny || method == ListCompareMethod.notContainsAny)
            {
                // Stops at the first non-null element of `a` found in `b`. With `a`=[x,y] and
                // `b`=[x], `containsAny` passes. An empty `a` fails `containsAny` and passes
                // `notContainsAny`.
                for (int i = 0; i < a.Count; i++)
                {
                    if (a[i] != null && b.Contains(a[i]))
                    {
                        return method == ListCompareMethod.containsAny;
                    }
                }
                return method == ListCompareMethod.notContainsAny;
            }

            // Reached only for method values outside the four named ones.
            return true;
        }
    }
}
