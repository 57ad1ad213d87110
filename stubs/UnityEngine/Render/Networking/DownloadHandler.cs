// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Receives the body of a web request's response.</summary>
    public abstract class DownloadHandler : IDisposable
    {
        private byte[] m_Data;

        /// <summary>The body decoded as UTF-8; an empty string before anything arrived.</summary>
        public string text
        {
            get { return m_Data == null ? string.Empty : Encoding.UTF8.GetString(m_Data); }
        }

        internal void Receive(byte[] body)
        {
            m_Data = body;
        }

        /// <summary>Drops the received body.</summary>
        public void Dispose()
        {
            m_Data = null;
        }
    }
}
