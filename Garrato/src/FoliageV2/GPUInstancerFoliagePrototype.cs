/*
 * Extends the GPU instancer prototype with a tree asset that the foliage renderer reads for shadow
 * LOD map and shadow caster material.
 */
using UnityEngine;
using GPUInstancer;

namespace Garrato.FoliageV2
{
  public class GPUInstancerFoliagePrototype : GPUInstancerPrototype
  {
    public TreeAsset foliageAsset;

    public GPUInstancerFoliagePrototype()
    {
    }
  }

}
