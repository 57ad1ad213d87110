// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.UI
{
    /// <summary>A component that changes the geometry of the Graphic beside it after the graphic builds it.</summary>
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }
}
