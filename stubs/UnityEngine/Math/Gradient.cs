// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>Colour ramp over 0..1 from colour keys and alpha keys; kept as data for the renderers.</summary>
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys =
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        };

        private GradientAlphaKey[] m_AlphaKeys =
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (GradientColorKey[])colorKeys.Clone();
            m_AlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }
}
