// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A render target kept as a pixel array: Graphics.Blit fills it, ReadPixels reads it.</summary>
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_TemporaryPool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public int antiAliasing { get; set; } = 1;

        /// <summary>Allocates the pixel store (done on first use too, as the engine does).</summary>
        public bool Create()
        {
            if (m_Pixels.Length != m_Width * m_Height)
            {
                Allocate(m_Width, m_Height);
            }
            return true;
        }

        /// <summary>Frees the pixel store; the size and settings stay.</summary>
        public void Release()
        {
            m_Pixels = new Color[0];
        }

        /// <summary>Reuses a released temporary target of the same size, else makes one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            for (int i = 0; i < s_TemporaryPool.Count; i++)
            {
                RenderTexture pooled = s_TemporaryPool[i];
                if (pooled != null && pooled.m_Width == width && pooled.m_Height == height && pooled.format == format)
                {
                    s_TemporaryPool.RemoveAt(i);
                    pooled.depth = depthBuffer;
                    return pooled;
                }
            }
            var target = new RenderTexture(width, height, depthBuffer, format);
            target.Create();
            return target;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_TemporaryPool.Contains(temp))
            {
                s_TemporaryPool.Add(temp);
            }
        }
    }
}
