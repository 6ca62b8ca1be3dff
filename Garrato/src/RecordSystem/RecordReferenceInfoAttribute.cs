/*
 * Describes how a record-reference field learns its type filter and its records to leave out,
 * given the object that owns the field. The filter is either a fixed Type or the name of a public
 * parameterless method or public field on the owner. Names are resolved by reflection at each
 * call. Ignore entries are resolved the same way, and their values may be records or
 * RecordReferences.
 */
using System;

namespace Garrato.RecordSystem
{
    public class RecordReferenceInfoAttribute : Attribute
    {
        private Type type;
        private string functionOrField;
        private string[] ignoreFields;
        
        public bool addLoadButton = false;

        public RecordReferenceInfoAttribute(Type type)
        {
            this.type = type;
            this.ignoreFields = new string[] { };
        }
        public RecordReferenceInfoAttribute(Type type, params string[] ignoreFields)
        {
            this.type = type;
            this.ignoreFields = ignoreFields;
        }

        public RecordReferenceInfoAttribute(string functionOrField)
        {
            this.functionOrField = functionOrField;
            this.ignoreFields = new string[] { };
        }
        public RecordReferenceInfoAttribute(string functionOrField, params string[] ignoreFields)
        {
            this.functionOrField = functionOrField;
            this.ignoreFields = ignoreFields;
        }

        /// <summary>
        /// The result has one slot per ignore name, in the same order. A name matching no public
        /// method or field, or a value that is neither a Record nor a RecordReference, leaves its
        /// slot null.
        /// </summary>
        public Record[] GetIgnoreRecords(object owningObject)
        {
            Record[] records = new Record[ignoreFields.Length];
            for(int i = 0; i < ignoreFields.Length; i++)
            {
                // A method is tried before a field of the same name. The method is invoked with no
                // arguments, so it must take none.
                System.Reflection.MethodInfo method = owningObject.GetType().GetMethod(ignoreFields[i]);

                {
                    if (method != null)
                    {
                        object ignoreRecordObject = method.Invoke(owningObject, new object[] { });

                        if (ignoreRecordObject is Record) records[i] = ignoreRecordObject as Record;
                        // A RecordReference is turned into its record through GetRecord, which
                        // throws outside play mode.
                        if (ignoreRecordObject as RecordReference != null) records[i] = ((RecordReference)ignoreRecordObject).GetRecord();
                    }
                    else
                    {
                        System.Reflection.FieldInfo field = owningObject.GetType().GetField(ignoreFields[i]);

                        if (field != null)
                        {
                            object ignoreRecordObject = field.GetValue(owningObject);

                            if (ignoreRecordObject is Record) records[i] = ignoreRecordObject as Record;
                            if (ignoreRecordObject as RecordReference != null) records[i] = ((RecordReference)ignoreRecordObject).GetRecord();
                        }
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// This is an overload of object.GetType taking a parameter. Order: the fixed type, then a
        /// public method, then a public field; null if none match. A returned value that is not a
        /// Type throws InvalidCastException at the cast.
        /// </summary>
        public Type GetType(object owningObject)
        {
            if (type != null)
            {
                return type;
            }

            System.Reflection.MethodInfo method = owningObject.GetType().GetMethod(functionOrField);

            if (method != null)
            {
                return (Type)method.Invoke(owningObject, new object[] { });
            }

            System.Reflection.FieldInfo field = owningObject.GetType().GetField(functionOrField);

            if (field != null)
            {
                return (Type)field.GetValue(owningObject);
            }

            return null;
        }
    }
}
