// Stand-in for UnityEngine.Canvas, CanvasGroup and RectTransformUtility (the UI's drawing roots,
// their group settings and rect helpers), which no registry serves. Nothing is drawn: a canvas
// and a group keep the sorting and the settings that the code sets. Called members only.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private string m_SortingLayerName = "Default";

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }

        /// <summary>The topmost canvas among this one and its parents.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    root = t.GetComponent<Canvas>() ?? root;
                }
                return root;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Mirrors a rect's alignment on an axis (0: x, 1: y): its pivot, and unless keepPositioning
        /// its anchors and anchored position within the parent; children (recursive) are mirrored
        /// within it.
        /// </summary>
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            if (rect == null)
            {
                return;
            }
            if (recursive)
            {
                foreach (Transform child in rect)
                {
                    FlipLayoutOnAxis(child as RectTransform, axis, false, true);
                }
            }
            rect.pivot = UIAxis.With(rect.pivot, axis, 1f - UIAxis.Get(rect.pivot, axis));
            if (keepPositioning)
            {
                return;
            }
            rect.anchoredPosition = UIAxis.With(rect.anchoredPosition, axis, -UIAxis.Get(rect.anchoredPosition, axis));
            float min = UIAxis.Get(rect.anchorMin, axis);
            rect.anchorMin = UIAxis.With(rect.anchorMin, axis, 1f - UIAxis.Get(rect.anchorMax, axis));
            rect.anchorMax = UIAxis.With(rect.anchorMax, axis, 1f - min);
        }
    }

    // One component of a Vector2 by axis (0: x, 1: y).
    internal static class UIAxis
    {
        internal static float Get(Vector2 v, int axis)
        {
            return axis == 0 ? v.x : v.y;
        }

        internal static Vector2 With(Vector2 v, int axis, float value)
        {
            return axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);
        }
    }
}
