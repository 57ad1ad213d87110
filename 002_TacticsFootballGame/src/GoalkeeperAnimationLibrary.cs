/*
 * Stores a goalkeeper model's animation clips and poses the model by sampling one clip at a
 * normalized time. Clips are set either through serialized fields or through the three Configure
 * methods. The rest pose of the root and every child transform, inactive ones included, is
 * captured on Awake or by RefreshRestPose. After sampling, Sample puts child positions and scales
 * back to rest and puts the root's own local transform back to its pre-sample values, so a clip
 * effectively drives only child rotations. RestoreRestPose also resets rotations, returning the
 * whole hierarchy to the captured pose.
 */
using System;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Holds the animation clips for a goalkeeper model.  Clips remain
    /// external assets; this component samples them and restores the
    /// captured rest pose after each sample.
    /// </summary>
    public sealed class GoalkeeperAnimationLibrary : MonoBehaviour
    {
        /// <summary>
        /// Outfield presentation clips are only played between 4% and 96% of their length.
        /// </summary>
        private const float OutfieldPresentationClipInset = 0.04f;

        [SerializeField] private AnimationClip divingSave;
        [SerializeField] private AnimationClip divingSave2;
        [SerializeField] private AnimationClip groundPass;
        [SerializeField] private AnimationClip sidestep;
        [SerializeField] private AnimationClip sidestep2;
        [SerializeField] private AnimationClip happyIdle;
        [SerializeField] private AnimationClip groundCatch;
        [SerializeField] private AnimationClip bodyCatch;
        [SerializeField] private AnimationClip highCatch;
        [SerializeField] private AnimationClip defendingIdle;
        [SerializeField] private AnimationClip defendingIdle2;
        [SerializeField] private AnimationClip dropKick;
        [SerializeField] private AnimationClip placingBall;
        [SerializeField] private AnimationClip placingBall2;
        [SerializeField] private AnimationClip standingUp;
        [SerializeField] private AnimationClip soccerTackle;
        [SerializeField] private AnimationClip soccerTackle2;
        [SerializeField] private AnimationClip soccerTackle3;
        [SerializeField] private AnimationClip angry1;
        [SerializeField] private AnimationClip angry2;
        [SerializeField] private AnimationClip angry3;
        [SerializeField] private AnimationClip complain1;
        [SerializeField] private AnimationClip complain2;
        [SerializeField] private AnimationClip cry;
        [SerializeField] private AnimationClip alternateIdle;
        [SerializeField] private AnimationClip run;

        /// <summary>
        /// Parallel arrays filled by CaptureRestPose. They stay empty until Awake runs, so the
        /// restore loops do nothing before then.
        /// </summary>
        private Transform[] _restTransforms = Array.Empty<Transform>();
        private Vector3[] _restPositions = Array.Empty<Vector3>();
        private Quaternion[] _restRotations = Array.Empty<Quaternion>();
        private Vector3[] _restScales = Array.Empty<Vector3>();

        public AnimationClip DivingSave => divingSave;
        public AnimationClip DivingSave2 => divingSave2;
        public AnimationClip GroundPass => groundPass;
        public AnimationClip Sidestep => sidestep;
        public AnimationClip Sidestep2 => sidestep2;
        public AnimationClip HappyIdle => happyIdle;
        public AnimationClip GroundCatch => groundCatch;
        public AnimationClip BodyCatch => bodyCatch;
        public AnimationClip HighCatch => highCatch;
        public AnimationClip DefendingIdle => defendingIdle;
        public AnimationClip DefendingIdle2 => defendingIdle2;
        public AnimationClip DropKick => dropKick;
        public AnimationClip PlacingBall => placingBall;
        public AnimationClip PlacingBall2 => placingBall2;
        public AnimationClip StandingUp => standingUp;
        public AnimationClip SoccerTackle => soccerTackle;
        public AnimationClip SoccerTackle2 => soccerTackle2;
        public AnimationClip SoccerTackle3 => soccerTackle3;
        public AnimationClip Angry1 => angry1;
        public AnimationClip Angry2 => angry2;
        public AnimationClip Angry3 => angry3;
        public AnimationClip Complain1 => complain1;
        public AnimationClip Complain2 => complain2;
        public AnimationClip Cry => cry;
        public AnimationClip AlternateIdle => alternateIdle;
        public AnimationClip Run => run;

        /// <summary>
        /// Captures whatever pose the model has when the component wakes. If children are moved or
        /// rescaled later, RefreshRestPose must be called, or sampling will restore the older
        /// values.
        /// </summary>
        private void Awake() => CaptureRestPose();

        /// <summary>
        /// Reapplies the current model transform as the sampler's baseline.
        /// </summary>
        public void RefreshRestPose() => CaptureRestPose();

        /// <summary>
        /// Assigns the core goalkeeper clips. Tackle and outfield presentation clips are left
        /// unchanged here and are set by the other two Configure methods.
        /// </summary>
        public void Configure(
            AnimationClip save,
            AnimationClip save2,
            AnimationClip pass,
            AnimationClip step,
            AnimationClip step2,
            AnimationClip idle,
            AnimationClip pickup,
            AnimationClip body,
            AnimationClip high,
            AnimationClip defensiveIdle,
            AnimationClip defensiveIdle2,
            AnimationClip punt,
            AnimationClip place,
            AnimationClip place2)
        {
            divingSave = save;
            divingSave2 = save2;
            groundPass = pass;
            sidestep = step;
            sidestep2 = step2;
            happyIdle = idle;
            groundCatch = pickup;
            bodyCatch = body;
            highCatch = high;
            defendingIdle = defensiveIdle;
            defendingIdle2 = defensiveIdle2;
            dropKick = punt;
            placingBall = place;
            placingBall2 = place2;
        }

        public void ConfigureTackles(
            AnimationClip tackle,
            AnimationClip tackle2,
            AnimationClip tackle3,
            AnimationClip rise)
        {
            soccerTackle = tackle;
            soccerTackle2 = tackle2;
            soccerTackle3 = tackle3;
            standingUp = rise;
        }

        public void ConfigureOutfieldPresentation(
            AnimationClip angryVariant1,
            AnimationClip angryVariant2,
            AnimationClip angryVariant3,
            AnimationClip complainVariant1,
            AnimationClip complainVariant2,
            AnimationClip crying,
            AnimationClip idle,
            AnimationClip running)
        {
            angry1 = angryVariant1;
            angry2 = angryVariant2;
            angry3 = angryVariant3;
            complain1 = complainVariant1;
            complain2 = complainVariant2;
            cry = crying;
            alternateIdle = idle;
            run = running;
        }

        /// <summary>
        /// Returns false without touching the model when the clip is null or is the alternate idle
        /// clip. Otherwise it poses the model and returns true.
        /// </summary>
        public bool Sample(AnimationClip clip, float normalizedTime)
        {
            if (clip == null) return false;
            if (clip == alternateIdle)
            {
                return false;
            }

            var model = transform;
            // The root's local transform is saved here and put back at the end, so a clip cannot
            // move, turn or scale the model object itself.
            var localPosition = model.localPosition;
            var localRotation = model.localRotation;
            var localScale = model.localScale;
            var clampedProgress = Mathf.Clamp01(normalizedTime);
            if (IsOutfieldPresentationClip(clip))
            {
                // Remaps progress into 0.04..0.96: 0 becomes 0.04, 0.5 stays 0.5, and 1 becomes
                // 0.96. As a result, these clips' very first and last frames are never shown.
                clampedProgress = Mathf.Lerp(OutfieldPresentationClipInset, 0.96f, clampedProgress);
            }
            // Converts progress into seconds. The 0.001 floor means a zero-length clip is sampled
            // at no more than 0.001 s.
            clip.SampleAnimation(gameObject, clampedProgress * Mathf.Max(clip.length, 0.001f));

            // Only position and scale are reset, so the rotations written by the clip remain. The
            // root is skipped here because it is restored from the values saved before sampling.
            for (var index = 0; index < _restTransforms.Length; index++)
            {
                var transformToRestore = _restTransforms[index];
                if (transformToRestore == null || transformToRestore == transform) continue;
                transformToRestore.localPosition = _restPositions[index];
                transformToRestore.localScale = _restScales[index];
            }

            model.localPosition = localPosition;
            model.localRotation = localRotation;
            model.localScale = localScale;
            return true;
        }

        /// <summary>
        /// Reference comparison only. The alternate idle clip is not listed because Sample rejects
        /// it before this check.
        /// </summary>
        private bool IsOutfieldPresentationClip(AnimationClip clip)
        {
            return clip == angry1 ||
                   clip == angry2 ||
                   clip == angry3 ||
                   clip == complain1 ||
                   clip == complain2 ||
                   clip == cry ||
                   clip == run;
        }

        /// <summary>
        /// Full reset, including rotations. Entries whose transform has been destroyed since
        /// capture are skipped.
        /// </summary>
        public void RestoreRestPose()
        {
            for (var index = 0; index < _restTransforms.Length; index++)
            {
                var transformToRestore = _restTransforms[index];
                if (transformToRestore == null) continue;
                transformToRestore.localPosition = _restPositions[index];
                transformToRestore.localRotation = _restRotations[index];
                transformToRestore.localScale = _restScales[index];
            }
        }

        private void CaptureRestPose()
        {
            // Passing true includes inactive children. The result also contains this object's own
            // transform, which is captured like the others.
            _restTransforms = GetComponentsInChildren<Transform>(true);
            _restPositions = new Vector3[_restTransforms.Length];
            _restRotations = new Quaternion[_restTransforms.Length];
            _restScales = new Vector3[_restTransforms.Length];
            for (var index = 0; index < _restTransforms.Length; index++)
            {
                var current = _restTransforms[index];
                _restPositions[index] = current.localPosition;
                _restRotations[index] = current.localRotation;
                _restScales[index] = current.localScale;
            }
        }
    }
}
