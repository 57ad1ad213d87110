// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in Snapshot())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }
}
