// Stand-in for UnityEngine.RectTransform (engine core, UI): plain; keeps its anchors, pivot, size and anchored position, places itself in its parent's rectangle from them and gives its rectangle and corners.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition;
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; Place(); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; Place(); } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; Place(); } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; Place(); } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; Place(); } }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - m_SizeDelta * m_Pivot;
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += offset * (Vector2.one - m_Pivot);
                Place();
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + m_SizeDelta * (Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += offset * m_Pivot;
                Place();
            }
        }

        /// <summary>The rectangle in local space: the size the anchors give in the parent's rectangle plus sizeDelta, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = m_SizeDelta + (m_AnchorMax - m_AnchorMin) * ParentRect.size;
                return new Rect(-(size * m_Pivot), size);
            }
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>localPosition follows the anchored position: the anchor reference point in the parent's rectangle plus anchoredPosition.</summary>
        void Place()
        {
            Rect parentRect = ParentRect;
            Vector2 anchor = m_AnchorMin + (m_AnchorMax - m_AnchorMin) * m_Pivot;
            Vector2 reference = parentRect.min + parentRect.size * anchor;
            Vector3 p = localPosition;
            localPosition = new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, p.z);
        }

        /// <summary>Fills the four corners (bottom left, top left, top right, bottom right) in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        public void ForceUpdateRectTransforms() => Place();
    }
}
