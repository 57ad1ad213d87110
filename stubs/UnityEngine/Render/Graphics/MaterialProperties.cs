// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The values a Material or MaterialPropertyBlock keeps, by property id.</summary>
    internal sealed class MaterialProperties
    {
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public void Set(int nameID, object value)
        {
            m_Values[nameID] = value;
        }

        /// <summary>The value set under the id, or fallback when none of type T was set.</summary>
        public T Get<T>(int nameID, T fallback)
        {
            object value;
            return m_Values.TryGetValue(nameID, out value) && value is T typed ? typed : fallback;
        }

        public void Clear()
        {
            m_Values.Clear();
        }

        public void CopyFrom(MaterialProperties other)
        {
            Clear();
            foreach (KeyValuePair<int, object> pair in other.m_Values)
            {
                m_Values[pair.Key] = pair.Value;
            }
        }
    }
}
