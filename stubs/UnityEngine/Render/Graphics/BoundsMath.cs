// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Moving an axis-aligned box by a matrix, shared by the renderers.</summary>
    internal static class BoundsMath
    {
        /// <summary>The axis-aligned box around a local box's eight corners moved by the matrix.</summary>
        internal static Bounds Transform(Matrix4x4 matrix, Bounds local)
        {
            Vector3 min = local.min;
            Vector3 max = local.max;
            var result = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                result.Encapsulate(matrix.MultiplyPoint3x4(corner));
            }
            return result;
        }
    }
}
