// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The lifecycle methods one component type declares, found by name as the engine does.</summary>
    internal sealed class MessageSet
    {
        private static readonly Dictionary<Type, MessageSet> s_Cache = new Dictionary<Type, MessageSet>();

        public MethodInfo Awake;
        public MethodInfo OnEnable;
        public MethodInfo Start;
        public MethodInfo FixedUpdate;
        public MethodInfo Update;
        public MethodInfo LateUpdate;
        public MethodInfo OnDisable;
        public MethodInfo OnDestroy;
        public MethodInfo OnApplicationQuit;

        public bool NeedsFrameLoop
        {
            get { return Start != null || FixedUpdate != null || Update != null || LateUpdate != null; }
        }

        public static MessageSet For(Type type)
        {
            MessageSet set;
            if (!s_Cache.TryGetValue(type, out set))
            {
                set = new MessageSet
                {
                    Awake = Find(type, "Awake"),
                    OnEnable = Find(type, "OnEnable"),
                    Start = Find(type, "Start"),
                    FixedUpdate = Find(type, "FixedUpdate"),
                    Update = Find(type, "Update"),
                    LateUpdate = Find(type, "LateUpdate"),
                    OnDisable = Find(type, "OnDisable"),
                    OnDestroy = Find(type, "OnDestroy"),
                    OnApplicationQuit = Find(type, "OnApplicationQuit")
                };
                s_Cache[type] = set;
            }
            return set;
        }

        /// <summary>The per-frame message of a phase: FixedUpdate, Update or LateUpdate.</summary>
        public MethodInfo ForPhase(FramePhase phase)
        {
            switch (phase)
            {
                case FramePhase.FixedUpdate:
                    return FixedUpdate;
                case FramePhase.Update:
                    return Update;
                default:
                    return LateUpdate;
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }
    }
}
