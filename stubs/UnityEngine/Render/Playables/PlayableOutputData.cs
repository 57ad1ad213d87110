// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Playables
{
    /// <summary>The state behind an output handle: its name, the object it drives and its source node.</summary>
    internal sealed class PlayableOutputData
    {
        public PlayableOutputData(string name, Object target)
        {
            Name = name;
            Target = target;
        }

        public readonly string Name;
        public readonly Object Target;
        public PlayableNode Source;
    }
}
