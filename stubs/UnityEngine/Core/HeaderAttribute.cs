// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>Inspector heading above a field; no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}
