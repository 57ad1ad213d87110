// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>The volume particles start in.</summary>
    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4,
        Box = 5
    }
}
