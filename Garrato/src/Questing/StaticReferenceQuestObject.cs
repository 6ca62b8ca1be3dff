/*
 * Quest object that only holds a serialized reference to a scene object and adds no behaviour.
 */
using System;
using UnityEngine;
using System.ComponentModel.Design;

namespace Garrato.Questing
{
    [Serializable]
    public class StaticReferenceQuestObject : QuestObject
    {
        [SerializeField] public StaticObjectReference reference;

        public StaticReferenceQuestObject(int id) : base(id)
        {

        }
    }
}
