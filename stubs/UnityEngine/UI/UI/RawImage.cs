// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.UI
{
    /// <summary>Shows a texture, or the part of it given by uvRect.</summary>
    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { SetField(ref m_Texture, value); }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { SetField(ref m_UVRect, value); }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            AddQuad(vh, r.min, r.max, color, m_UVRect.min, m_UVRect.max);
        }
    }
}
