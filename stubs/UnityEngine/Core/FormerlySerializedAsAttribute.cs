// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine.Serialization
{
    /// <summary>An earlier name of a serialized field; JsonUtility also reads it.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }

        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }
    }
}
