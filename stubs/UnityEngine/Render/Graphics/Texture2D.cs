// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>A CPU-side image: the pixel arrays are real, Apply only marks the upload.</summary>
    public sealed class Texture2D : Texture
    {
        private bool m_Readable = true;

        /// <summary>Also how Resources makes a loaded image (found by reflection).</summary>
        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Allocate(width, height);
        }

        public void SetPixels(Color[] colors)
        {
            CheckLength(colors.Length);
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckLength(colors.Length);
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = colors[i];
            }
        }

        public Color32[] GetPixels32()
        {
            CheckReadable();
            var result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = m_Pixels[i];
            }
            return result;
        }

        /// <summary>Copies a block of the active RenderTexture's pixels into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            if (from == null)
            {
                throw new InvalidOperationException("ReadPixels needs an active RenderTexture.");
            }
            from.Create();
            int sx = (int)source.x;
            int sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int fx = sx + x;
                    int fy = sy + y;
                    int tx = destX + x;
                    int ty = destY + y;
                    if (fx < 0 || fy < 0 || fx >= from.m_Width || fy >= from.m_Height
                        || tx < 0 || ty < 0 || tx >= m_Width || ty >= m_Height)
                    {
                        continue;
                    }
                    m_Pixels[ty * m_Width + tx] = from.m_Pixels[fy * from.m_Width + fx];
                }
            }
        }

        public void Apply()
        {
            Apply(true, false);
        }

        public void Apply(bool updateMipmaps)
        {
            Apply(updateMipmaps, false);
        }

        /// <summary>Nothing to upload; a texture made no longer readable refuses later reads.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
            {
                m_Readable = false;
            }
        }

        /// <summary>
        /// No PNG is written by any caller here, so this hands back the raw pixels as RGBA bytes,
        /// bottom row first, rather than an encoded image.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            CheckReadable();
            var bytes = new byte[m_Pixels.Length * 4];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                bytes[i * 4] = c.r;
                bytes[i * 4 + 1] = c.g;
                bytes[i * 4 + 2] = c.b;
                bytes[i * 4 + 3] = c.a;
            }
            return bytes;
        }

        private void CheckLength(int length)
        {
            if (length != m_Pixels.Length)
            {
                throw new ArgumentException("Texture2D " + name + ": " + length + " pixels given for " + m_Width + "x" + m_Height + ".");
            }
        }

        private void CheckReadable()
        {
            if (!m_Readable)
            {
                throw new InvalidOperationException("Texture2D " + name + " is not readable.");
            }
        }
    }
}
