// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>A font and the material text is drawn with. Glyphs are not rasterised headless.</summary>
    public sealed class Font : Object
    {
        private Material m_Material;

        public Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(Shader.Find("GUI/Text Shader"));
                    m_Material.name = "Font Material";
                }
                return m_Material;
            }
            set { m_Material = value; }
        }

        /// <summary>Glyph tables are not read headless, so every printable character counts as present.</summary>
        public bool HasCharacter(char c)
        {
            return !char.IsControl(c);
        }
    }
}
