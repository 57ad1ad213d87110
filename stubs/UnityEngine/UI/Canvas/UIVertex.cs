// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>One vertex of UI geometry.</summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector4 uv0;

        public static UIVertex simpleVert
        {
            get
            {
                return new UIVertex
                {
                    position = Vector3.zero,
                    normal = Vector3.back,
                    color = new Color32(255, 255, 255, 255),
                    uv0 = Vector4.zero
                };
            }
        }
    }
}
