// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// One binding of an action: a control path, or a composite (such as "2DVector") whose parts
    /// follow it.
    /// </summary>
    public struct InputBinding
    {
        public string name { get; set; }

        public string path { get; set; }

        public bool isComposite { get; set; }

        public bool isPartOfComposite { get; set; }
    }
}
