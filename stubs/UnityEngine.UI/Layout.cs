// Stand-in for UnityEngine.UI's layout (LayoutGroup, HorizontalOrVerticalLayoutGroup, CanvasScaler,
// with UnityEngine's RectOffset and TextAnchor), which no registry serves. A layout group lays out
// its active RectTransform children in its LateUpdate, as Unity does before the canvas draws:
// they keep their own sizes and are placed in a row or column from the padded start corner, with
// spacing, aligned by childAlignment. A canvas scaler keeps its settings; nothing is drawn, so
// there is no scale to work out. Called members only.
#pragma warning disable 0649 // serialized fields: set by the serializer
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        // The padding before the children on an axis (left, top), and on both sides.
        internal int Start(int axis) { return axis == 0 ? m_Left : m_Top; }
        internal int Total(int axis) { return axis == 0 ? m_Left + m_Right : m_Top + m_Bottom; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        [SerializeField] private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        internal readonly List<RectTransform> rectChildren = new List<RectTransform>();

        internal RectOffset padding { get { return m_Padding ?? new RectOffset(); } }

        // 0 for left or top, 0.5 for centre, 1 for right or bottom.
        internal float Alignment(int axis)
        {
            return (axis == 0 ? (int)m_ChildAlignment % 3 : (int)m_ChildAlignment / 3) * 0.5f;
        }

        /// <summary>Gathers the children to lay out: the active ones with a RectTransform.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            rectChildren.Clear();
            foreach (Transform child in transform)
            {
                if (child is RectTransform && child.gameObject.activeInHierarchy)
                {
                    rectChildren.Add((RectTransform)child);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        private void LateUpdate()
        {
            CalculateLayoutInputHorizontal();
            SetLayoutHorizontal();
            CalculateLayoutInputVertical();
            SetLayoutVertical();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        private readonly float[] _total = new float[2];

        /// <summary>
        /// The children's size on an axis (0: x, 1: y): summed with spacing along the group's own
        /// axis (y when isVertical), the largest across it.
        /// </summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            bool along = (axis == 1) == isVertical;
            float total = 0f;
            foreach (RectTransform child in rectChildren)
            {
                float size = UIAxis.Get(child.rect.size, axis);
                total = along ? total + size : Mathf.Max(total, size);
            }
            if (along && rectChildren.Count > 1)
            {
                total += m_Spacing * (rectChildren.Count - 1);
            }
            _total[axis] = total;
        }

        /// <summary>Places the children on an axis, from the group's left or top edge inside the padding.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            bool along = (axis == 1) == isVertical;
            Rect r = ((RectTransform)transform).rect;
            float inner = UIAxis.Get(r.size, axis) - padding.Total(axis);
            float offset = padding.Start(axis) + (inner - _total[axis]) * Alignment(axis);
            foreach (RectTransform child in rectChildren)
            {
                float size = UIAxis.Get(child.rect.size, axis);
                float start = along ? offset : padding.Start(axis) + (inner - size) * Alignment(axis);
                // The engine's RectTransform sets its anchored position from the parent's pivot.
                float pivot = UIAxis.Get(child.pivot, axis);
                float position = axis == 0 ? r.xMin + start + size * pivot : r.yMax - start - size * (1f - pivot);
                child.anchoredPosition = UIAxis.With(child.anchoredPosition, axis, position);
                offset += size + m_Spacing;
            }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float m_MatchWidthOrHeight;

        public Vector2 referenceResolution { get { return m_ReferenceResolution; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        // Unity scales the canvas to the screen here each frame; nothing is drawn here.
        protected virtual void Update()
        {
        }
    }
}
