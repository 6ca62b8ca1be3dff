/*
 * Holds the grass assets to draw and the shader colour property name, which defaults to "_Color".
 */
using System.Collections.Generic;
using UnityEngine;
namespace Garrato.FoliageV2
{
    public class FoliageGrassRenderer : MonoBehaviour
    {
        public List<GrassAsset> grassAssets;

        public string colorPropertyID = "_Color";
    }
}
