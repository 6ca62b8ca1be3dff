/*
 * Tints the listed mesh renderers and particle systems with a colour taken from a status effect or
 * colour asset. Material tinting goes through GetCustomColoredMaterial, which caches one
 * instantiated copy per colour and source material and remembers each copy's source, so a new
 * colour starts from the original material rather than an already tinted copy. Particle colours
 * and gradients are rebuilt through GetGradient, TryMultGradient and TryMultColor, which either
 * replace the colour or multiply it into the existing one depending on multiplyColor, with
 * applyAlpha deciding whether alpha changes. The static Apply overloads find every ColorApplier
 * under a given object and forward to the instance methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class ColorApplier : MonoBehaviour
    {
        /// <summary>
        /// Outer key is the tint colour, inner key the source material, value the tinted copy;
        /// colours must match exactly to reuse a copy.
        /// </summary>
        private Dictionary<Color, Dictionary<Material, Material>> overrideMaterials = new Dictionary<Color, Dictionary<Material, Material>>();

        /// <summary>
        /// Maps each coloured copy back to the material it was built from.
        /// </summary>
        private Dictionary<Material, Material> sourceMaterials = new Dictionary<Material, Material>();

        public bool multiplyColor = false;
        public bool enableOverrideMaterial = false;
        public Material meshOverrideMaterial;
        public Material particleOverrideMaterial;

        [Serializable]
        public struct MeshRendererIndex
        {
            public MeshRenderer renderer;
            public int index;
        }

        public List<MeshRendererIndex> renderers;
        public List<ParticleSystem> particleSystems;

        public bool applyToParticleStartingColor = true;
        public bool applyToParticleColorOverTime = true;
        public bool applyAlpha = true;

        /// <summary>
        /// Example: red on material M creates and caches M_red; applying blue later to M_red
        /// resolves back to M and returns M_blue rather than tinting M_red. Null input returns
        /// null.
        /// </summary>
        public Material GetCustomColoredMaterial(Color color, Material material)
        {
            if (material == null)
                return null;

            Material source;
            if (sourceMaterials.TryGetValue(material, out source))
                material = source;

            if (!overrideMaterials.ContainsKey(color))
                overrideMaterials[color] = new Dictionary<Material, Material>();

            if (!overrideMaterials[color].ContainsKey(material))
            {
                var mat = Instantiate(material);
                // _Color is set on the copy only when the source has that property.
                if (material.HasProperty("_Color")) mat.color = TryMultColor(material.color, color);

                // Emission gets the same tinted main colour, and only when both properties exist.
                if (mat.HasProperty("_EmissionColor") && material.HasProperty("_Color"))
                {
                    mat.SetColor("_EmissionColor", TryMultColor(material.color, color));
                }

                overrideMaterials[color][material] = mat;
                sourceMaterials[mat] = material;
            }

            return overrideMaterials[color][material];
        }

        public static void Apply(LeveledStatusEffect statusEffect, GameObject applyTo)
        {
            if (applyTo == null || statusEffect == null)
                return;

            Apply(statusEffect.StatusEffect, applyTo);
        }

        public static void Apply(StatusEffectData statusEffect, GameObject applyTo)
        {
            if (applyTo == null || statusEffect == null)
                return;

            // Includes appliers on applyTo itself and on all its children.
            var appliers = applyTo.GetComponentsInChildren<ColorApplier>();
            foreach (var applier in appliers)
                applier.Apply(statusEffect);
        }

        public static void Apply(AppliedColor color, GameObject applyTo)
        {
            if (applyTo == null)
                return;

            var appliers = applyTo.GetComponentsInChildren<ColorApplier>();
            foreach (var applier in appliers)
                applier.Apply(color);
        }

        public void Apply(StatusEffectData statusEffect)
        {
            if (statusEffect == null)
                return;

            Apply(statusEffect.Color);
        }

        /// <summary>
        /// Mesh slots are skipped when the colour's applyToMeshRenderers is off, and particles when
        /// applyToParticles is off; each renderer index must be within that renderer's material
        /// array.
        /// </summary>
        public void Apply(AppliedColor color)
        {
            if (color == null)
                return;

            if (renderers != null && renderers.Count > 0 && color.applyToMeshRenderers)
            {
                foreach (var renderer in renderers)
                {
                    if (renderer.renderer != null)
                    {
                        // The array is edited and then assigned back below, since changing the
                        // array alone does not update the renderer.
                        var materials = renderer.renderer.sharedMaterials;

                        // The override material, when enabled and set, replaces the slot
                        // regardless of what it held.
                        if (enableOverrideMaterial && meshOverrideMaterial != null)
                            materials[renderer.index] = GetCustomColoredMaterial(color.color, meshOverrideMaterial);
                        else
                            materials[renderer.index] = GetCustomColoredMaterial(color.color, materials[renderer.index]);

                        renderer.renderer.sharedMaterials = materials;
                    }
                }
            }

            if (particleSystems != null && color.applyToParticles)
            {
                foreach (var particleSystem in particleSystems)
                {
                    if (particleSystem == null)
                        continue;

                    var renderer = particleSystem.GetComponent<ParticleSystemRenderer>();
                    if (renderer != null)
                    {
                        if (enableOverrideMaterial && particleOverrideMaterial != null)
                            renderer.sharedMaterial = GetCustomColoredMaterial(color.color, particleOverrideMaterial);
                        else
                            renderer.sharedMaterial = GetCustomColoredMaterial(color.color, renderer.sharedMaterial);
                    }

                    if (applyToParticleStartingColor)
                    {
                        // Particle modules are handles, so setting startColor on this local
                        // updates the system.
                        var main = particleSystem.main;
                        main.startColor = GetGradient(main.startColor, color.color);
                    }

                    if (applyToParticleColorOverTime)
                    {
                        var lifetime = particleSystem.colorOverLifetime;
                        lifetime.color = GetGradient(lifetime.color, color.color);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the old mode and tints all three colours; gradients that are null on the old value
        /// are left unset.
        /// </summary>
        private ParticleSystem.MinMaxGradient GetGradient(ParticleSystem.MinMaxGradient oldGradient, Color newColor)
        {
            ParticleSystem.MinMaxGradient gradient = new ParticleSystem.MinMaxGradient();
            gradient.mode = oldGradient.mode;
            gradient.color = TryMultColor(oldGradient.color, newColor);
            gradient.colorMax = TryMultColor(oldGradient.colorMax, newColor);
            gradient.colorMin = TryMultColor(oldGradient.colorMin, newColor);

            if (oldGradient.gradient != null)
                gradient.gradient = TryMultGradient(oldGradient.gradient, newColor);

            if (oldGradient.gradientMax != null)
                gradient.gradientMax = TryMultGradient(oldGradient.gradientMax, newColor);

            if (oldGradient.gradientMin != null)
                gradient.gradientMin = TryMultGradient(oldGradient.gradientMin, newColor);

            return gradient;
        }

        /// <summary>
        /// Without multiplyColor the result is a one-key gradient of the new colour, with alpha
        /// taken from newColor.a whatever applyAlpha says.
        /// </summary>
        private Gradient TryMultGradient(Gradient oldGradient, Color newColor)
        {
            if (!multiplyColor)
            {
                Gradient grad = new Gradient();
                grad.colorKeys = new GradientColorKey[] { new GradientColorKey(newColor, 0) };
                grad.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(newColor.a, 0) };
                return grad;
            }

            Gradient gradient = new Gradient();
            gradient.mode = oldGradient.mode;
            var oldColorKeys = oldGradient.colorKeys;
            var oldAlphaKeys = oldGradient.alphaKeys;
            var colorKeys = new GradientColorKey[oldColorKeys.Length];
            var alphaKeys = new GradientAlphaKey[oldAlphaKeys.Length];

            for (int i = 0; i < colorKeys.Length; i++)
            {
                if (multiplyColor)
                {
                    colorKeys[i] = oldColorKeys[i];
                    // Keys keep their times; colour channels are multiplied one by one.
                    colorKeys[i].color *= newColor;
                }
                else
                {
                    colorKeys[i].color = newColor;
                }
            }

            for (int i = 0; i < alphaKeys.Length; i++)
            {
                if (multiplyColor)
                {
                    alphaKeys[i] = oldAlphaKeys[i];
                    // Alpha keys are scaled only when applyAlpha is on, otherwise kept as they
                    // were.
                    if (applyAlpha) alphaKeys[i].alpha *= newColor.a;
                }
                else
                {
                    alphaKeys[i].alpha = newColor.a;
                }
            }

            gradient.colorKeys = colorKeys;
            gradient.alphaKeys = alphaKeys;

            return gradient;
        }

        /// <summary>
        /// Example: old (1, 0.5, 0.5, 0.8), new (0.5, 1, 0, 0.5); with multiplyColor gives (0.5,
        /// 0.5, 0, 0.4), without gives (0.5, 1, 0, 0.5); if applyAlpha is off, alpha becomes 0.8 in
        /// both cases.
        /// </summary>
        private Color TryMultColor(Color oldColor, Color newColor)
        {
            Color returnColor = newColor;

            if (multiplyColor)
            {
                returnColor = new Color(oldColor.r * newColor.r, oldColor.g * newColor.g, oldColor.b * newColor.b, oldColor.a * newColor.a);
            }

            if (!applyAlpha)
                returnColor.a = oldColor.a;

            return returnColor;
        }
    }

}
