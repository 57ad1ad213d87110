// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Inert animator: its settings are kept, nothing is animated.</summary>
    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public Avatar avatar { get; set; }

        public bool applyRootMotion { get; set; }

        public AnimatorCullingMode cullingMode { get; set; }

        public bool isHuman
        {
            get { return avatar != null && avatar.isHuman; }
        }

        /// <summary>
        /// Human bones are known only through an imported humanoid rig's bone map; no model here
        /// brings one, so there is no bone to give.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return null;
        }
    }
}
