// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.UI
{
    /// <summary>Shows a sprite, or a plain colour without one.</summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        private Sprite m_Sprite;
        private Type m_Type = Type.Simple;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { SetField(ref m_Sprite, value); }
        }

        public Type type
        {
            get { return m_Type; }
            set { SetField(ref m_Type, value); }
        }
    }
}
