using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// The pulsing glow of an enchanted item mesh (held, worn, dropped or shown in the inventory).
    /// Every renderer under the object gets the enchantment colour and the glow settings from
    /// <see cref="GarratoMasterData"/> through a property block, so the shared materials are left
    /// untouched; removing the component removes the glow.
    /// </summary>
    public class EnchantedItemVisual : MonoBehaviour
    {
        private static readonly int EnchantColorId = Shader.PropertyToID("_EnchantColor");
        private static readonly int EnchantFadeId = Shader.PropertyToID("_EnchantFade");
        private static readonly int EnchantFresnelFadeId = Shader.PropertyToID("_EnchantFresnelFade");
        private static readonly int EnchantEmissiveId = Shader.PropertyToID("_EnchantEmissive");
        private static readonly int FresnelScaleId = Shader.PropertyToID("_EnchantFresnelScale");
        private static readonly int FresnelPowerId = Shader.PropertyToID("_EnchantFresnelPower");
        private static readonly int FresnelStrengthId = Shader.PropertyToID("_EnchantFresnelStrength");

        private Color enchantedColor = Color.red;
        private readonly List<Renderer> renderers = new List<Renderer>();
        private MaterialPropertyBlock block;
        private float phase;

        public Color EnchantedColor => enchantedColor;

        public void SetEnchantedColor(Color color)
        {
            enchantedColor = color;
            Apply();
        }

        private void Awake()
        {
            // Items start their pulse at different points so a pile of them does not blink in step.
            phase = Random.Range(0f, Mathf.PI * 2f);
        }

        private void OnEnable()
        {
            Apply();
        }

        private void Update()
        {
            Apply();
        }

        private void OnDestroy()
        {
            foreach (Renderer r in renderers)
            {
                if (r != null)
                {
                    r.SetPropertyBlock(null);
                }
            }
            renderers.Clear();
        }

        /// <summary>
        /// The glow strength between 0 and 1, following a sine wave at the master speed.
        /// </summary>
        private float Pulse(GarratoMasterData data)
        {
            return (Mathf.Sin(Time.time * data.enchantmentItemSpeed + phase) + 1f) * 0.5f;
        }

        private void Apply()
        {
            GarratoMasterData data = GarratoMasterData.Instance;
            if (data == null)
                return;

            if (block == null)
                block = new MaterialPropertyBlock();

            // Renderers are looked up again each time so meshes added later (avatar merging,
            // attached children) are lit as well.
            renderers.Clear();
            GetComponentsInChildren(true, renderers);

            float pulse = Pulse(data);
            block.Clear();
            block.SetColor(EnchantColorId, enchantedColor);
            // The fade amounts are (min, max) pairs that the pulse moves between.
            block.SetFloat(EnchantFadeId, Mathf.Lerp(data.enchantmentItemFadeAmount.x, data.enchantmentItemFadeAmount.y, pulse));
            block.SetFloat(EnchantFresnelFadeId, Mathf.Lerp(data.enchantmentItemFresnelFadeAmount.x, data.enchantmentItemFresnelFadeAmount.y, pulse));
            block.SetFloat(EnchantEmissiveId, data.enchantmentItemEmissiveAmount * pulse);
            block.SetFloat(FresnelScaleId, data.enchantmentItemFresnalScale);
            block.SetFloat(FresnelPowerId, data.enchantmentItemFresnalPower);
            block.SetFloat(FresnelStrengthId, data.enchantmentItemFresnalStrength);

            foreach (Renderer r in renderers)
            {
                if (r != null && !(r is ParticleSystemRenderer))
                {
                    r.SetPropertyBlock(block);
                }
            }
        }
    }
}
