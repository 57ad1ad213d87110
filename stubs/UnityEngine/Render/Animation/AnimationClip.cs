// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>
    /// An animation asset. Clips come from imported models, and none is imported here, so a clip
    /// carries no curves: its length is 0 and sampling moves nothing.
    /// </summary>
    public sealed class AnimationClip : Object
    {
        public float length { get; internal set; }

        /// <summary>Poses the object at time from the clip's curves; with no curves nothing changes.</summary>
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }
}
