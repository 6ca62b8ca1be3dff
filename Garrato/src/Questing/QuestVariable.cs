/*
 * Quest variable that holds an internal ID, a display ID, a runtime Type and a default value. A
 * static helper maps the QuestVariableType enum to the CLR type stored in type.
 */
using System;
using Garrato.RecordSystem;
using UnityEngine;

namespace Garrato.Questing
{
    [Serializable]
    public class QuestVariable
    {
        public enum QuestVariableType
        {
            Bool,
            Integer,
            Float,
            String,
            Record,
            Custom
        }

        public int internalID;
        public string friendlyID;
        public Type type;
        public object defaultValue;

        /// <summary>
        /// Custom maps to object, and any value outside the six enum members falls through to null.
        /// </summary>
        public static Type GetTypeFromQuestVarType(QuestVariableType type)
        {
            if (type == QuestVariableType.Bool)
            {
                return typeof(bool);
            }
            else if (type == QuestVariableType.Integer)
            {
                return typeof(int);
            }
            else if (type == QuestVariableType.Float)
            {
                return typeof(float);
            }
            else if (type == QuestVariableType.String)
            {
                return typeof(string);
            }
            else if (type == QuestVariableType.Record)
            {
                return typeof(RecordReference);
            }
            else if (type == QuestVariableType.Custom)
            {
                return typeof(object);
            }

            return null;
        }

        /// <summary>
        /// The constructor leaves friendlyID and defaultValue unset, so they must be assigned
        /// separately.
        /// </summary>
        public QuestVariable(int internalID, Type type)
        {
            this.internalID = internalID;
            this.type = type;
        }
    }
}
