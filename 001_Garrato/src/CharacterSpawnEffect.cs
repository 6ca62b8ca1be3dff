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
    void Start()
    {
      npc = GetComponentInParent<NonPlayerCharacter>();
    }

    /// <summary>
    /// The value rises by elapsed seconds until it reaches 1, then writes stop. The shader receives
    /// (1 - value) / animateTime, so animateTime scales the amount written, not how long the fade
    /// lasts.
    /// </summary>
    void Update()
    {
      if (npc != null)
      {
        if (value < 1)
        {
          value += Time.deltaTime;
          foreach (SkinnedMeshRenderer skin in npc.avatar.GetSkinnedMeshRenderers())
          {
            // This writes to sharedMaterial, so every renderer using that material sees the value.
            skin.sharedMaterial.SetFloat(shaderProperty, (1 - value) / animateTime);
          }
        }
      }
    }
  }
}
