// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections;

namespace UnityEngine
{
    /// <summary>Base of the game's scripts: lifecycle messages found by name, coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return CoroutineScheduler.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            CoroutineScheduler.Stop(this, routine);
        }

        public void StopAllCoroutines()
        {
            CoroutineScheduler.StopAll(this);
        }
    }
}
