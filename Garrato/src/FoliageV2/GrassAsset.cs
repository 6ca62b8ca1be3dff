/*
 * A grass asset, creatable from the asset menu, that pairs a renderer GameObject with a colour.
 */
using UnityEngine;
namespace Garrato.FoliageV2
{
    [CreateAssetMenu(menuName = "Garrato/Foliage/Grass Asset")]
    public class GrassAsset : ScriptableObject
    {
        public GameObject renderer;
        public Color color;
    }
}
