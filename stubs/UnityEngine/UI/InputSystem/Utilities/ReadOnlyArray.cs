// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A read-only view of an array.</summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
        }

        public int Count
        {
            get { return m_Array != null ? m_Array.Length : 0; }
        }

        public TValue this[int index]
        {
            get { return m_Array[index]; }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return m_Array[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
