// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Adds a copy of the geometry behind it, offset by effectDistance and tinted effectColor.</summary>
    public class Shadow : BaseMeshEffect
    {
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; MarkGraphicDirty(); }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set { m_EffectDistance = value; MarkGraphicDirty(); }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }
            List<UIVertex> source = new List<UIVertex>();
            vh.GetUIVertexStream(source);
            List<UIVertex> result = new List<UIVertex>();
            foreach (Vector2 offset in Offsets())
            {
                AppendCopy(source, result, offset);
            }
            result.AddRange(source);
            vh.Clear();
            vh.AddUIVertexTriangleStream(result);
        }

        /// <summary>The offsets of the copies drawn behind the original.</summary>
        protected virtual IEnumerable<Vector2> Offsets()
        {
            yield return m_EffectDistance;
        }

        private void AppendCopy(List<UIVertex> source, List<UIVertex> into, Vector2 offset)
        {
            foreach (UIVertex vertex in source)
            {
                UIVertex copy = vertex;
                copy.position = vertex.position + new Vector3(offset.x, offset.y, 0f);
                Color tint = m_EffectColor;
                tint.a *= vertex.color.a / 255f;
                copy.color = tint;
                into.Add(copy);
            }
        }
    }
}
