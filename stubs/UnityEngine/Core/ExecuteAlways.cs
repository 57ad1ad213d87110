// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>Lets a script run in the editor too; no effect in a player.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ExecuteAlways : Attribute
    {
    }
}
