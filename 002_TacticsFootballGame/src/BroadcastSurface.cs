/*
 * Builds a UI mesh from flat-coloured quads with zero UVs. With Screen set, it draws a dark panel
 * tiled every 4 units with small dots that brighten toward the horizontal centre, edged by a dark
 * top line and a pale bottom line. Otherwise it draws two pairs of translucent slanted stripes,
 * one pair inset from each side.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    internal sealed class BroadcastSurface : MaskableGraphic
    {
        public bool Screen;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect rect = rectTransform.rect;
            if (Screen)
            {
                Quad(vh, rect.xMin, rect.yMin, rect.width, rect.height, 0f, new Color(0.012f, 0.018f, 0.027f));
                for (float y = rect.yMin + 2f; y < rect.yMax - 2f; y += 4f)
                {
                    for (float x = rect.xMin + 2f; x < rect.xMax - 2f; x += 4f)
                    {
                        // This is 1 at the horizontal centre and 0 at either edge: in a 200-wide
                        // rect, x 50 units from the centre gives 1 - 50/100 = 0.5.
                        float centerLift = 1f - Mathf.Clamp01(Mathf.Abs(x - rect.center.x) / (rect.width * 0.5f));
                        Quad(vh, x, y, 1.4f, 1.4f, 0f, new Color(0.06f + centerLift * 0.025f, 0.07f + centerLift * 0.02f, 0.085f));
                    }
                }
                Quad(vh, rect.xMin, rect.yMax - 1f, rect.width, 1f, 0f, new Color(0f, 0f, 0f, 0.8f));
                Quad(vh, rect.xMin, rect.yMin, rect.width, 1f, 0f, new Color(0.30f, 0.36f, 0.42f, 0.50f));
                return;
            }

            float stripe = Mathf.Min(100f, rect.width * 0.1f);
            float skew = rect.height * 0.65f;
            Quad(vh, rect.xMin + 28f, rect.yMin, stripe, rect.height, skew, new Color(0f, 0f, 0f, 0.18f));
            Quad(vh, rect.xMin + 28f, rect.yMin, 24f, rect.height, skew, new Color(1f, 1f, 1f, 0.16f));
            // Subtracting skew keeps the leaning right-hand stripes inside the rect.
            Quad(vh, rect.xMax - 28f - stripe - skew, rect.yMin, stripe, rect.height, skew, new Color(0f, 0f, 0f, 0.18f));
            Quad(vh, rect.xMax - 52f - skew, rect.yMin, 24f, rect.height, skew, new Color(1f, 1f, 1f, 0.16f));
        }

        private static void Quad(VertexHelper vh, float x, float y, float w, float h, float skew, Color tint)
        {
            // Indices are offset by the current vertex count so quads stack in one helper; the top
            // vertices shift right by skew, which makes a parallelogram.
            int i = vh.currentVertCount;
            vh.AddVert(new Vector3(x, y, 0f), tint, Vector2.zero);
            vh.AddVert(new Vector3(x + skew, y + h, 0f), tint, Vector2.zero);
            vh.AddVert(new Vector3(x + w + skew, y + h, 0f), tint, Vector2.zero);
            vh.AddVert(new Vector3(x + w, y, 0f), tint, Vector2.zero);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }
    }
}
