// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine's bookkeeping: root objects of the scene and of the DontDestroyOnLoad set, the components
    /// that take part in the frame loop, lifecycle messages, activation and destruction.
    /// </summary>
    internal static class ObjectLifecycle
    {
        internal static readonly List<Transform> s_SceneRoots = new List<Transform>();
        internal static readonly List<Transform> s_PersistentRoots = new List<Transform>();
        internal static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        private static readonly List<Component> s_FrameComponents = new List<Component>();
        private static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();

        // ---- creation -------------------------------------------------------------------------

        internal static Component CreateComponentInstance(Type type)
        {
            return (Component)Activator.CreateInstance(type, true);
        }

        internal static void RegisterGameObject(GameObject go)
        {
            s_SceneRoots.Add(go.m_Transform);
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            s_ScriptableObjects.Add(so);
            MessageSet messages = MessageSet.For(so.GetType());
            Send(so, messages.Awake);
            Send(so, messages.OnEnable);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go == null)
            {
                Debug.LogError("AddComponent on a destroyed GameObject (" + type.Name + ").");
                return null;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: " + type.Name + " is not a concrete component type.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return ReplaceTransform(go, type);
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type named by each RequireComponent is added in this stub. Unity
                // adds every type the attribute names, up to three.
                Type needed = require.m_Type0;
                if (needed != null && !needed.IsAbstract && go.GetComponent(needed) == null)
                {
                    AddComponent(go, needed);
                }
            }
            Component component = CreateComponentInstance(type);
            Attach(go, component);
            if (go.activeInHierarchy)
            {
                Activate(component);
            }
            return component;
        }

        internal static void Attach(GameObject go, Component component)
        {
            component.m_GameObject = go;
            component.m_Messages = MessageSet.For(component.GetType());
            go.m_Components.Add(component);
            if (component.m_Messages.NeedsFrameLoop)
            {
                s_FrameComponents.Add(component);
            }
        }

        private static Component ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.m_Transform;
            if (old.GetType() == type)
            {
                return old;
            }
            Transform replacement = (Transform)CreateComponentInstance(type);
            replacement.m_GameObject = go;
            replacement.m_Messages = MessageSet.For(type);
            replacement.m_Awoken = true;
            replacement.m_LocalPosition = old.m_LocalPosition;
            replacement.m_LocalRotation = old.m_LocalRotation;
            replacement.m_LocalScale = old.m_LocalScale;
            replacement.m_Parent = old.m_Parent;
            replacement.m_Children.AddRange(old.m_Children);
            foreach (Transform child in replacement.m_Children)
            {
                child.m_Parent = replacement;
            }
            List<Transform> siblings = SiblingList(old);
            siblings[siblings.IndexOf(old)] = replacement;
            go.m_Components[go.m_Components.IndexOf(old)] = replacement;
            go.m_Transform = replacement;
            old.m_Destroyed = true;
            return replacement;
        }

        // ---- messages -------------------------------------------------------------------------

        internal static object Send(Object target, MethodInfo method)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
            return null;
        }

        private static bool IsEnabled(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            return behaviour == null || behaviour.m_Enabled;
        }

        /// <summary>Awake (once) and OnEnable for a component whose GameObject is active in the hierarchy.</summary>
        private static void Activate(Component component)
        {
            if (component.m_Destroyed || component.m_BeingDestroyed)
            {
                return;
            }
            if (!component.m_Awoken)
            {
                component.m_Awoken = true;
                Send(component, component.m_Messages.Awake);
            }
            if (!component.m_EnabledCalled && IsEnabled(component) && !component.m_Destroyed
                && component.m_GameObject.activeInHierarchy)
            {
                component.m_EnabledCalled = true;
                Send(component, component.m_Messages.OnEnable);
            }
        }

        private static void Deactivate(Component component)
        {
            if (component.m_EnabledCalled)
            {
                component.m_EnabledCalled = false;
                Send(component, component.m_Messages.OnDisable);
            }
            MonoBehaviour mono = component as MonoBehaviour;
            if (mono != null)
            {
                CoroutineScheduler.StopAll(mono);
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour behaviour)
        {
            if (behaviour.m_GameObject == null || behaviour.m_Destroyed || !behaviour.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.m_Enabled)
            {
                Activate(behaviour);
            }
            else if (behaviour.m_EnabledCalled)
            {
                behaviour.m_EnabledCalled = false;
                Send(behaviour, behaviour.m_Messages.OnDisable);
            }
        }

        // ---- activation and hierarchy ---------------------------------------------------------

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_Destroyed || go.m_ActiveSelf == value)
            {
                return;
            }
            bool before = go.activeInHierarchy;
            go.m_ActiveSelf = value;
            if (before != go.activeInHierarchy)
            {
                Propagate(go, !before);
            }
        }

        /// <summary>Sends the activation or deactivation messages through a subtree whose active state changed.</summary>
        private static void Propagate(GameObject go, bool becameActive)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            foreach (Component component in go.m_Components.ToArray())
            {
                if (becameActive)
                {
                    if (go.activeInHierarchy)
                    {
                        Activate(component);
                    }
                }
                else
                {
                    Deactivate(component);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    Propagate(child.m_GameObject, becameActive);
                }
            }
        }

        internal static List<Transform> SiblingList(Transform t)
        {
            if (t.m_Parent != null)
            {
                return t.m_Parent.m_Children;
            }
            return t.m_GameObject.m_DontDestroyOnLoad ? s_PersistentRoots : s_SceneRoots;
        }

        internal static void Reparent(Transform t, Transform newParent, bool worldPositionStays)
        {
            if (newParent == null)
            {
                newParent = null;
            }
            if (t.m_Parent == newParent || t.m_Destroyed)
            {
                return;
            }
            if (newParent != null && newParent.IsChildOf(t))
            {
                Debug.LogError("SetParent: " + t.name + " cannot become a child of its own descendant " + newParent.name + ".");
                return;
            }
            GameObject go = t.m_GameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 worldPosition = t.position;
            Quaternion worldRotation = t.rotation;
            Vector3 worldScale = t.lossyScale;
            bool persistent = t.root.m_GameObject.m_DontDestroyOnLoad;

            SiblingList(t).Remove(t);
            t.m_Parent = newParent;
            if (newParent != null)
            {
                newParent.m_Children.Add(t);
            }
            else
            {
                go.m_DontDestroyOnLoad = persistent;
                (persistent ? s_PersistentRoots : s_SceneRoots).Add(t);
            }

            if (worldPositionStays)
            {
                t.position = worldPosition;
                t.rotation = worldRotation;
                t.m_LocalScale = newParent == null ? worldScale : Transform.Divide(worldScale, newParent.lossyScale);
            }
            bool isActive = go.activeInHierarchy;
            if (wasActive != isActive)
            {
                Propagate(go, isActive);
            }
        }

        internal static void MarkDontDestroyOnLoad(Object target)
        {
            Component component = target as Component;
            GameObject go = component != null ? component.m_GameObject : target as GameObject;
            if (go == null)
            {
                return;
            }
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (!go.m_DontDestroyOnLoad)
            {
                s_SceneRoots.Remove(go.m_Transform);
                go.m_DontDestroyOnLoad = true;
                s_PersistentRoots.Add(go.m_Transform);
            }
        }

        // ---- lookup ---------------------------------------------------------------------------

        /// <summary>All GameObjects, scene first then the DontDestroyOnLoad set, each in hierarchy order.</summary>
        internal static List<GameObject> AllGameObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (Transform root in s_SceneRoots)
            {
                Collect(root, all);
            }
            foreach (Transform root in s_PersistentRoots)
            {
                Collect(root, all);
            }
            return all;
        }

        private static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.m_GameObject);
            foreach (Transform child in t.m_Children)
            {
                Collect(child, into);
            }
        }

        internal static List<T> FindAll<T>(bool includeInactive, bool firstOnly) where T : Object
        {
            List<T> found = new List<T>();
            if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
            {
                foreach (ScriptableObject so in s_ScriptableObjects)
                {
                    if (so is T match)
                    {
                        found.Add(match);
                    }
                }
                return found;
            }
            foreach (GameObject go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T self)
                {
                    found.Add(self);
                }
                foreach (Component c in go.m_Components)
                {
                    if (c is T match)
                    {
                        found.Add(match);
                    }
                }
                if (firstOnly && found.Count > 0)
                {
                    break;
                }
            }
            return found;
        }

        internal static GameObject FindGameObject(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            bool fromRoot = path.StartsWith("/", StringComparison.Ordinal);
            foreach (GameObject go in AllGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
                {
                    continue;
                }
                Transform t = go.m_Transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.m_Parent;
                    match = t != null && t.m_GameObject.name == parts[i];
                }
                if (match && (!fromRoot || t.m_Parent == null))
                {
                    return go;
                }
            }
            return null;
        }

        // ---- frame loop -----------------------------------------------------------------------

        /// <summary>Sends one per-frame message (FixedUpdate, Update or LateUpdate) to every started, live component.</summary>
        internal static void RunPhase(FramePhase phase)
        {
            List<Component> list = s_FrameComponents;
            for (int i = 0; i < list.Count; i++)
            {
                Component c = list[i];
                MethodInfo method = c.m_Messages.ForPhase(phase);
                if (method == null || !c.m_Started || !IsLive(c))
                {
                    continue;
                }
                Action call = c.m_PhaseCalls[(int)phase];
                if (call == null)
                {
                    Component target = c;
                    call = method.ReturnType == typeof(void)
                        ? (Action)Delegate.CreateDelegate(typeof(Action), c, method)
                        : () => Send(target, method);
                    c.m_PhaseCalls[(int)phase] = call;
                }
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c);
                }
            }
        }

        internal static void RunStarts()
        {
            for (int i = 0; i < s_FrameComponents.Count; i++)
            {
                Component c = s_FrameComponents[i];
                if (!c.m_Started && c.m_Awoken && IsLive(c))
                {
                    c.m_Started = true;
                    IEnumerator routine = Send(c, c.m_Messages.Start) as IEnumerator;
                    MonoBehaviour mono = c as MonoBehaviour;
                    if (routine != null && mono != null)
                    {
                        mono.StartCoroutine(routine);
                    }
                }
            }
        }

        private static bool IsLive(Component c)
        {
            return !c.m_Destroyed && !c.m_BeingDestroyed && IsEnabled(c) && c.m_GameObject.activeInHierarchy;
        }

        /// <summary>Quitting: OnApplicationQuit to every component, then every object is destroyed.</summary>
        internal static void Shutdown()
        {
            foreach (GameObject go in AllGameObjects())
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    Send(c, c.m_Messages.OnApplicationQuit);
                }
            }
            foreach (Transform root in s_SceneRoots.ToArray())
            {
                DestroyNow(root.m_GameObject);
            }
            foreach (Transform root in s_PersistentRoots.ToArray())
            {
                DestroyNow(root.m_GameObject);
            }
            s_FrameComponents.Clear();
        }

        // ---- destruction ----------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed)
            {
                return;
            }
            s_PendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, delay)));
        }

        /// <summary>End of frame: destroys what Destroy queued and is due.</summary>
        internal static void ProcessPendingDestroys()
        {
            List<KeyValuePair<Object, double>> due = new List<KeyValuePair<Object, double>>();
            for (int i = s_PendingDestroy.Count - 1; i >= 0; i--)
            {
                if (s_PendingDestroy[i].Value <= Time.s_Time + 1e-6)
                {
                    due.Add(s_PendingDestroy[i]);
                    s_PendingDestroy.RemoveAt(i);
                }
            }
            for (int i = due.Count - 1; i >= 0; i--)
            {
                DestroyNow(due[i].Key);
            }
            s_FrameComponents.RemoveAll(c => c.m_Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                DestroyComponent(component);
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if (so != null)
            {
                MessageSet messages = MessageSet.For(so.GetType());
                Send(so, messages.OnDisable);
                Send(so, messages.OnDestroy);
                s_ScriptableObjects.Remove(so);
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (component is Transform)
            {
                Debug.LogError("Destroying the Transform of " + component.name + " is not allowed; destroy its GameObject instead.");
                return;
            }
            if (component.m_BeingDestroyed)
            {
                return;
            }
            component.m_BeingDestroyed = true;
            Deactivate(component);
            if (component.m_Awoken)
            {
                Send(component, component.m_Messages.OnDestroy);
            }
            if (component.m_GameObject != null)
            {
                component.m_GameObject.m_Components.Remove(component);
            }
            component.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            Transform t = go.m_Transform;
            if (t.m_BeingDestroyed)
            {
                return;
            }
            if (go.activeInHierarchy)
            {
                Propagate(go, false);
            }
            MarkBeingDestroyed(t);
            SendOnDestroy(t);
            SiblingList(t).Remove(t);
            MarkDestroyed(t);
        }

        private static void MarkBeingDestroyed(Transform t)
        {
            foreach (Component c in t.m_GameObject.m_Components)
            {
                c.m_BeingDestroyed = true;
            }
            foreach (Transform child in t.m_Children)
            {
                MarkBeingDestroyed(child);
            }
        }

        private static void SendOnDestroy(Transform t)
        {
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                if (c.m_Awoken && !c.m_Destroyed)
                {
                    Send(c, c.m_Messages.OnDestroy);
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                SendOnDestroy(child);
            }
        }

        private static void MarkDestroyed(Transform t)
        {
            foreach (Transform child in t.m_Children)
            {
                MarkDestroyed(child);
            }
            foreach (Component c in t.m_GameObject.m_Components)
            {
                c.m_Destroyed = true;
            }
            t.m_GameObject.m_Destroyed = true;
        }

        /// <summary>Destroys every scene root not kept by DontDestroyOnLoad (scene change).</summary>
        internal static void DestroySceneRoots()
        {
            foreach (Transform root in s_SceneRoots.ToArray())
            {
                DestroyNow(root.m_GameObject);
            }
            s_FrameComponents.RemoveAll(c => c.m_Destroyed);
        }
    }
}
