/*
 * Holds the parts of one player model as public fields with no logic, for other code to fill in
 * and read. No member here validates or reads these fields. Unassigned references stay null, and
 * unassigned colours stay at default (0, 0, 0, 0).
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// References to a player model's kit materials, kit colours and animated transforms.
    /// </summary>
    public sealed class ModularPlayerRig
    {
        public bool         UsesHumanoidRig;
        public float        GroundOffset;
        public Material     JerseyMaterial;
        public Material     ShortsMaterial;
        public Material     TrimMaterial;
        public Material     SocksMaterial;
        /// <summary>
        /// The colours are stored separately from the materials above.
        /// </summary>
        public Color        JerseyColor;
        public Color        ShortsColor;
        public Color        TrimColor;
        public Color        SocksColor;

        /// <summary>
        /// The eye and limb transforms are plain references into the model hierarchy, which this
        /// class neither owns nor destroys.
        /// </summary>
        public Transform LeftEye;
        public Transform RightEye;
        public Transform LeftIris;
        public Transform RightIris;
        public Transform LeftPupil;
        public Transform RightPupil;

        public Transform LeftLeg;
        public Transform RightLeg;
        public Transform LeftLowerLeg;
        public Transform RightLowerLeg;
        public Transform LeftBoot;
        public Transform RightBoot;

        public Transform HeadPivot;

        public Transform LeftArm;
        public Transform RightArm;
        public Transform LeftLowerArm;
        public Transform RightLowerArm;
        public Transform LeftHand;
        public Transform RightHand;
        public GoalkeeperAnimationLibrary GoalkeeperAnimations;
    }
}
