// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The values a Material or MaterialPropertyBlock keeps, by property id.</summary>
    internal sealed class MaterialProperties
    {
        public readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

        public void Clear()
        {
            Colors.Clear();
            Floats.Clear();
            Vectors.Clear();
            Textures.Clear();
        }

        public void CopyFrom(MaterialProperties other)
        {
            Clear();
            foreach (KeyValuePair<int, Color> pair in other.Colors)
            {
                Colors[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<int, float> pair in other.Floats)
            {
                Floats[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<int, Vector4> pair in other.Vectors)
            {
                Vectors[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<int, Texture> pair in other.Textures)
            {
                Textures[pair.Key] = pair.Value;
            }
        }
    }
}
