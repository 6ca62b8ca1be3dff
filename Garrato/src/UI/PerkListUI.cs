/*
 * Component that only holds a list of perks to show and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    public class PerkListUI : MonoBehaviour
    {
        public List<Perk> perksToShow;
    }
}
