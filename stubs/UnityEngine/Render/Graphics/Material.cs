// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader plus the values set on it, kept by property id. Nothing is drawn.
    /// The stand-in's shaders have no property list, so every property counts as present.
    /// </summary>
    public class Material : Object
    {
        private readonly MaterialProperties m_Properties = new MaterialProperties();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();
        private readonly Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        private readonly HashSet<string> m_DisabledPasses = new HashSet<string>();
        private int m_RenderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get { return GetTexture(MainTextureName); }
            set { SetTexture(MainTextureName, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(MainTextureName); }
            set { SetTextureScale(MainTextureName, value); }
        }

        /// <summary>-1 (the default) means the shader's queue, 2000 (geometry).</summary>
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : 2000; }
            set { m_RenderQueue = value; }
        }

        public bool enableInstancing { get; set; }

        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        private string MainTextureName
        {
            get { return shader != null ? shader.mainTextureProperty : "_MainTex"; }
        }

        public bool HasProperty(string name)
        {
            return true;
        }

        public bool HasProperty(int nameID)
        {
            return true;
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            m_Properties.Set(nameID, value);
        }

        /// <summary>An unset colour reads as white, the default of the main colour.</summary>
        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            // The store keeps values by type, so a Vector4 set with SetVector under this id reads
            // as white here; Unity treats colour and vector properties as one kind and returns the
            // value.
            return m_Properties.Get(nameID, Color.white);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            m_Properties.Set(nameID, value);
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            // An unset float reads as 0 here; Unity gives the default value the shader declares
            // for the property.
            return m_Properties.Get(nameID, 0f);
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            m_Properties.Set(nameID, value);
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            m_Properties.Set(nameID, value);
        }

        public Texture GetTexture(string name)
        {
            return GetTexture(Shader.PropertyToID(name));
        }

        public Texture GetTexture(int nameID)
        {
            return m_Properties.Get<Texture>(nameID, null);
        }

        /// <summary>Tiling and offset live in the texture's "_ST" vector (scale xy, offset zw).</summary>
        public void SetTextureScale(string name, Vector2 value)
        {
            Vector4 st = TilingOffset(name);
            SetVector(name + "_ST", new Vector4(value.x, value.y, st.z, st.w));
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector4 st = TilingOffset(name);
            return new Vector2(st.x, st.y);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = TilingOffset(name);
            SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y));
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector4 st = TilingOffset(name);
            return new Vector2(st.z, st.w);
        }

        public void EnableKeyword(string keyword)
        {
            m_Keywords.Add(keyword);
        }

        public void SetOverrideTag(string tag, string value)
        {
            m_Tags[tag] = value;
        }

        public void SetShaderPassEnabled(string passName, bool enabled)
        {
            if (enabled)
            {
                m_DisabledPasses.Remove(passName);
            }
            else
            {
                m_DisabledPasses.Add(passName);
            }
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            m_Properties.CopyFrom(source.m_Properties);
            m_Keywords.Clear();
            m_Keywords.UnionWith(source.m_Keywords);
            m_Tags.Clear();
            foreach (KeyValuePair<string, string> tag in source.m_Tags)
            {
                m_Tags[tag.Key] = tag.Value;
            }
            m_DisabledPasses.Clear();
            m_DisabledPasses.UnionWith(source.m_DisabledPasses);
            m_RenderQueue = source.m_RenderQueue;
            enableInstancing = source.enableInstancing;
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        private Vector4 TilingOffset(string textureName)
        {
            return m_Properties.Get(Shader.PropertyToID(textureName + "_ST"), new Vector4(1f, 1f, 0f, 0f));
        }
    }
}
