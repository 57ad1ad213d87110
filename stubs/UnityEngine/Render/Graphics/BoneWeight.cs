// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Up to four bone influences of one skinned vertex.</summary>
    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }

        public int boneIndex1 { get; set; }

        public int boneIndex2 { get; set; }

        public int boneIndex3 { get; set; }

        public float weight0 { get; set; }

        public float weight1 { get; set; }

        public float weight2 { get; set; }

        public float weight3 { get; set; }
    }
}
