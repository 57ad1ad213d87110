// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>One mesh part to join in Mesh.CombineMeshes.</summary>
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }
}
