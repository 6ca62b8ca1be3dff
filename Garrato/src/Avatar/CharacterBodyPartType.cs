/*
 * Four body part groups: head, body, arm and leg.
 */
namespace Garrato.Avatar
{
    public enum CharacterBodyPartType
    {
        Head, 
        Body,
        Arm, 
        Leg
    }
}
