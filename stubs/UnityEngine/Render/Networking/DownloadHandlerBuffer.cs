// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Networking
{
    /// <summary>Keeps the whole response body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
