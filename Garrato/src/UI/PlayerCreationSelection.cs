/*
 * A plain data holder that groups one character's creation choices so they can be passed around as
 * a single object.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using Garrato.Item;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Garrato.UI.CharacterCreationUI;
using Sirenix.OdinInspector;
using Steamworks;
using Random = UnityEngine.Random;
using static Garrato.Utility.FadeUtility;
using Garrato.Utility;
using Garrato.Utilities;

namespace Garrato.UI
{
    /// <summary>
    /// Class that holds a whole selection of your character for easier management.
    /// </summary>
    public class PlayerCreationSelection
    {
        public CharacterCreationState creationState;
        public CharacterData characterData;
        public CharacterInstanceData instanceData;
        /// <summary>
        /// These public fields have no initialiser, so every list stays null until a caller assigns
        /// it.
        /// </summary>
        public List<Faction> joinedFactions;
        public List<Faction> notJoinedFactions;
        public List<CountedItemData> items;
        public CharAttributes attributes;
    }
}
