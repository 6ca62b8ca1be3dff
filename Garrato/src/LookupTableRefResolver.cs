/*
 * Lets the Odin serializer store Unity object references as string ids taken from
 * BuiltLookupTable, and turn those ids back into objects. Values without an id, or that are not
 * Unity objects, are left to the serializer.
 */
using Sirenix.Serialization;
using System;
using UnityEngine;

namespace Garrato
{
	public class LookupTableRefResolver : IExternalStringReferenceResolver
	{
		public IExternalStringReferenceResolver NextResolver { get; set; }
		public bool CanReference(object value, out string id)
		{
			if (value as UnityEngine.Object == null)
			{
				id = "";
				return false;
			}

			id = BuiltLookupTable.Instance.GetGuid(value as UnityEngine.Object);

			if (id == null || id == "") return false;

			return true;
		}
		public bool TryResolveReference(string id, out object value)
		{
			value = BuiltLookupTable.Instance.GetValue(id);

			if (value == null) return false;

			return true;
		}
	}
}
