// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>Colour ramp over 0..1 from colour keys and alpha keys, blended linearly.</summary>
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
            Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float time)
        {
            GradientColorKey[] keys = m_ColorKeys;
            if (keys.Length == 0) return Color.white;
            if (time <= keys[0].time) return keys[0].color;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    return Color.Lerp(keys[i - 1].color, keys[i].color, t);
                }
            }
            return keys[keys.Length - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            GradientAlphaKey[] keys = m_AlphaKeys;
            if (keys.Length == 0) return 1f;
            if (time <= keys[0].time) return keys[0].alpha;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    return Mathf.Lerp(keys[i - 1].alpha, keys[i].alpha, t);
                }
            }
            return keys[keys.Length - 1].alpha;
        }
    }
}
