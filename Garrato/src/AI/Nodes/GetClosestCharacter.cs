/*
 * Condition that finds the character nearest the agent and stores it in saveAs. It passes if one
 * exists and, when enableDistanceCheck is set, lies within withinDistance (inclusive).
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;

namespace Garrato.AI.Nodes
{
    [Category("AI")]
    [Name("Get Closest Character")]
    public class GetClosestCharacter : ConditionTask
    {
        public BBParameter<CharacterBase> saveAs = new();

        public bool enableDistanceCheck = true;

        [ShowIf("enableDistanceCheck", 1)]
        public BBParameter<float> withinDistance = new();

        protected override bool OnCheck()
        {
            var nearestCharacter = WorldSingleton<CharacterManager>.Instance.GetNearestCharacter(agent.transform.position, true);
            bool distanceCheck = enableDistanceCheck ? nearestCharacter != null && Vector3.Distance(nearestCharacter.transform.position, agent.transform.position) <= withinDistance.value : nearestCharacter != null;
            // Failure writes null, so a stale character from an earlier check is cleared. For
            // example, withinDistance 5 with the nearest character at 6 stores null and returns
            // false.
            saveAs.SetValue(distanceCheck ? nearestCharacter : null);
            return distanceCheck;
        }
    }
}
