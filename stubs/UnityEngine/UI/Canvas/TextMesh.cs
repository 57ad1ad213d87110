// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>3D text drawn by the MeshRenderer beside it; keeps what is set on it.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        private TextMesh()
        {
        }

        public string text { get; set; } = "";

        public Font font { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;

        public TextAlignment alignment { get; set; } = TextAlignment.Left;

        public float characterSize { get; set; } = 1f;

        public Color color { get; set; } = Color.white;

        public bool richText { get; set; } = true;
    }
}
