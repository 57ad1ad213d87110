// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>The component a UI graphic hands its geometry to for drawing; nothing is drawn headless.</summary>
    public sealed class CanvasRenderer : Component
    {
        private CanvasRenderer()
        {
        }
    }
}
