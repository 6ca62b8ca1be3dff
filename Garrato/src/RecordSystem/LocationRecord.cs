/*
 * Declares a record type that inherits all instance record behaviour unchanged.
 */
using UnityEngine;

namespace Garrato.RecordSystem
{
    public class LocationRecord : InstanceRecord
    {
    }
}
