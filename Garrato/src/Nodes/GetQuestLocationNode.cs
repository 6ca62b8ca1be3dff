/*
 * Exposes the position, rotation and world position of a location quest object as value outputs.
 * The location is resolved again every time an output is read. A missing location gives the
 * default WorldPosition.
 */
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

        private Vector3 GetRotation()
        {
            LocationQuestObject location = locationRef?.GetObject<LocationQuestObject>(this);

            // A missing location, or one with rotation disabled, gives Vector3.one, which is
            // (1,1,1) and not zero.
            if (location == null || location.enableRotation == false)
                return Vector3.one;

            return location.locationRotation;
        }

        private WorldPosition GetWorldPosition()
        {
            LocationQuestObject location = locationRef?.GetObject<LocationQuestObject>(this);

            if (location == null)
                return default;

            // Combines the stored position with the map it belongs to.
            return new WorldPosition(location.locationPosition, location.locationMap);
        }
    }
}
