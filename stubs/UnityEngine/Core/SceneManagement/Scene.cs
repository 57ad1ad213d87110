// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.SceneManagement
{
    /// <summary>A loaded scene, known by name.</summary>
    public struct Scene
    {
        private readonly string m_Name;

        internal Scene(string name)
        {
            m_Name = name;
        }

        public string name
        {
            get { return m_Name; }
        }
    }
}
