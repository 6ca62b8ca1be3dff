/*
 * Gives a dialog look-at mode and receives prop and VFX event commands as strings.
 */
using Garrato.Avatar;
using UnityEngine;

namespace Garrato.AI
{
    public interface IOverrider
    {
        CharacterAvatar.LookAtMode DialogLookAtMode { get; }

        void OnPropEvent(string command);
        void OnVFXEvent(string command);
    }
}
