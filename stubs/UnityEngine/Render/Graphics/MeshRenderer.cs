// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Draws the mesh of the MeshFilter beside it (here: only its bounds are worked out).</summary>
    public class MeshRenderer : Renderer
    {
        internal override Bounds WorldBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null)
            {
                return base.WorldBounds();
            }
            return BoundsMath.Transform(transform.localToWorldMatrix, mesh.bounds);
        }
    }
}
