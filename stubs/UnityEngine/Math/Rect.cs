// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>2D rectangle given by its minimum corner (x, y) and size.</summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        private float m_XMin;
        private float m_YMin;
        private float m_Width;
        private float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public float x { get => m_XMin; set => m_XMin = value; }
        /// <summary>
        /// Only x can be set in this stub; Unity's Rect also lets y, width and height be set.
        /// </summary>
        public float y => m_YMin;
        public float width => m_Width;
        public float height => m_Height;
        public Vector2 size => new Vector2(m_Width, m_Height);
        public Vector2 center => new Vector2(m_XMin + m_Width * 0.5f, m_YMin + m_Height * 0.5f);
        public Vector2 min => new Vector2(xMin, yMin);
        public Vector2 max => new Vector2(xMax, yMax);

        /// <summary>
        /// The edge properties are read-only here, while Unity's can be set (setting xMin there
        /// moves the left edge and keeps xMax).
        /// </summary>
        public float xMin => m_XMin;
        public float yMin => m_YMin;
        public float xMax => m_Width + m_XMin;
        public float yMax => m_Height + m_YMin;

        /// <summary>True when point lies inside (left/bottom edges included, right/top excluded).</summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);

        public bool Equals(Rect other)
        {
            return m_XMin.Equals(other.m_XMin) && m_YMin.Equals(other.m_YMin) && m_Width.Equals(other.m_Width) && m_Height.Equals(other.m_Height);
        }

        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
