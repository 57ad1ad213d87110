// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>A light's settings, kept as set.</summary>
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public LightShadows shadows { get; set; }

        public float shadowStrength { get; set; } = 1f;

        public float shadowBias { get; set; } = 0.05f;

        public float shadowNormalBias { get; set; } = 0.4f;
    }
}
