// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Networking
{
    /// <summary>Sends a fixed byte array as the request body.</summary>
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data ?? new byte[0];
        }
    }
}
