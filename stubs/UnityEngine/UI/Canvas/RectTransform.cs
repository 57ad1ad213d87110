// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>
    /// A Transform with a rectangle laid out against its parent's rectangle: anchors (fractions of the
    /// parent), pivot (fraction of itself), anchored position and size delta. The local position is the
    /// pivot's place in the parent; the anchored position is that place relative to the anchor reference.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        private RectTransform()
        {
        }

        public Rect rect
        {
            get
            {
                DriveFromCanvas();
                return RectIn(ParentRect());
            }
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { ChangeLayout(value, m_AnchorMax, m_Pivot, m_SizeDelta); }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { ChangeLayout(m_AnchorMin, value, m_Pivot, m_SizeDelta); }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { ChangeLayout(m_AnchorMin, m_AnchorMax, value, m_SizeDelta); }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { ChangeLayout(m_AnchorMin, m_AnchorMax, m_Pivot, value); }
        }

        public Vector2 anchoredPosition
        {
            get { return AnchoredIn(ParentRect()); }
            set { SetAnchoredIn(ParentRect(), value); }
        }

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get { return anchoredPosition - m_SizeDelta * m_Pivot; }
            set
            {
                Vector2 shift = value - offsetMin;
                Vector2 position = anchoredPosition;
                sizeDelta = m_SizeDelta - shift;
                anchoredPosition = position + shift * (Vector2.one - m_Pivot);
            }
        }

        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get { return anchoredPosition + m_SizeDelta * (Vector2.one - m_Pivot); }
            set
            {
                Vector2 shift = value - offsetMax;
                Vector2 position = anchoredPosition;
                sizeDelta = m_SizeDelta + shift;
                anchoredPosition = position + shift * m_Pivot;
            }
        }

        private void DriveFromCanvas()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.DriveRootRect();
            }
        }

        private Rect ParentRect()
        {
            RectTransform parentRect = m_Parent as RectTransform;
            return parentRect != null ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
        }

        private Rect RectIn(Rect parentRect)
        {
            Vector2 size = parentRect.size * (m_AnchorMax - m_AnchorMin) + m_SizeDelta;
            return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
        }

        /// <summary>The point in the parent the anchored position is measured from.</summary>
        private Vector2 AnchorReference(Rect parentRect)
        {
            return parentRect.min + parentRect.size * (m_AnchorMin + (m_AnchorMax - m_AnchorMin) * m_Pivot);
        }

        private Vector2 AnchoredIn(Rect parentRect)
        {
            return new Vector2(m_LocalPosition.x, m_LocalPosition.y) - AnchorReference(parentRect);
        }

        private void SetAnchoredIn(Rect parentRect, Vector2 anchored)
        {
            Vector2 p = AnchorReference(parentRect) + anchored;
            m_LocalPosition = new Vector3(p.x, p.y, m_LocalPosition.z);
        }

        /// <summary>
        /// Applies new anchors, pivot and size while keeping the anchored position, then moves the
        /// children so that theirs stay too, as the engine keeps a layout when a rectangle changes.
        /// </summary>
        private void ChangeLayout(Vector2 newAnchorMin, Vector2 newAnchorMax, Vector2 newPivot, Vector2 newSizeDelta)
        {
            Rect parentRect = ParentRect();
            Vector2 anchored = AnchoredIn(parentRect);
            Rect before = RectIn(parentRect);
            m_AnchorMin = newAnchorMin;
            m_AnchorMax = newAnchorMax;
            m_Pivot = newPivot;
            m_SizeDelta = newSizeDelta;
            SetAnchoredIn(parentRect, anchored);
            KeepChildrenAnchored(before, RectIn(parentRect));
        }

        private void KeepChildrenAnchored(Rect before, Rect after)
        {
            if (before == after)
            {
                return;
            }
            foreach (Transform child in m_Children)
            {
                RectTransform rt = child as RectTransform;
                if (rt == null)
                {
                    continue;
                }
                Vector2 anchored = rt.AnchoredIn(before);
                Rect childBefore = rt.RectIn(before);
                rt.SetAnchoredIn(after, anchored);
                rt.KeepChildrenAnchored(childBefore, rt.RectIn(after));
            }
        }
    }
}
