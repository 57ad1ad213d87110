/*
 * Draws an integer sample series as a stepped line inside this UI element's rect. SetSamples
 * stores the array and line color and marks the vertices dirty, so Unity later calls
 * OnPopulateMesh. That method scales the samples between their min and max into the padded rect
 * and builds each step as horizontal, vertical and horizontal quads through AddSegment.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    internal sealed class PingSparkline : MaskableGraphic
    {
        /// <summary>
        /// Half the line width, since quads extend this far on both sides; insetting the rect by it
        /// keeps the line's edges inside.
        /// </summary>
        private const float Stroke = 1.35f;
        private int[] _samples = Array.Empty<int>();

        public void SetSamples(int[] samples, Color lineColor)
        {
            // A null array becomes empty, so OnPopulateMesh draws nothing.
            _samples = samples ?? Array.Empty<int>();
            color = lineColor;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (_samples.Length == 0) return;
            var min = _samples[0];
            var max = _samples[0];
            for (var index = 1; index < _samples.Length; index++)
            {
                min = Mathf.Min(min, _samples[index]); max = Mathf.Max(max, _samples[index]);
            }
            // At least 1, so the division in Point cannot divide by zero.
            var range = Mathf.Max(1f, max - min);
            var bounds = rectTransform.rect;
            var left = bounds.xMin + Stroke; var right = bounds.xMax - Stroke;
            var bottom = bounds.yMin + Stroke; var top = bounds.yMax - Stroke;
            // A single sample becomes a 7-unit tick at the right edge, centered vertically.
            if (_samples.Length == 1)
            {
                var y = (bottom + top) * .5f;
                AddSegment(vh, new Vector2(right - 7f, y), new Vector2(right, y));
                return;
            }
            // For example, 5 samples across a padded width of 100 give a step of 25, so x offsets
            // are 0, 25, 50, 75 and 100.
            var step = (right - left) / (_samples.Length - 1);
            Vector2 Point(int index)
            {
                // When all samples are equal, every point sits at mid-height; otherwise with min
                // 20 and max 60, a sample of 40 maps to 0.5.
                var normal = max == min ? .5f : (float)(_samples[index] - min) / range; return new Vector2(left + step * index, Mathf.Lerp(bottom, top, normal));
            }
            var previous = Point(0);
            for (var index = 1; index < _samples.Length; index++)
            {
                var current = Point(index);
                var middle = (previous.x + current.x) * .5f; var a = new Vector2(middle, previous.y); var b = new Vector2(middle, current.y);
                AddSegment(vh, previous, a); AddSegment(vh, a, b); AddSegment(vh, b, current); previous = current;
            }
        }

        private void AddSegment(VertexHelper vh, Vector2 from, Vector2 to)
        {
            // Skips zero-length parts, such as the vertical piece when two neighbours are equal.
            var delta = to - from; if (delta.sqrMagnitude < .0001f) return;
            var normal = new Vector2(-delta.y, delta.x).normalized * Stroke;
            var start = vh.currentVertCount; var vertex = UIVertex.simpleVert; vertex.color = color;
            vertex.position = from - normal; vh.AddVert(vertex); vertex.position = from + normal; vh.AddVert(vertex);
            vertex.position = to + normal; vh.AddVert(vertex); vertex.position = to - normal; vh.AddVert(vertex);
            // Indices are offset by start so the two triangles use only the four vertices just
            // added.
            vh.AddTriangle(start, start + 1, start + 2); vh.AddTriangle(start, start + 2, start + 3);
        }
    }
}
