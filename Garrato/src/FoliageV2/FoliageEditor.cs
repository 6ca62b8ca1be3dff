/*
 * Holds the tree and grass brush lists plus a foliage folder path string; it has no behaviour of
 * its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.FoliageV2
{
    public class FoliageEditor : MonoBehaviour
    {


        public List<FoliageBrush> treeBrushes;
        public List<FoliageBrush> grassBrushes;

        public string foliagepath = "Assets/Game/Data/Foliage/";

    }
}
