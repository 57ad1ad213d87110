// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections;

namespace UnityEngine
{
    /// <summary>A wait that lasts while keepWaiting is true; checked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }
}
