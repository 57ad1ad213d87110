// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>A rig description, as imported with a model; none is imported here.</summary>
    public sealed class Avatar : Object
    {
        internal Avatar(bool isValid, bool isHuman)
        {
            this.isValid = isValid;
            this.isHuman = isHuman;
        }

        public bool isValid { get; private set; }

        public bool isHuman { get; private set; }
    }
}
