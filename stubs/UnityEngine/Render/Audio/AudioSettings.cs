// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>The audio clock. It follows the simulated unscaled frame clock, so scheduled sound stays in step with frames.</summary>
    public static class AudioSettings
    {
        /// <summary>Seconds of audio output so far.</summary>
        public static double dspTime
        {
            get { return Time.s_UnscaledTime; }
        }
    }
}
