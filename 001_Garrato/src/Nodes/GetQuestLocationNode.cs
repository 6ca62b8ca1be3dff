using Garrato.Questing;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Quest"), Name("Get Quest Location")]
    public class GetQuestLocationNode : FlowNode
    {
        [QuestObjectFilter(typeof(LocationQuestObject))]
        public QuestObjectGraphRef locationRef = new QuestObjectGraphRef();

        protected override void RegisterPorts()
        {
            AddValueOutput<Vector3>("Position", "position", () => GetWorldPosition().position);
            AddValueOutput<Vector3>("Rotation", "rotation", () => GetRotation());
            AddValueOutput<WorldPosition>("World Position", "worldposition", () => GetWorldPosition());
        }

        /// <summary>
        /// Without a location, or with rotation disabled, this returns Vector3.one, not zero.
        /// </summary>
        private Vector3 GetRotation()
        {
            LocationQuestObject obj = locationRef?.GetObject<LocationQuestObject>(this);

            if (obj == null || obj.enableRotation == false)
                return Vector3.one;

            return obj.locationRotation;
        }

        /// <summary>
        /// A missing location yields the default WorldPosition, so callers cannot tell it apart
        /// from a real default value.
        /// </summary>
        private WorldPosition GetWorldPosition()
        {
            LocationQuestObject obj = locationRef?.GetObject<LocationQuestObject>(this);

            if (obj == null)
                return default;

            return new WorldPosition(obj.locationPosition, obj.locationMap);
        }
    }
}
