/*
 * Editor-creatable asset type adding nothing to BodySkin beyond the menu entry.
 */
using System;
using UnityEngine;

namespace Garrato.Avatar
{
    [Serializable]
    [CreateAssetMenu(menuName = "Garrato/Avatar/Character BodySkin")]
    public class CharacterBodySkin : BodySkin
    {

    }
}
