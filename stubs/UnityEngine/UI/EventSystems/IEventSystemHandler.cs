// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.EventSystems
{
    /// <summary>Marks the interfaces UI events are delivered through.</summary>
    public interface IEventSystemHandler
    {
    }
}
