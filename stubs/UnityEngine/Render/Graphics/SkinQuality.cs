// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Bones per vertex for skinning.</summary>
    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2
    }
}
