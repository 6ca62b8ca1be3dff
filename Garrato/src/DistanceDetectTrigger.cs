/*
 * Every checkDelay seconds a Timer calls UpdateTriggerCheck. It fills a reused buffer with nearby
 * characters from the CharacterManager, stops at the first one that ShouldTarget accepts and
 * invokes onTrigger, so the event fires at most once per check. With triggerOnce the timer is
 * cancelled after that first hit. OnEnable registers a new timer and OnDisable cancels it.
 */
using RG.ImGui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato
{
    public class DistanceDetectTrigger : MonoBehaviour
    {
        [SerializeField] float distance = 2;
        [SerializeField] float checkDelay = 0.2f;
        [SerializeField] bool triggerOnce = true;

        [SerializeField] bool requiresLineOfSight;
        [SerializeField] Transform lineOfSightStart;

        [SerializeField] List<Faction> selfFactions;

        [SerializeField] UnityEngine.Events.UnityEvent onTrigger;

        bool triggered;
        CharacterBase target;

        /// <summary>
        /// Allocated once and reused by every check, so at most 100 characters can be examined per
        /// check.
        /// </summary>
        CharacterBase[] characterBuffer = new CharacterBase[100];

        Timer timer;

        void OnEnable()
        {
            timer = Timer.Register(checkDelay, UpdateTriggerCheck, null, true, false, this);
        }

        void OnDisable()
        {
            timer.Cancel();
        }

        void UpdateTriggerCheck()
        {
            var count = WorldSingleton<CharacterManager>.Instance.GetCharactersInAreaNonAloc(characterBuffer, transform.position, distance, true);
            for (int i = 0; i < count; i++)
            {
                if (target == characterBuffer[i])
                {
                    continue;
                }

                if (ShouldTarget(characterBuffer[i]))
                {
                    onTrigger?.Invoke();
                    triggered = true;
                    if (triggerOnce)
                    {
                        timer.Cancel();
                    }
                    break;
                }
            }
        }

        bool ShouldTarget(CharacterBase character)
        {
            // An empty selfFactions list skips the faction test entirely.
            if (selfFactions.Count > 0)
            {
                // For each own faction the character does not belong to, this sums the
                // relationship values toward every faction the character does belong to, and only
                // a total of -2 or lower passes. For example, one own faction at -1 gives -1 and
                // is rejected, while two such factions give -2 and pass.
                var factionValue = 0f;
                foreach (var faction in selfFactions)
                {
                    if (!character.Relationships.Factions.Contains(faction))
                    {
                        foreach (var item in faction.GetAllInterFactionRelationships())
                        {
                            if (character.Relationships.Factions.Contains(item.faction))
                            {
                                factionValue += item.relationship;
                            }
                        }
                    }
                }
                if (factionValue > -2)
                {
                    return false;
                }
            }

            // Needs lineOfSightStart assigned. The ray ends at the character's eyes and the check
            // fails when it hits static geometry.
            if (requiresLineOfSight)
            {
                var Direction = character.EyePosition - lineOfSightStart.position;
                // The ray length is the distance to the eyes, so geometry behind the character is
                // not counted.
                return !Physics.Raycast(lineOfSightStart.transform.position, Direction, Direction.magnitude, GarratoGame.GetStaticLayers(), QueryTriggerInteraction.Ignore);
            }

            return true;
        }
    }
}
