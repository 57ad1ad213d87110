// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A node of the scene: a Transform, a list of components, an active flag, tag and layer.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal bool m_IsAsset;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = typeof(Transform);
            if (components != null)
            {
                foreach (Type type in components)
                {
                    if (type != null && typeof(Transform).IsAssignableFrom(type))
                    {
                        transformType = type;
                    }
                }
            }
            m_Transform = (Transform)ObjectLifecycle.CreateComponentInstance(transformType);
            ObjectLifecycle.Attach(this, m_Transform);
            m_Transform.m_Awoken = true;
            ObjectLifecycle.RegisterGameObject(this);
            if (components != null)
            {
                foreach (Type type in components)
                {
                    if (type != null && !typeof(Transform).IsAssignableFrom(type))
                    {
                        AddComponent(type);
                    }
                }
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        /// <summary>
        /// Any int is stored, while Unity accepts only layers 0 to 31 and logs an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted here, and null or empty becomes Untagged; Unity throws for a
            // tag that is not defined in the project's tag list.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed)
                {
                    return false;
                }
                Transform t = m_Transform;
                while (true)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                    if (t.m_Parent == null)
                    {
                        return !t.m_GameObject.m_IsAsset;
                    }
                    t = t.m_Parent;
                }
            }
        }

        public void SetActive(bool value)
        {
            ObjectLifecycle.SetActive(this, value);
        }

        public bool CompareTag(string tag)
        {
            // This is plain string equality, so an undefined tag just gives false, unlike Unity,
            // which logs an error for a tag that is not defined.
            return m_Tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return ObjectLifecycle.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> results = new List<T>();
            GetComponents(results);
            return results.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
            {
                if (c is T found)
                {
                    results.Add(found);
                }
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                T found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in m_Components)
            {
                if (c is T found)
                {
                    results.Add(found);
                }
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                child.m_GameObject.CollectInChildren(includeInactive, results);
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> results = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in t.m_GameObject.m_Components)
                {
                    if (c is T found)
                    {
                        results.Add(found);
                    }
                }
            }
            return results.ToArray();
        }

        public static GameObject Find(string name)
        {
            return ObjectLifecycle.FindGameObject(name);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            return PrimitiveFactory.Create(type);
        }
    }
}
