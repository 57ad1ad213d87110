// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine.Networking
{
    /// <summary>Supplies the body of a web request.</summary>
    public abstract class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data
        {
            get { return m_Data; }
        }

        public string contentType { get; set; }

        /// <summary>Drops the body to send.</summary>
        public void Dispose()
        {
            m_Data = null;
        }
    }
}
