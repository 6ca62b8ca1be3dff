/*
 * Gives the spawned volume its own copy of the profile and writes each float and vector override,
 * evaluated at Level, into the matching parameter of that copy. ApplyValues finishes the copy
 * before any lookup, so every override lands on cloned components. FindParameter resolves an id to
 * a typed parameter by reflection over those components. Vector overrides try Vector3, then
 * Vector4, then Color parameters before being reported as missing.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato
{
    public partial class SpawnPostProcessEffect
    {
        /// <summary>
        /// Writes the levelled overrides into the spawned volume. The volume first gets its own
        /// copy of the profile so the shared asset is left untouched. An id names a parameter
        /// field of one of the profile's effects, either "Effect.field" (for example
        /// "Vignette.intensity") or just "field" for the first effect that has it; unknown ids are
        /// reported and skipped.
        /// </summary>
        private void ApplyValues()
        {
            // Without a spawned volume or a source profile, nothing is copied and no override is
            // applied.
            if (spawnedVolume == null || profile == null)
                return;

            VolumeProfile copy = ScriptableObject.CreateInstance<VolumeProfile>();
            copy.name = profile.name + " (Overrides)";
            // Each component is cloned so that overriding its parameters leaves the profile
            // asset's components unchanged; null entries are dropped from the copy.
            foreach (VolumeComponent component in profile.components)
            {
                if (component != null)
                    copy.components.Add(UnityEngine.Object.Instantiate(component));
            }
            spawnedVolume.profile = copy;

            foreach (FloatOverride floatOverride in floatOverrides)
            {
                if (floatOverride == null) continue;
                // The lookup runs against the copy, not the source profile, so the parameter found
                // belongs to the spawned volume.
                VolumeParameter<float> parameter = FindParameter<float>(copy, floatOverride.id);
                if (parameter != null)
                    parameter.Override(floatOverride.value.GetValue(Level));
                else
                    Debug.LogWarning("SpawnPostProcessEffect: no float parameter '" + floatOverride.id + "' in " + profile.name);
            }

            foreach (Vector3Override vectorOverride in vectorOverrides)
            {
                if (vectorOverride == null) continue;
                Vector3 value = vectorOverride.value.GetValue(Level);
                VolumeParameter<Vector3> parameter = FindParameter<Vector3>(copy, vectorOverride.id);
                if (parameter != null)
                {
                    parameter.Override(value);
                    continue;
                }
                // Colour and 4D parameters take the vector as their first three channels.
                VolumeParameter<Vector4> parameter4 = FindParameter<Vector4>(copy, vectorOverride.id);
                if (parameter4 != null)
                {
                    // The fourth channel keeps its current value: (1, 0.5, 0) on a parameter
                    // holding w = 0.3 becomes (1, 0.5, 0, 0.3).
                    parameter4.Override(new Vector4(value.x, value.y, value.z, parameter4.value.w));
                    continue;
                }
                VolumeParameter<Color> colorParameter = FindParameter<Color>(copy, vectorOverride.id);
                // Alpha is kept the same way, so only red, green and blue come from the vector.
                if (colorParameter != null)
                    colorParameter.Override(new Color(value.x, value.y, value.z, colorParameter.value.a));
                else
                    Debug.LogWarning("SpawnPostProcessEffect: no vector parameter '" + vectorOverride.id + "' in " + profile.name);
            }

            copy.isDirty = true;
        }

        private static VolumeParameter<T> FindParameter<T>(VolumeProfile volumeProfile, string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            string componentName = null;
            string fieldName = id;
            // The last dot splits the id: "Vignette.intensity" gives component "Vignette" and
            // field "intensity". With no dot, componentName stays null and every component is
            // searched.
            int dot = id.LastIndexOf('.');
            if (dot >= 0)
            {
                componentName = id.Substring(0, dot);
                fieldName = id.Substring(dot + 1);
            }

            foreach (VolumeComponent component in volumeProfile.components)
            {
                if (component == null) continue;
                Type type = component.GetType();
                // The component name is compared, ignoring case, with the class name alone,
                // without its namespace.
                if (componentName != null && !string.Equals(type.Name, componentName, StringComparison.OrdinalIgnoreCase))
                    continue;

                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
                // A field that exists but holds another parameter type does not end the search;
                // the loop goes on to the next component, so a bare field name resolves to the
                // first component whose public or private field of that name has type T.
                if (field != null && field.GetValue(component) is VolumeParameter<T> parameter)
                    return parameter;
            }
            return null;
        }
    }
}
