// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the visible UI elements: colour, material, raycast target and geometry. When marked dirty
    /// the geometry is rebuilt through OnPopulateMesh and then the IMeshModifier components beside it.
    /// Nothing is drawn.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly VertexHelper s_VertexHelper = new VertexHelper();

        private Color m_Color = Color.white;
        private Material m_Material;

        public virtual Color color
        {
            get { return m_Color; }
            set { SetField(ref m_Color, value); }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { SetField(ref m_Material, value); }
        }

        public virtual bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The nearest canvas this graphic lies under.</summary>
        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        public virtual void SetVerticesDirty()
        {
            if (IsActive())
            {
                CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
            }
        }

        internal void Rebuild()
        {
            VertexHelper vh = s_VertexHelper;
            vh.Clear();
            OnPopulateMesh(vh);
            List<Component> components = new List<Component>();
            GetComponents(components);
            foreach (Component component in components)
            {
                Behaviour behaviour = component as Behaviour;
                if (component is IMeshModifier modifier && (behaviour == null || behaviour.isActiveAndEnabled))
                {
                    modifier.ModifyMesh(vh);
                }
            }
        }

        /// <summary>By default one quad over the rectangle in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            AddQuad(vh, r.min, r.max, color, Vector2.zero, Vector2.one);
        }

        internal static void AddQuad(VertexHelper vh, Vector2 min, Vector2 max, Color32 color, Vector2 uvMin, Vector2 uvMax)
        {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(min.x, min.y, 0f), color, new Vector2(uvMin.x, uvMin.y));
            vh.AddVert(new Vector3(min.x, max.y, 0f), color, new Vector2(uvMin.x, uvMax.y));
            vh.AddVert(new Vector3(max.x, max.y, 0f), color, new Vector2(uvMax.x, uvMax.y));
            vh.AddVert(new Vector3(max.x, min.y, 0f), color, new Vector2(uvMax.x, uvMin.y));
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start + 2, start + 3, start);
        }

        /// <summary>Assigns a property and marks the geometry dirty when the value changed.</summary>
        internal void SetField<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            SetVerticesDirty();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetVerticesDirty();
        }
    }
}
