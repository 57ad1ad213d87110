// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace Unity.Netcode
{
    /// <summary>
    /// The game names this namespace in a using directive but calls nothing in it; a namespace
    /// exists for the compiler only once it holds a type, hence this placeholder.
    /// </summary>
    internal static class NetcodePlaceholder
    {
    }
}
