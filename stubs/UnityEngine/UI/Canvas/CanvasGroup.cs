// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Alpha, interactability and raycast blocking for a UI subtree.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        private CanvasGroup()
        {
        }

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        /// <summary>False when an enabled group on the object or above it turns interaction off.</summary>
        internal static bool AllowsInteraction(GameObject go)
        {
            return Allows(go, true);
        }

        /// <summary>False when an enabled group on the object or above it stops raycasts.</summary>
        internal static bool AllowsRaycasts(GameObject go)
        {
            return Allows(go, false);
        }

        private static bool Allows(GameObject go, bool interaction)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled)
                    {
                        continue;
                    }
                    if (!(interaction ? group.interactable : group.blocksRaycasts))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
