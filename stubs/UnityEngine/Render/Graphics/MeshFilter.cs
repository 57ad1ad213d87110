// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Holds the mesh a MeshRenderer draws.</summary>
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
