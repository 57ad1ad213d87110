// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Per-renderer property overrides, kept by property id.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly MaterialProperties m_Properties = new MaterialProperties();

        public void Clear()
        {
            m_Properties.Clear();
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            m_Properties.Set(nameID, value);
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            m_Properties.Set(nameID, value);
        }
    }
}
