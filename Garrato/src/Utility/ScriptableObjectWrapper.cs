/*
 * Stores a ScriptableObject as its type name, object name and a list of field-name and value pairs
 * that Odin can serialize, and rebuilds an instance lazily when the ScriptableObject property is
 * read. Setting the property and OnBeforeSerialize both snapshot the current fields. Reading
 * rebuilds only when no instance is held but saved data exists; the rebuilt object gets its saved
 * values through ReflectionCache and then has OnEnable invoked.
 */
using System;
using System.Collections.Generic;
using Sirenix.Serialization;
using UnityEngine;
using System.Reflection;
using Garrato.Reflection;

namespace Garrato.Utility
{
    /// <summary>
    /// Wrapper class for holding instances of ScriptableObjects in a serializable format.
    /// </summary>
    [Serializable]
    public class ScriptableObjectWrapper : ISerializationCallbackReceiver
    {
        [Serializable]
        private struct SerializedField
        {
            [OdinSerialize]
            public string field;

            [OdinSerialize]
            public object value;

            public SerializedField( string field, object value )
            {
                this.field = field;
                this.value = value;
            }
        }

        #region Fields
        [SerializeField] private ScriptableObject scriptableObject;

        [OdinSerialize]
        private List<SerializedField> serializedData;

        [SerializeField]
        private string serializedType;

        [SerializeField]
        private string serializedName;

        [NonSerialized]
        private bool deserialized = false;
        #endregion

        public ScriptableObject ScriptableObject
        {
            get
            {
                // With no instance and no saved data, the null reference is returned unchanged.
                if ( this.scriptableObject == null && this.serializedData != null )
                {
                    Deserialize();
                }

                return this.scriptableObject;
            }
            set
            {
                this.scriptableObject = value;
                // Setting null also clears serializedData, so a later read cannot rebuild the old
                // object.
                if ( value == null )
                {
                    Serialize( true );
                }
                else
                {
                    Serialize( false );
                }
            }
        }

        public void OnAfterDeserialize()
        { }

        /// <summary>
        /// Passing false means a null object leaves earlier saved data in place.
        /// </summary>
        public void OnBeforeSerialize()
        {
            Serialize( false );
        }

        private void Deserialize()
        {
            this.deserialized = true;

            if ( this.serializedData == null )
            {
                this.scriptableObject = null;
                return;
            }

            if ( String.IsNullOrEmpty( this.serializedType ) == true )
            {
                this.scriptableObject = null;
                return;
            }

            this.scriptableObject = ScriptableObject.CreateInstance( this.serializedType );
            this.scriptableObject.name = this.serializedName;
            
            foreach ( SerializedField data in this.serializedData )
            {
                // A field that no longer exists or rejects its stored value is skipped, so the
                // remaining fields still load.
                try
                {
                    FieldInfo fieldInfo = ReflectionCache.GetField( this.scriptableObject.GetType(), data.field );
                    fieldInfo.SetValue( this.scriptableObject, data.value );
                }
                catch
                { }
            }

            // CreateInstance already ran OnEnable before any values were restored; this runs it
            // again once they are in place.
            TriggerEnable( this.scriptableObject );
        }

        private void TriggerEnable( ScriptableObject scriptable )
        {
            MethodInfo enableMethod = ReflectionCache.GetMethod( scriptable.GetType(), "OnEnable" );
            // Types without an OnEnable method are left as they are.
            if ( enableMethod != null )
            {
                enableMethod.Invoke( scriptable, new object[0] );
            }
        }

        private void Serialize( bool setNull )
        {
            if ( this.scriptableObject == null )
            {
                if ( setNull == true )
                    this.serializedData = null;
                return;
            }

            this.serializedData = new List<SerializedField>();
            this.serializedType = this.scriptableObject.GetType().ToString();
            this.serializedName = this.scriptableObject.name;

            FieldInfo[] fields = ReflectionCache.GetFields( this.scriptableObject.GetType() );
            foreach ( FieldInfo field in fields )
            {
                // The as cast yields null both for null values and for non-Parameter values, so
                // those fields are always stored; Parameter fields are stored only when IsSet is
                // true.
                Parameter parameter = field.GetValue( this.scriptableObject ) as Parameter;

                if ( parameter == null || parameter.IsSet == true )
                {
                    this.serializedData.Add( new SerializedField( field.Name, field.GetValue( this.scriptableObject ) ) );
                }
            }
        }

        public ScriptableObjectWrapper Copy()
        {
            ScriptableObjectWrapper copy = new ScriptableObjectWrapper();

            // Reading the property may first rebuild the object from saved data.
            if ( this.ScriptableObject != null )
            {
                // The clone is passed through the setter, which snapshots it into the copy, so the
                // two wrappers hold separate instances.
                copy.ScriptableObject = UnityEngine.Object.Instantiate<ScriptableObject>( this.ScriptableObject );
            }

            return copy;
        }

    }
}
