// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>Editor guard against adding a component twice; no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
