// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Base of the textures: a size, sampling settings and a plain pixel array.</summary>
    public class Texture : Object
    {
        /// <summary>Row-major pixels, bottom row first, as the engine's pixel arrays are.</summary>
        internal Color[] m_Pixels = new Color[0];
        internal int m_Width;
        internal int m_Height;

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapModeU { get; set; }

        public TextureWrapMode wrapModeV { get; set; }

        /// <summary>Reads as the U mode; setting it sets both.</summary>
        public TextureWrapMode wrapMode
        {
            get { return wrapModeU; }
            set
            {
                wrapModeU = value;
                wrapModeV = value;
            }
        }

        public int anisoLevel { get; set; } = 1;

        internal void Allocate(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color[w * h];
        }

        /// <summary>Nearest pixel at normalized coordinates, clamped to the edges (clear when there are no pixels).</summary>
        internal Color SampleNearest(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0 || m_Pixels.Length != m_Width * m_Height)
            {
                return Color.clear;
            }
            int x = Mathf.Clamp((int)(u * m_Width), 0, m_Width - 1);
            int y = Mathf.Clamp((int)(v * m_Height), 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }
    }
}
