using Garrato.AI;
using Garrato.Animation;
using Garrato.Utility;
using System;
using UnityEngine;

/// <summary>
/// Picks which character a lib-side action targets; Custom needs an explicit character.
/// </summary>
public enum GlobalCharacterSelection
{
    QuestObject,
    Player,
    DialogNPC,
    Custom
}
public enum SimpleDialogCharacterSelection
{
    Player,
    NPC
}

namespace Garrato
{
    public enum CellDirection
    {
        left,
        top,
        right,
        bottom,
    }
    /// <summary>
    /// Flags version of DamageForm: physical=1, effect=2, magic=4, so physical|magic is 5. Bit
    /// positions follow DamageForm order.
    /// </summary>
    [Flags]
    public enum DamageFormFlags
    {
        physical = 0b1,
        effect = 0b10,
        magic = 0b100,
    }
    /// <summary>
    /// Single damage kind; 1 &lt;&lt; (int)form gives the matching DamageFormFlags bit.
    /// </summary>
    public enum DamageForm
    {
        physical, effect, magic,
    }
    /// <summary>
    /// Loading marks state captured for a scene load, not for a save file. StartGame marks cells
    /// restored while the world streamer is still loading the initial cells of a game.
    /// </summary>
    public enum SaveReason
    {
        SaveFile, Loading, StartGame
    }
}
