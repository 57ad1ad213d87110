// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A polyline: its points and look are kept; bounds enclose the points.</summary>
    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public bool useWorldSpace { get; set; } = true;

        public bool loop { get; set; }

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public float widthMultiplier { get; set; } = 1f;

        /// <summary>
        /// widthCurve is kept apart from startWidth and endWidth and starts null; in Unity the two
        /// widths are read from and written into this curve.
        /// </summary>
        public AnimationCurve widthCurve { get; set; }

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public int numCapVertices { get; set; }

        public int numCornerVertices { get; set; }

        public LineAlignment alignment { get; set; }

        public LineTextureMode textureMode { get; set; }

        /// <summary>Growing adds points at the origin; shrinking drops the last ones.</summary>
        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                while (m_Positions.Count > value)
                {
                    m_Positions.RemoveAt(m_Positions.Count - 1);
                }
                while (m_Positions.Count < value)
                {
                    m_Positions.Add(Vector3.zero);
                }
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            // An index outside the points throws here, from the list; Unity logs an error and
            // leaves the line unchanged.
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }

        internal override Bounds WorldBounds()
        {
            if (m_Positions.Count == 0)
            {
                return base.WorldBounds();
            }
            Matrix4x4 toWorld = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
            var box = new Bounds(toWorld.MultiplyPoint3x4(m_Positions[0]), Vector3.zero);
            foreach (Vector3 point in m_Positions)
            {
                box.Encapsulate(toWorld.MultiplyPoint3x4(point));
            }
            box.Expand(Mathf.Max(startWidth, endWidth) * widthMultiplier);
            return box;
        }
    }
}
