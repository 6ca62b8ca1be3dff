/*
 * An asset that fires its event for a given character.
 */
namespace Garrato.Animation
{
    public interface IAnimationEventAsset
    {
        void TriggerEvent(CharacterBase character);
    }
}
