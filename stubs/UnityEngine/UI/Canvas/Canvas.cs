// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// The root of a UI tree. A screen-space root canvas sizes its RectTransform to the screen divided by
    /// the scale factor and sits with its centre at the screen's centre, scaled so that one world unit is
    /// one pixel: canvas points and screen pixels then map through the ordinary transform.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        private float m_ScaleFactor = 1f;
        private int m_SortingOrder;
        private bool m_Driving;

        private Canvas()
        {
        }

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public bool overrideSorting { get; set; }

        public Camera worldCamera { get; set; }

        /// <summary>Set directly, or worked out by an enabled CanvasScaler on the same object.</summary>
        public float scaleFactor
        {
            get
            {
                CanvasScaler scaler = GetComponent<CanvasScaler>();
                return scaler != null && scaler.enabled && isRootCanvas && m_RenderMode != RenderMode.WorldSpace
                    ? scaler.ComputeScaleFactor()
                    : m_ScaleFactor;
            }
            set { m_ScaleFactor = value > 0f ? value : m_ScaleFactor; }
        }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        /// <summary>The order the canvas draws in: its own when root or overriding, else its root's.</summary>
        internal int EffectiveSortingOrder
        {
            get { return isRootCanvas || overrideSorting ? m_SortingOrder : rootCanvas.m_SortingOrder; }
        }

        /// <summary>Rebuilds every UI graphic whose geometry is out of date.</summary>
        public static void ForceUpdateCanvases()
        {
            CanvasUpdateRegistry.PerformUpdate();
        }

        /// <summary>Called by the RectTransform before it reports its rectangle.</summary>
        internal void DriveRootRect()
        {
            if (m_Driving || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas)
            {
                return;
            }
            m_Driving = true;
            try
            {
                float scale = scaleFactor;
                RectTransform rt = (RectTransform)transform;
                Vector2 size = new Vector2(Screen.width / scale, Screen.height / scale);
                if (rt.anchorMin != Vector2.zero || rt.anchorMax != Vector2.zero || rt.pivot != new Vector2(0.5f, 0.5f)
                    || rt.sizeDelta != size)
                {
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.zero;
                    rt.pivot = new Vector2(0.5f, 0.5f);
                    rt.sizeDelta = size;
                }
                rt.localScale = new Vector3(scale, scale, scale);
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            }
            finally
            {
                m_Driving = false;
            }
        }
    }
}
