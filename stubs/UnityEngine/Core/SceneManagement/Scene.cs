// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>A loaded scene, known by name; its root objects are the scene roots outside DontDestroyOnLoad.</summary>
    public struct Scene
    {
        private readonly string m_Name;
        private readonly int m_BuildIndex;

        internal Scene(string name, int buildIndex)
        {
            m_Name = name;
            m_BuildIndex = buildIndex;
        }

        public string name
        {
            get { return m_Name; }
        }

        public int buildIndex
        {
            get { return m_BuildIndex; }
        }

        public bool isLoaded
        {
            get { return m_Name != null && SceneManager.GetActiveScene().m_Name == m_Name; }
        }

        public bool IsValid()
        {
            return m_Name != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            if (isLoaded)
            {
                foreach (Transform root in ObjectLifecycle.s_SceneRoots)
                {
                    roots.Add(root.gameObject);
                }
            }
            return roots.ToArray();
        }
    }
}
