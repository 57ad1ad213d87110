// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Text;

namespace UnityEngine
{
    /// <summary>A text or binary file asset.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(m_Bytes); }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
