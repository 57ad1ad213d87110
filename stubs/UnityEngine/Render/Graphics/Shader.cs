// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader known by name only. Every name is found, as the engine's built-in shaders are;
    /// no program is compiled. Property names map to process-wide integer ids.
    /// </summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>The property behind Material.mainTexture: _BaseMap for URP, else _MainTex.</summary>
        internal string mainTextureProperty
        {
            get { return IsUniversal ? "_BaseMap" : "_MainTex"; }
        }

        private bool IsUniversal
        {
            get { return name.StartsWith("Universal Render Pipeline/"); }
        }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            if (!s_ByName.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                s_ByName[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            lock (s_PropertyIds)
            {
                int id;
                if (!s_PropertyIds.TryGetValue(name, out id))
                {
                    id = s_PropertyIds.Count;
                    s_PropertyIds.Add(name, id);
                }
                return id;
            }
        }
    }
}
