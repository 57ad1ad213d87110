// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>The one GPU operation the game calls, done on the pixel arrays.</summary>
    public static class Graphics
    {
        /// <summary>Copies source into dest, resampled to dest's size (nearest pixel).</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture target = dest ?? RenderTexture.active;
            if (source == null || target == null)
            {
                return;
            }
            target.Create();
            for (int y = 0; y < target.m_Height; y++)
            {
                for (int x = 0; x < target.m_Width; x++)
                {
                    target.m_Pixels[y * target.m_Width + x] =
                        source.SampleNearest((x + 0.5f) / target.m_Width, (y + 0.5f) / target.m_Height);
                }
            }
        }
    }
}
