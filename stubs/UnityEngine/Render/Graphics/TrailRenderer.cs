// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>A trail behind a moving object: only its settings are kept, no points are recorded.</summary>
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;

        public float minVertexDistance { get; set; } = 0.1f;

        public bool emitting { get; set; } = true;

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public AnimationCurve widthCurve { get; set; }

        public Gradient colorGradient { get; set; }

        public int numCapVertices { get; set; }

        public LineTextureMode textureMode { get; set; }

        /// <summary>Removes the trail's points; none are kept since nothing is drawn.</summary>
        public void Clear()
        {
        }
    }
}
