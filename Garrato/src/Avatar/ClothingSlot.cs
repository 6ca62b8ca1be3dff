/*
 * Serializable slot entry holding only a string id.
 */
using System;
using UnityEngine;

namespace Garrato.Avatar
{
    [Serializable]
    public class ClothingSlot
    {
        public string id;
    }
}
