// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Suspends a coroutine for the given unscaled time (the frame clock).</summary>
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f)
                {
                    m_WaitUntil = Time.unscaledTime + waitTime;
                }
                if (Time.unscaledTime + 1e-5f >= m_WaitUntil)
                {
                    m_WaitUntil = -1f;
                    return false;
                }
                return true;
            }
        }
    }
}
