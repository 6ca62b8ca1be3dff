/*
 * Empty ScriptableObject asset that CharacterAvatar holds as its form.
 */
using UnityEngine;

namespace Garrato.Avatar
{
    [CreateAssetMenu(menuName = "Garrato/Avatar/Form")]
    public class CharacterAvatarForm : ScriptableObject
    {

    }
}
