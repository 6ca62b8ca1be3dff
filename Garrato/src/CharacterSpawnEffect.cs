using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato
{
  public class CharacterSpawnEffect : MonoBehaviour
  {
    [SerializeField]
    private string shaderProperty;
    [SerializeField]
    private float animateTime;

    private float value;
    private NonPlayerCharacter npc;
    private MaterialPropertyBlock block;
    void Start()
    {
      npc = GetComponentInParent<NonPlayerCharacter>();
      block = new MaterialPropertyBlock();
    }

    /// <summary>
    /// The value rises by elapsed seconds divided by animateTime until it reaches 1, then writes stop.
    /// The shader receives 1 - value, so animateTime sets how long the fade lasts.
    /// </summary>
    void Update()
    {
      if (npc != null)
      {
        if (value < 1)
        {
          value += Time.deltaTime / animateTime;
          foreach (SkinnedMeshRenderer skin in npc.avatar.GetSkinnedMeshRenderers())
          {
            // This writes to the renderer's property block, so only this renderer sees the value.
            skin.GetPropertyBlock(block);
            block.SetFloat(shaderProperty, 1 - value);
            skin.SetPropertyBlock(block);
          }
        }
      }
    }
  }
}
