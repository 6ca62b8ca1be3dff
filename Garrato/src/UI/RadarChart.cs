using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace Garrato.UI
{
    /// <summary>
    /// A radar (spider) chart: one axis per parameter, evenly spaced clockwise from the top, each
    /// value the distance from the centre in units of radius. The closed outline is drawn by a
    /// UILineRenderer.
    /// </summary>
    public class RadarChart : MonoBehaviour
    {
        public UILineRenderer line;
        public float radius = 100f;

        [SerializeField]
        private float[] parameters = new float[0];

        public IReadOnlyList<float> Parameters => parameters;

        public void SetParameters(float[] values)
        {
            parameters = values != null ? (float[])values.Clone() : new float[0];
            if (line == null) line = GetComponent<UILineRenderer>();
            if (line == null) return;

            // The first corner is repeated at the end to close the outline.
            Vector2[] points = new Vector2[parameters.Length > 0 ? parameters.Length + 1 : 0];
            for (int i = 0; i < parameters.Length; i++)
            {
                points[i] = GetPoint(i);
            }
            if (parameters.Length > 0) points[parameters.Length] = points[0];
            line.Points = points;
        }

        /// <summary>
        /// Corner of one axis in local space.
        /// </summary>
        public Vector2 GetPoint(int index)
        {
            float angle = Mathf.PI * 0.5f - index * Mathf.PI * 2f / parameters.Length;
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (parameters[index] * radius);
        }
    }
}
