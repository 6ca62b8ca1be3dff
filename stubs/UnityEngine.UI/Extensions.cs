// Stand-in for the Unity UI Extensions package (namespace UnityEngine.UI.Extensions): the game only imports it; one line graphic lives here.
namespace UnityEngine.UI.Extensions
{
    /// <summary>A polyline drawn in a RectTransform; points are in local units.</summary>
    public class UILineRenderer : MaskableGraphic
    {
        Vector2[] m_Points = new Vector2[0];
        public Vector2[] Points { get { return m_Points; } set { m_Points = value ?? new Vector2[0]; SetAllDirty(); } }
        public float LineThickness { get; set; } = 2f;
        public bool RelativeSize { get; set; }
        public bool LineList { get; set; }
        public bool LineCaps { get; set; }
    }
}
