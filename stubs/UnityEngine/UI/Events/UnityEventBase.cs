// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>A list of runtime listeners, called in the order they were added.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        internal void Add(Delegate listener)
        {
            if (listener != null)
            {
                m_Listeners.Add(listener);
            }
        }

        /// <summary>A copy, so listeners may add or remove listeners while being called.</summary>
        internal Delegate[] Snapshot()
        {
            return m_Listeners.ToArray();
        }
    }
}
