using FlowCanvas;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Garrato.Nodes;
using Garrato.Questing;
using NodeCanvas.Framework;
using System;

namespace Garrato.Quest
{
    /// <summary>
    /// Flow node that outputs the distance between two characters or location quest objects and
    /// whether it passes a comparison.
    /// </summary>
    [ContextDefinedOutputs(typeof(bool))]
    [ExecutionPriority(1)]
    [Category("Garrato")]
    public class WithinDistanceOfQuestObject : RaltadexFlowNode
    {
        public enum LocationMode
        {
            Character,
            Location
        }

        /// <summary>
        /// First character to get the distance of.
        /// </summary>
        [ShowIf("objectModeA", (int)LocationMode.Character)]
        public CharacterGraphRef characterA = new CharacterGraphRef();

        [QuestObjectFilter(typeof(LocationQuestObject))]
        [ShowIf("objectModeA", (int)LocationMode.Location)]
        public QuestObjectGraphRef locationA = new QuestObjectGraphRef();

        /// <summary>
        /// Second character to get the distance of.
        /// </summary>
        [ShowIf("objectModeB", (int)LocationMode.Character)]
        public CharacterGraphRef characterB = new CharacterGraphRef();

        [QuestObjectFilter(typeof(LocationQuestObject))]
        [ShowIf("objectModeB", (int)LocationMode.Location)]
        public QuestObjectGraphRef locationB = new QuestObjectGraphRef();

        /// <summary>
        /// The type of comparison to use when comparing the distance result.
        /// </summary>
        [FlowHeader("Within Distance")]
        public CompareMethod operation = CompareMethod.LessOrEqualTo;

        /// <summary>
        /// The value to compare with.
        /// </summary>
        public BBParameter<float> compareValue;

        /// <summary>
        /// If true, this function returns true if one of the characters is not found.
        /// This has no effect if both values are found.
        /// </summary>
        public bool returnTrueIfMissing = false;

        [FlowHeader("Object A")]
        public LocationMode objectModeA = LocationMode.Character;
        [FlowHeader("Object B")]
        public LocationMode objectModeB = LocationMode.Character;

        /// <summary>
        /// Only the character refs get record ports; location refs are resolved without ports.
        /// </summary>
        protected override void RegisterPorts()
        {
            characterA.RegisterRecordPort("characterA", this, "Character Target");
            characterB.RegisterRecordPort("characterB", this, "Other Character");

            AddValueOutput("Distance", "distance", GetDistValue);
            AddValueOutput("Passes", "value", GetBoolValue);
        }

        /// <summary>
        /// -1 is the marker for a missing side; a real distance is never negative.
        /// </summary>
        private bool GetBoolValue()
        {
            float distValue = GetDistValue();

            // Return true if one of the characters is not found and that is okay
            if (distValue < 0)
                return returnTrueIfMissing;

            // Compared with a 0.01 tolerance, so equality checks accept tiny float differences.
            return OperationTools.Compare(distValue, compareValue.value, operation, 0.01f);
        }

        /// <summary>
        /// Returns -1 as soon as either side cannot be resolved, otherwise the straight-line
        /// distance.
        /// </summary>
        private float GetDistValue()
        {
            Vector3 posA = Vector3.zero;
            Vector3 posB = Vector3.zero;

            if (objectModeA == LocationMode.Character)
            {
                var charA = characterA.GetCharacter(this);
                var charRecA = characterA.GetRecord(this);
                // A live character is preferred; without one the position comes from its record,
                // and a missing record gives null.
                Vector3? maybeCharPos = charA == null ? charRecA?.transform.position : charA.transform.position;
                if (maybeCharPos == null) return -1;
                posA = maybeCharPos.Value;
            }
            else
            {
                var locA = locationA.GetObject<LocationQuestObject>(this);
                if (locA == null) return -1;
                posA = locA.locationPosition;
            }

            if (objectModeB == LocationMode.Character)
            {
                var charB = characterB.GetCharacter(this);
                var charRecB = characterB.GetRecord(this);
                // Same fallback as side A: live character first, then the record's position.
                Vector3? maybeCharPos = charB == null ? charRecB?.transform.position : charB.transform.position;
                if (maybeCharPos == null) return -1;
                posB = maybeCharPos.Value;
            }
            else
            {
                var locB = locationB.GetObject<LocationQuestObject>(this);
                if (locB == null) return -1;
                posB = locB.locationPosition;
            }

            // Get how many 100cm units away these things are
            // If either value is not found then this will return -1
            return Vector3.Distance(posA, posB);
        }
    }
}
