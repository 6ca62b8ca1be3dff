/*
 * Contract for a scene object that characters can target and then enter through one of several
 * indexed enter points, and later exit. It reports whether it is targeted or used in general, and
 * whether a character other than the given one is doing so.
 */
using Garrato.Avatar;
using UnityEngine;

namespace Garrato.AI
{
    public interface IAIObject
    {
        bool IsBeingTargeted { get; }
        bool IsBeingUsed { get; }
        CharacterAvatar.LookAtMode LookAtMode { get; }


        Vector3 GetEnterPoint(int index);
        int GetEnterPointCount();

        float GetEnterPointDistance(int index);

        void Enter(CharacterBase character, int pointIndex);
        void Exit(CharacterBase character);
        void StartTargeting(CharacterBase character);
        void StopTargeting(CharacterBase character);

        bool IsBeingTargetedBySomeoneElse(CharacterBase character);
        bool IsBeingUsedBySomeoneElse(CharacterBase character);

        bool CanEnter(CharacterBase character);
    }
}
