/*
 * Builds the 3D figure for one player and animates it on the pitch. Init builds the model once,
 * through the biped builder or a texture-atlas fallback. It then copies the rig's bones, caches
 * their rest rotations and base positions, seeds per-player idle timing and creates three hidden
 * marker rings. Per frame, Update drives blinking and the idle pose, and LateUpdate turns the body
 * toward an attention target and then aims the head. Public Play methods start coroutines that
 * raise IsKicking, IsTackling, IsAnimating or the emote flags. Those flags keep the idle and other
 * requests from writing over the pose, and most routines finish with ResetLegPose to return the
 * bones to the cached rest pose.
 */
using System.Collections;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Init has to run before the first Update, because the per-frame pose code reads the bone
    /// fields and base positions that Init fills and does not null-check the legs or boots.
    /// </summary>
    public sealed class PlayerView : MonoBehaviour
    {
        public int PlayerId { get; private set; }
        public Team Team { get; private set; }
        /// <summary>
        /// Raised by the move, place-ball and catch routines. While it is set, the idle step
        /// returns early and blinking holds the eyes open.
        /// </summary>
        public bool IsAnimating { get; private set; }
        /// <summary>
        /// Raised by the kick, volley, punt and ground-pass routines. PlayKick, PlayEliteVolley and
        /// the goalkeeper kick requests return without doing anything while it is set.
        /// </summary>
        public bool IsKicking { get; private set; }
        /// <summary>
        /// Raised by the tackle, slide and contact routines. PlayTackle and PlayTackleContact
        /// ignore new requests while it is set, and the idle step resets the legs under it.
        /// </summary>
        public bool IsTackling { get; private set; }
        public bool IsTurningToAction => _isTurningToAction;
        public bool IsGoalkeeper => _isGoalkeeper;

        /// <summary>
        /// Uniform scale for the whole figure. Height scaling multiplies it by HeightCm / 180, so a
        /// 190 cm player gets a vertical scale of 0.7 × 190 / 180 ≈ 0.739.
        /// </summary>
        private const float BodyScale = 0.7f;
        /// <summary>
        /// Degrees each goalkeeper arm is swung outward about the body's forward axis, added after
        /// the defending idle clip is sampled.
        /// </summary>
        private const float GoalkeeperAlertArmSpread = 9f;
        /// <summary>
        /// Seconds from the start of the goalkeeper ground-pass routine to the moment its kick
        /// callback fires. The routine lasts 0.48 s, so contact comes at about 40% of the clip.
        /// </summary>
        public const float GoalkeeperGroundPassContactTime = 0.19f;
        /// <summary>
        /// Seconds into the 1.02 s ball-placing routine at which the ball is released and
        /// onBallPlaced fires.
        /// </summary>
        public const float GoalkeeperPlaceBallContactTime = 0.62f;
        /// <summary>
        /// These are fractions of the kick's normalized time, in the form PlayKick's releaseAt
        /// takes. Used as releaseAt, 0.95 fires the kick callback once elapsed reaches 0.95 × 0.34
        /// ≈ 0.323 s.
        /// </summary>
        public const float ShotReleaseFraction = 0.95f;
        public const float PassReleaseFraction = 0.88f;
        /// <summary>
        /// Total length of the procedural kick in seconds. KickRoutine maps elapsed time to t =
        /// elapsed / KickDuration for its backswing, strike and follow-through phases.
        /// </summary>
        public const float KickDuration = 0.34f;

        /// <summary>
        /// Kit materials are held so SetActivatedDim can retint them later. The matching colours
        /// below are the undimmed values it restores.
        /// </summary>
        private Material _jerseyMaterial;
        private Material _shortsMaterial;
        private Material _trimMaterial;
        private Material _socksMaterial;
        private Color _jerseyColor;
        private Color _shortsColor;
        private Color _trimColor;
        private Color _socksColor;
        /// <summary>
        /// Created hidden by BuildRing in Init and switched on or off by SetSelected,
        /// SetActivatable and SetPressured.
        /// </summary>
        private GameObject _selectionRing;
        private GameObject _availableRing;
        private GameObject _pressureRing;
        /// <summary>
        /// Shirt colour (the goalkeeper shirt for keepers), used to pick a contrasting back-number
        /// colour.
        /// </summary>
        private Color _teamColor;
        /// <summary>
        /// Vertical distance from this transform's origin down to the pitch surface. The
        /// contact-point getters subtract it to find pitch height, and SetWorldPosition adds it to
        /// ground positions.
        /// </summary>
        private float _heightOffset;

        /// <summary>
        /// Eye parts are rescaled vertically to blink. The open widths and heights below come from
        /// the left-side parts and are applied to both sides.
        /// </summary>
        private Transform _leftEye;
        private Transform _rightEye;
        private Transform _leftIris;
        private Transform _rightIris;
        private Transform _leftPupil;
        private Transform _rightPupil;
        private float _eyeOpenHeight;
        private float _irisOpenHeight;
        private float _pupilOpenHeight;
        private float _eyeOpenWidth;
        private float _irisOpenWidth;
        private float _pupilOpenWidth;
        private Transform _leftLeg;
        private Transform _rightLeg;
        private Transform _leftLowerLeg;
        private Transform _rightLowerLeg;
        private Transform _leftBoot;
        private Transform _rightBoot;
        /// <summary>
        /// Head bone. LateUpdate aims it at a target, and several emotes rotate it away from
        /// _headRestRotation.
        /// </summary>
        private Transform _headPivot;
        /// <summary>
        /// Explicit head-look target. While set, it wins over _actionAttentionTarget for the head,
        /// but it does not turn the body.
        /// </summary>
        private Transform _headTrackingTarget;
        /// <summary>
        /// Point the player watches. UpdateActionAttention turns the whole body toward it, and the
        /// head follows it when no explicit head target is set.
        /// </summary>
        private Transform _actionAttentionTarget;
        private Transform _leftArm;
        private Transform _rightArm;
        private Transform _leftLowerArm;
        private Transform _rightLowerArm;
        private Transform _leftHand;
        private Transform _rightHand;
        /// <summary>
        /// Hand chosen by the sign of the dive target's local x when a dive is requested.
        /// GoalkeeperSaveContactPosition reads it for the glove contact point.
        /// </summary>
        private Transform _goalkeeperSaveHand;
        /// <summary>
        /// Clip library from the rig. Sample applies a clip at a normalized time and
        /// RestoreRestPose puts the rig back. Outfield code also reads its run, tackle, stand-up
        /// and reaction clips.
        /// </summary>
        private GoalkeeperAnimationLibrary _goalkeeperAnimations;
        /// <summary>
        /// World point the keeper is reaching for. It is set by dive and catch requests and used to
        /// bias the save contact position toward the ball.
        /// </summary>
        private Vector3 _goalkeeperDiveTarget;
        /// <summary>
        /// Set while a clip-driven routine owns the skeleton. It stops UpdateIdleStep from writing
        /// an idle pose over the sampled clip.
        /// </summary>
        private bool _keeperClipPlaying;
        /// <summary>
        /// True during standing catches. It makes GoalkeeperSaveContactPosition use the midpoint
        /// between both gloves instead of a single save hand.
        /// </summary>
        private bool _goalkeeperStandingCatchPlaying;
        /// <summary>
        /// Local rotations captured right after the model is built. Poses are written as offsets
        /// multiplied onto these, and ResetLegPose writes them back.
        /// </summary>
        private Quaternion _headRestRotation;
        private Quaternion _leftArmRestRotation;
        private Quaternion _rightArmRestRotation;
        private Quaternion _leftLowerArmRestRotation;
        private Quaternion _rightLowerArmRestRotation;
        private Quaternion _leftLegRestRotation;
        private Quaternion _rightLegRestRotation;
        private Quaternion _leftLowerLegRestRotation;
        private Quaternion _rightLowerLegRestRotation;
        private Quaternion _leftBootRestRotation;
        private Quaternion _rightBootRestRotation;
        /// <summary>
        /// Boot rotations relative to the body's own rotation rather than the parent bone. After IK
        /// bends the leg, the boot can be reset to the same world-facing orientation it had when
        /// built.
        /// </summary>
        private Quaternion _leftBootRestFacingRotation;
        private Quaternion _rightBootRestFacingRotation;
        private Transform _modelRoot;
        /// <summary>
        /// Rest local position of the model root. Bounce, lean and sway offsets are added to it,
        /// and resets return it there.
        /// </summary>
        private Vector3 _modelRootBase;
        /// <summary>
        /// Per-player idle parameters derived from a hash in Init, so players standing together do
        /// not sway in step.
        /// </summary>
        private float _idlePhase;
        private float _idleSpeed;
        private float _idleStride;
        /// <summary>
        /// Timing for the outfield alternate idle. The pose plays while Time.time is below the end
        /// time, and a new roll is allowed once the next time is reached.
        /// </summary>
        private float _alternateIdleStartTime;
        private float _alternateIdleEndTime;
        private int _alternateIdleStyle;
        private float _nextAlternateIdleTime;
        /// <summary>
        /// State of the linear congruential sequence that decides whether an alternate idle starts.
        /// It is seeded from the player hash.
        /// </summary>
        private int _alternateIdleSequence;
        /// <summary>
        /// Set while an emote coroutine runs. It blocks head tracking, body turning, the idle step
        /// and new emotes.
        /// </summary>
        private bool _isEmoting;
        /// <summary>
        /// Set when a goal reaction has finished and is being held in its final pose.
        /// ReleaseGoalReaction clears it.
        /// </summary>
        private bool _isHoldingGoalReaction;
        private bool _isJuggling;
        private bool _isControllingBallUnderFoot;
        private bool _isTurningToAction;
        private bool _goalkeeperDivePending;
        private bool _isGoalkeeper;
        private bool _isHoldingBall;
        private bool _guardingGoalLine;
        private bool _goalkeeperDefending;
        private bool _eyesShut;
        private bool _isWatchingNearbyBall;
        private bool _keepsActionGazeLevel;
        /// <summary>
        /// True when the unified atlas model was built. SetActivatedDim then multiplies a grey tint
        /// into the jersey instead of darkening the kit colour.
        /// </summary>
        private bool _usesBakedKit;
        /// <summary>
        /// Chooses between rotation-based posing for a jointed rig and position-based posing for a
        /// rig whose limbs are moved as blocks.
        /// </summary>
        private bool _usesHumanoidRig;
        /// <summary>
        /// Rest local positions of legs and boots. Position-based poses add offsets to them.
        /// </summary>
        private Vector3 _leftLegBase;
        private Vector3 _rightLegBase;
        private Vector3 _leftBootBase;
        private Vector3 _rightBootBase;
        /// <summary>
        /// A blink is in progress while Time.time is below _blinkEndTime. An end time at or below
        /// _nextBlinkTime means no blink has started yet for the current schedule.
        /// </summary>
        private float _nextBlinkTime;
        private float _blinkEndTime;
        private PreferredFoot _preferredFoot;
        /// <summary>
        /// Handle to the running smooth turn, so a later facing request can stop it before writing
        /// its own rotation.
        /// </summary>
        private Coroutine _turnToActionRoutine;

        /// <summary>
        /// Reset to None at the start of every UpdateIdleStep and set to whichever goalkeeper idle
        /// branch actually ran. It can differ from RequestedGoalkeeperIdleAnimation when a clip is
        /// missing and a fallback pose runs.
        /// </summary>
        public GoalkeeperIdleAnimation ActiveGoalkeeperIdleAnimation { get; private set; }

        /// <summary>
        /// The idle the keeper's current state asks for, whether or not a clip exists for it.
        /// Outfield players get None.
        /// </summary>
        public GoalkeeperIdleAnimation RequestedGoalkeeperIdleAnimation
        {
            get
            {
                if (!_isGoalkeeper)
                {
                    return GoalkeeperIdleAnimation.None;
                }
                // Priority order: holding the ball, then guarding the goal line, then defending,
                // else the happy idle. UpdateIdleStep checks in the same order.
                if (_isHoldingBall)
                {
                    return GoalkeeperIdleAnimation.HoldingBall;
                }
                if (_guardingGoalLine)
                {
                    return GoalkeeperIdleAnimation.ReadyPose;
                }
                // The two defending clips are split by team. UpdateGoalkeeperDefendingIdle uses
                // the same split when it samples.
                if (_goalkeeperDefending)
                {
                    return Team == Team.TeamA
                        ? GoalkeeperIdleAnimation.DefendingIdle
                        : GoalkeeperIdleAnimation.DefendingIdle2;
                }
                return GoalkeeperIdleAnimation.HappyIdle;
            }
        }

        /// <summary>
        /// Falls back from the head bone to the model root to this transform, so callers get a
        /// point to face even on a rig without a head.
        /// </summary>
        public Transform FaceAttentionTarget => _headPivot != null
            ? _headPivot
            : _modelRoot != null ? _modelRoot : transform;

        public bool IsEmoting => _isEmoting;

        public bool IsHoldingGoalReaction => _isHoldingGoalReaction;

        /// <summary>
        /// Gives the ball's hold point in the keeper's hands. Without a held ball or hands, it
        /// returns a fixed point 0.34 ahead and 0.94 above the pitch. That is the same point
        /// UpdateGoalkeeperHoldingPose steers the wrists to.
        /// </summary>
        public Vector3 GoalkeeperBallHoldPosition
        {
            get
            {
                // transform.position sits _heightOffset above the ground, so subtracting it gives
                // the pitch surface height.
                float pitchY = transform.position.y - _heightOffset;
                Vector3 fallback = transform.position + transform.forward * 0.34f;
                fallback.y = pitchY + 0.94f;
                if (!_isHoldingBall || _leftHand == null || _rightHand == null)
                {
                    return fallback;
                }

                Vector3 leftGlove = GloveContactPoint(_leftLowerArm, _leftHand);
                Vector3 rightGlove = GloveContactPoint(_rightLowerArm, _rightHand);
                // Midpoint between the two glove contact points, each pushed 0.11 past its hand
                // along the forearm.
                Vector3 contact = (leftGlove + rightGlove) * 0.5f;
                float forwardDepth = Vector3.Dot(contact - transform.position, transform.forward);
                // Keeps the ball at least 0.3 in front of the body. If the gloves meet 0.2 ahead,
                // the contact is moved a further 0.1 forward.
                if (forwardDepth < 0.3f)
                {
                    contact += transform.forward * (0.3f - forwardDepth);
                }
                // Clamps the hold height to a band 0.84 to 1.03 above the pitch, so a sampled clip
                // cannot drop the ball to the knees or lift it over the head.
                contact.y = Mathf.Clamp(contact.y, pitchY + 0.84f, pitchY + 1.03f);
                return contact;
            }
        }

        /// <summary>
        /// Ball contact for headers: 0.14 above the head pivot, but not lower than 1.3 above the
        /// pitch. A pivot at pitch + 1.1 gives max(1.24, 1.3) = 1.3.
        /// </summary>
        public Vector3 HeadContactPosition
        {
            get
            {
                float pitchY = transform.position.y - _heightOffset;
                if (_headPivot != null)
                {
                    Vector3 contact = _headPivot.position;
                    contact.y = Mathf.Max(contact.y + 0.14f, pitchY + 1.3f);
                    return contact;
                }
                // Without a head bone the contact goes straight above this transform at 1.62 over
                // the pitch.
                Vector3 fallback = transform.position;
                fallback.y = pitchY + 1.62f;
                return fallback;
            }
        }

        /// <summary>
        /// Fixed punt contact 0.66 in front and 0.43 above the pitch. It does not depend on any
        /// bone, so it is stable while the punt clip moves the legs.
        /// </summary>
        public Vector3 GoalkeeperPuntContactPosition
        {
            get
            {
                float pitchY = transform.position.y - _heightOffset;
                Vector3 contact = transform.position + transform.forward * 0.66f;
                contact.y = pitchY + 0.43f;
                return contact;
            }
        }

        /// <summary>
        /// During a standing catch, the contact is the midpoint of both gloves, nudged 0.08 toward
        /// the ball. Otherwise it is the save hand's glove point plus 0.16 toward the dive target.
        /// With no hands at all, it falls back to the ball hold position.
        /// </summary>
        public Vector3 GoalkeeperSaveContactPosition
        {
            get
            {
                if (_goalkeeperStandingCatchPlaying && _leftHand != null && _rightHand != null)
                {
                    Vector3 leftContact = GloveContactPoint(_leftLowerArm, _leftHand);
                    Vector3 rightContact = GloveContactPoint(_rightLowerArm, _rightHand);
                    Vector3 centre = (leftContact + rightContact) * 0.5f;
                    Vector3 towardBall = _goalkeeperDiveTarget - centre;
                    // Skips the nudge when the gloves already sit on the target, so a zero vector
                    // is never normalized.
                    if (towardBall.sqrMagnitude > 0.0001f)
                    {
                        centre += towardBall.normalized * 0.08f;
                    }
                    return centre;
                }
                // Prefers the hand chosen at dive time, then the right hand, then the left.
                Transform contactHand = _goalkeeperSaveHand != null
                    ? _goalkeeperSaveHand
                    : _rightHand != null ? _rightHand : _leftHand;
                if (contactHand == null)
                {
                    return GoalkeeperBallHoldPosition;
                }
                Vector3 handDirection = _goalkeeperDiveTarget - contactHand.position;
                // When the hand is on the target, the direction stays near zero and adds almost no
                // offset, instead of being normalized into a random direction.
                if (handDirection.sqrMagnitude > 0.0001f)
                {
                    handDirection.Normalize();
                }
                // Any hand other than _leftHand is paired with the right lower arm for the forearm
                // direction.
                Transform lowerArm = contactHand == _leftHand ? _leftLowerArm : _rightLowerArm;
                return GloveContactPoint(lowerArm, contactHand) + handDirection * 0.16f;
            }
        }

        /// <summary>
        /// Extends 0.11 past the hand along the forearm direction, approximating where the glove
        /// palm meets the ball. It returns zero for a missing hand, so callers check their hands
        /// before using it. A missing or coincident forearm gives the bare hand position.
        /// </summary>
        private static Vector3 GloveContactPoint(Transform lowerArm, Transform hand)
        {
            if (hand == null)
            {
                return Vector3.zero;
            }
            if (lowerArm == null)
            {
                return hand.position;
            }
            Vector3 outward = hand.position - lowerArm.position;
            if (outward.sqrMagnitude <= 0.0001f)
            {
                return hand.position;
            }
            return hand.position + outward.normalized * 0.11f;
        }

        /// <summary>
        /// Ball spot for the preferred foot: 0.34 ahead, 0.11 to the left or right, 0.16 above the
        /// pitch. The sole-control IK aims the boot just above and behind this point.
        /// </summary>
        public Vector3 DominantFootBallPosition
        {
            get
            {
                float pitchY = transform.position.y - _heightOffset;
                float side = _preferredFoot == PreferredFoot.Left ? -1f : 1f;
                Vector3 contact = transform.position + transform.forward * 0.34f + transform.right * side * 0.11f;
                contact.y = pitchY + 0.16f;
                return contact;
            }
        }

        /// <summary>
        /// Order matters here. BuildModular3DPlayer sets _modelRoot and _usesHumanoidRig before
        /// BuildRing reads the rig flag for ring height, and the renderers are gathered before any
        /// routine needs them for pitch clamping.
        /// </summary>
        public void Init(PlayerState player, TeamKit kit)
        {
            PlayerId = player.Id;
            Team = player.Team;
            _isGoalkeeper = player.IsGoalkeeper;
            _preferredFoot = player.PreferredFoot;
            _teamColor = player.IsGoalkeeper ? kit.GoalkeeperShirt : kit.Shirt;
            BuildModular3DPlayer(player, kit);

            if (_modelRoot != null)
            {
                // Includes inactive children. The pitch-clamping code later skips disabled
                // renderers itself.
                _modelRenderers = _modelRoot.GetComponentsInChildren<Renderer>(true);
                foreach (var characterRenderer in _modelRenderers)
                {
                    foreach (var characterMaterial in characterRenderer.sharedMaterials)
                    {
                        // Materials whose names carry the prefix tested here are left as built.
                        // Other character materials get a fill at strength 0.16 so they stay
                        // visible when out of shadow light.
                        if (!characterMaterial.name.StartsWith(
                                "CallanexOutfield_",
                                System.StringComparison.Ordinal))
                        {
                            MaterialFactory.ApplyShadowIndependentFill(characterMaterial, 0.16f);
                        }
                    }
                }
            }

            // Deterministic per-player hash. With Id 5, team value 1 and 180 cm: 365 + 191 + 540 =
            // 1096.
            int id = Mathf.Abs(player.Id * 73 + (int)player.Team * 191 + player.HeightCm * 3);
            // Phase runs from 0 to just under 2π. For 1096: 96 × π/500 ≈ 0.603 rad.
            _idlePhase = (id % 1000) * (Mathf.PI / 500f);
            // Idle step speed runs from 2.65 to 3.4. For 1096: remainder 11 gives 2.65 + 0.275 =
            // 2.925.
            _idleSpeed = 2.65f + (id % 31) * 0.025f;
            // Stride runs from 0.032 to 0.05. For 1096: remainder 4 gives 0.044.
            _idleStride = 0.032f + (id % 7) * 0.003f;
            _alternateIdleSequence = id;
            // The first alternate-idle roll comes 2.5 to 6.18 s after Init. For 1096: remainder 8
            // gives 2.5 + 1.84 = 4.34 s.
            _nextAlternateIdleTime = Time.time + 2.5f + (id % 17) * 0.23f;
            FaceAttackDirection();
            // Staggers the first blink by id. Id 5 blinks 1 + 1.15 = 2.15 s after Init.
            _nextBlinkTime = Time.time + 1.0f + player.Id * 0.23f;
            // The selection ring uses the outfield shirt colour even for keepers. The other two
            // rings use fixed colours, and the pressure ring is the widest at 1.7.
            _selectionRing = BuildRing("SelectionRing", kit.Shirt, 1.5f);
            _availableRing = BuildRing("AvailableRing", AvailableRingColor, 1.32f);
            _pressureRing = BuildRing("PressureRing", PressureRingColor, 1.7f);
        }

        /// <summary>
        /// Builds the figure under a new model root and copies every bone and material reference
        /// from the resulting rig into this view.
        /// </summary>
        private void BuildModular3DPlayer(PlayerState player, TeamKit kit)
        {
            // Height scales only the vertical axis. 190 cm gives 0.7 × 190 / 180 ≈ 0.739 while
            // width and depth stay 0.7.
            float heightScale = BodyScale * player.HeightCm / 180f;
            Vector3 proportions = new(BodyScale, heightScale, BodyScale);
            // During building, goalkeepers already carry the height-adjusted scale and outfield
            // players carry a uniform 0.7. Both get the height-adjusted scale right after
            // building.
            transform.localScale = player.IsGoalkeeper
                ? proportions
                : Vector3.one * BodyScale;
            // Provisional value. It is replaced below by the rig's ground offset on a humanoid
            // rig.
            _heightOffset = heightScale;

            GameObject modelRoot = new("PlayerModel");
            modelRoot.transform.SetParent(transform, false);
            _modelRoot = modelRoot.transform;
            _modelRootBase = Vector3.zero;

            ModularPlayerRig rig;
            bool builtUnifiedModel = false;
            // The biped builder is tried first. If it fails, the unified model is built from a kit
            // texture atlas instead, and the baked-kit flag is set.
            if (!BipedFootballerModel.TryBuild(_modelRoot, player, kit, out rig))
            {
            // Decides whether the unified model uses the national kit texture. It is false for
            // keepers. It is true for the listed teams (one of them only in its away kit) and for
            // home kits of teams outside the exclusion list. For example, an excluded team's home
            // kit gives false, and a home kit of an unlisted team gives true.
            bool useSupportedNationalKit = !player.IsGoalkeeper
                && (kit.NationalTeam == NationalTeam.Poland
                    || kit.NationalTeam == NationalTeam.Argentina
                    || kit.NationalTeam == NationalTeam.France
                    || kit.NationalTeam == NationalTeam.England
                    || kit.NationalTeam == NationalTeam.Belgium
                    || kit.NationalTeam == NationalTeam.Brazil
                    || kit.NationalTeam == NationalTeam.Netherlands
                    || kit.NationalTeam == NationalTeam.Mexico
                    || (kit.NationalTeam == NationalTeam.Norway && kit.IsAway)
                    || (!kit.IsAway
                        && kit.NationalTeam != NationalTeam.France
                        && kit.NationalTeam != NationalTeam.Morocco
                        && kit.NationalTeam != NationalTeam.Belgium
                        && kit.NationalTeam != NationalTeam.Switzerland
                        && kit.NationalTeam != NationalTeam.Brazil
                        && kit.NationalTeam != NationalTeam.Portugal
                        && kit.NationalTeam != NationalTeam.Netherlands
                        && kit.NationalTeam != NationalTeam.Mexico));
            // Picks the atlas resource path. Keepers use the generic atlas. Two teams have
            // explicit home/away paths. A group of teams builds the path from the enum name plus
            // "Away" when needed. Other away kits use the generic atlas, and a few home kits have
            // their own paths. Any remaining home kit falls through to the generic atlas.
            string atlasResource = player.IsGoalkeeper
                ? "Textures/Kits/FootballKitAtlas"
                : kit.NationalTeam == NationalTeam.Poland
                    ? (kit.IsAway ? "Textures/Kits/PolandAwayKitAtlas2026" : "Textures/Kits/PolandKitAtlas2026")
                    : kit.NationalTeam == NationalTeam.Argentina
                        ? (kit.IsAway ? "Textures/Kits/ArgentinaAwayKitAtlas2026" : "Textures/Kits/ArgentinaKitAtlas2026")
                        : kit.NationalTeam == NationalTeam.France
                            || kit.NationalTeam == NationalTeam.England
                            || kit.NationalTeam == NationalTeam.Belgium
                            || kit.NationalTeam == NationalTeam.Brazil
                            || kit.NationalTeam == NationalTeam.Netherlands
                            || kit.NationalTeam == NationalTeam.Mexico
                            || (kit.NationalTeam == NationalTeam.Norway && kit.IsAway)
                                ? "Textures/Kits/" + kit.NationalTeam + (kit.IsAway ? "Away" : string.Empty) + "KitAtlas2026"
                            : kit.IsAway
                                ? "Textures/Kits/FootballKitAtlas"
                        : kit.NationalTeam == NationalTeam.Italy
                            ? "Textures/Kits/ItalyKitAtlas2026"
                            : kit.NationalTeam == NationalTeam.England
                                ? "Textures/Kits/EnglandKitAtlas2026"
                            : kit.NationalTeam == NationalTeam.Norway
                                ? "Textures/Kits/NorwayKitAtlas"
                                : kit.NationalTeam == NationalTeam.Spain
                                    ? "Textures/Kits/SpainKitAtlas2026"
                                    : kit.NationalTeam == NationalTeam.Poland
                                        ? "Textures/Kits/PolandKitAtlas2026"
                                        : "Textures/Kits/FootballKitAtlas";
            // The loaded texture is passed on to the builder as is. Finding the resource is left
            // to Resources.Load.
            Texture2D kitAtlas = Resources.Load<Texture2D>(atlasResource);
            rig = UnifiedFootballerModel.Build(
                _modelRoot,
                player,
                kit,
                kitAtlas,
                useSupportedNationalKit);
                builtUnifiedModel = true;
            }
            // Both keepers and outfield players end with the height-adjusted proportions.
            transform.localScale = proportions;
            _jerseyMaterial = rig.JerseyMaterial;
            _shortsMaterial = rig.ShortsMaterial;
            _trimMaterial = rig.TrimMaterial;
            _socksMaterial = rig.SocksMaterial;
            _jerseyColor = rig.JerseyColor;
            _shortsColor = rig.ShortsColor;
            _trimColor = rig.TrimColor;
            _socksColor = rig.SocksColor;
            _leftEye = rig.LeftEye;
            _rightEye = rig.RightEye;
            _leftIris = rig.LeftIris;
            _rightIris = rig.RightIris;
            _leftPupil = rig.LeftPupil;
            _rightPupil = rig.RightPupil;
            // Open sizes come from the left-side parts and are reused for the right. A rig without
            // eyes stores zero, and SetEyeScale skips null parts anyway.
            _eyeOpenHeight = _leftEye != null ? _leftEye.localScale.y : 0f;
            _irisOpenHeight = _leftIris != null ? _leftIris.localScale.y : 0f;
            _pupilOpenHeight = _leftPupil != null ? _leftPupil.localScale.y : 0f;
            _eyeOpenWidth = _leftEye != null ? _leftEye.localScale.x : 0f;
            _irisOpenWidth = _leftIris != null ? _leftIris.localScale.x : 0f;
            _pupilOpenWidth = _leftPupil != null ? _leftPupil.localScale.x : 0f;
            _leftLeg = rig.LeftLeg;
            _rightLeg = rig.RightLeg;
            _leftLowerLeg = rig.LeftLowerLeg;
            _rightLowerLeg = rig.RightLowerLeg;
            _leftBoot = rig.LeftBoot;
            _rightBoot = rig.RightBoot;
            _headPivot = rig.HeadPivot;
            _leftArm = rig.LeftArm;
            _rightArm = rig.RightArm;
            _leftLowerArm = rig.LeftLowerArm;
            _rightLowerArm = rig.RightLowerArm;
            _leftHand = rig.LeftHand;
            _rightHand = rig.RightHand;
            _goalkeeperAnimations = rig.GoalkeeperAnimations;
            _usesHumanoidRig = rig.UsesHumanoidRig;
            // A humanoid rig reports its own ground offset. Other rigs keep the height scale as
            // the distance from origin to pitch.
            _heightOffset = _usesHumanoidRig ? rig.GroundOffset : heightScale;
            // Rest rotations are captured before any animation touches the bones, so ResetLegPose
            // returns to the pose as built.
            _headRestRotation = _headPivot != null ? _headPivot.localRotation : Quaternion.identity;
            _leftArmRestRotation = _leftArm != null ? _leftArm.localRotation : Quaternion.identity;
            _rightArmRestRotation = _rightArm != null ? _rightArm.localRotation : Quaternion.identity;
            _leftLowerArmRestRotation = _leftLowerArm != null ? _leftLowerArm.localRotation : Quaternion.identity;
            _rightLowerArmRestRotation = _rightLowerArm != null ? _rightLowerArm.localRotation : Quaternion.identity;
            _leftLegRestRotation = _leftLeg != null ? _leftLeg.localRotation : Quaternion.identity;
            _rightLegRestRotation = _rightLeg != null ? _rightLeg.localRotation : Quaternion.identity;
            _leftLowerLegRestRotation = _leftLowerLeg != null ? _leftLowerLeg.localRotation : Quaternion.identity;
            _rightLowerLegRestRotation = _rightLowerLeg != null ? _rightLowerLeg.localRotation : Quaternion.identity;
            _leftBootRestRotation = _leftBoot != null ? _leftBoot.localRotation : Quaternion.identity;
            _rightBootRestRotation = _rightBoot != null ? _rightBoot.localRotation : Quaternion.identity;
            // Stored relative to this transform's rotation, so the sole-control IK can reset the
            // boot to its built world orientation after it rotates thigh and shin.
            _leftBootRestFacingRotation = _leftBoot != null
                ? Quaternion.Inverse(transform.rotation) * _leftBoot.rotation
                : Quaternion.identity;
            _rightBootRestFacingRotation = _rightBoot != null
                ? Quaternion.Inverse(transform.rotation) * _rightBoot.rotation
                : Quaternion.identity;
            // The rig has to supply both legs and both boots. They are read here without null
            // checks, as they are in the per-frame pose code.
            _leftLegBase = _leftLeg.localPosition;
            _rightLegBase = _rightLeg.localPosition;
            _leftBootBase = _leftBoot.localPosition;
            _rightBootBase = _rightBoot.localPosition;
            _usesBakedKit = builtUnifiedModel;
        }

        /// <summary>
        /// Builds a block figure from primitive parts parented to this transform. It fills the eye,
        /// leg and boot fields directly and derives colours from the kit and an appearance hash.
        /// </summary>
        private void BuildRetroPlayer(PlayerState player, TeamKit kit)
        {
            // The switch default covers any skin tone value not listed.
            Color skin = player.SkinTone switch
            {
                PlayerSkinTone.Fair => new Color(1f, 0.82f, 0.67f),
                PlayerSkinTone.Light => new Color(0.92f, 0.69f, 0.53f),
                PlayerSkinTone.Medium => new Color(0.78f, 0.53f, 0.36f),
                PlayerSkinTone.Brown => new Color(0.64f, 0.4f, 0.27f),
                PlayerSkinTone.Deep => new Color(0.43f, 0.25f, 0.17f),
                _ => new Color(0.25f, 0.14f, 0.1f)
            };
            // A match on one display name swaps in a fixed hair colour and the long-hair build in
            // BuildHair.
            bool isHaaland = player.DisplayName == "Haaland";
            int appearanceSeed = AppearanceSeed(player);
            // Hair colour is chosen by the appearance hash modulo 5. Remainder 4 and any other
            // value take the default.
            Color hair = isHaaland
                ? new Color(1f, 0.76f, 0.3f)
                : (appearanceSeed % 5) switch
                {
                    0 => new Color(0.07f, 0.045f, 0.03f),
                    1 => new Color(0.28f, 0.13f, 0.055f),
                    2 => new Color(0.78f, 0.58f, 0.22f),
                    3 => new Color(0.48f, 0.16f, 0.06f),
                    _ => new Color(0.16f, 0.09f, 0.055f)
                };
            Color shirtColor = player.IsGoalkeeper ? kit.GoalkeeperShirt : kit.Shirt;
            Color shortsColor = player.IsGoalkeeper ? kit.GoalkeeperTrousers : kit.Shorts;
            Color trimColor = player.IsGoalkeeper ? Color.white : kit.Trim;
            _shortsColor = shortsColor;
            _trimColor = trimColor;
            _socksColor = player.IsGoalkeeper ? kit.GoalkeeperTrousers : kit.Socks;
            _jerseyMaterial = MaterialFactory.Lit(shirtColor);
            _shortsMaterial = MaterialFactory.Lit(shortsColor);
            _trimMaterial = MaterialFactory.Lit(trimColor);
            _socksMaterial = MaterialFactory.Lit(_socksColor);
            Material skinMaterial = MaterialFactory.Lit(skin);
            Material hairMaterial = MaterialFactory.Lit(hair);
            Material darkMaterial = MaterialFactory.Lit(new Color(0.035f, 0.04f, 0.045f));
            Material soleMaterial = MaterialFactory.Lit(new Color(0.012f, 0.014f, 0.017f));
            Material laceMaterial = MaterialFactory.Lit(new Color(0.78f, 0.8f, 0.76f));
            Material whiteMaterial = MaterialFactory.Unlit(new Color(0.98f, 0.98f, 0.94f));
            // Iris colour is chosen by Id modulo 4. A negative Id gives a negative remainder and
            // lands in the default branch.
            Material eyeMaterial = MaterialFactory.Unlit((player.Id % 4) switch
            {
                0 => new Color(0.18f, 0.42f, 0.72f),
                1 => new Color(0.24f, 0.52f, 0.27f),
                2 => new Color(0.4f, 0.22f, 0.1f),
                _ => new Color(0.48f, 0.52f, 0.5f)
            });
            Material irisMaterial = MaterialFactory.Unlit(new Color(0.035f, 0.025f, 0.02f));
            Material teethMaterial = MaterialFactory.Lit(new Color(0.92f, 0.94f, 0.9f));

            // Positions and sizes are in this transform's local space, so the height scale set
            // earlier stretches the whole figure.
            AddPart("UpperTorso", PrimitiveType.Cube, new Vector3(0f, 0.35f, 0f), new Vector3(0.78f, 0.38f, 0.4f), _jerseyMaterial);
            AddPart("LowerTorso", PrimitiveType.Cube, new Vector3(0f, 0.11f, 0f), new Vector3(0.68f, 0.3f, 0.37f), _jerseyMaterial);
            BuildDetailedShirt(player, kit);
            AddPart("Shorts", PrimitiveType.Cube, new Vector3(0f, -0.13f, 0f), new Vector3(0.66f, 0.24f, 0.4f), _shortsMaterial);
            BuildDetailedShorts();
            AddPart("Neck", PrimitiveType.Cylinder, new Vector3(0f, 0.56f, 0f), new Vector3(0.22f, 0.12f, 0.22f), skinMaterial);

            AddPart("Head", PrimitiveType.Sphere, new Vector3(0f, 0.74f, 0f), new Vector3(0.42f, 0.44f, 0.4f), skinMaterial);
            BuildHair(hairMaterial, appearanceSeed % 4, isHaaland);

            AddPart("LeftEar", PrimitiveType.Sphere, new Vector3(-0.22f, 0.75f, 0f), new Vector3(0.085f, 0.12f, 0.075f), skinMaterial);
            AddPart("RightEar", PrimitiveType.Sphere, new Vector3(0.22f, 0.75f, 0f), new Vector3(0.085f, 0.12f, 0.075f), skinMaterial);
            _leftEye = AddPart("LeftEye", PrimitiveType.Sphere, new Vector3(-0.09f, 0.78f, 0.205f), new Vector3(0.085f, 0.085f, 0.045f), whiteMaterial).transform;
            _rightEye = AddPart("RightEye", PrimitiveType.Sphere, new Vector3(0.09f, 0.78f, 0.205f), new Vector3(0.085f, 0.085f, 0.045f), whiteMaterial).transform;
            _leftIris = AddPart("LeftIris", PrimitiveType.Sphere, new Vector3(-0.09f, 0.78f, 0.229f), new Vector3(0.055f, 0.06f, 0.026f), eyeMaterial).transform;
            _rightIris = AddPart("RightIris", PrimitiveType.Sphere, new Vector3(0.09f, 0.78f, 0.229f), new Vector3(0.055f, 0.06f, 0.026f), eyeMaterial).transform;
            _leftPupil = AddPart("LeftPupil", PrimitiveType.Sphere, new Vector3(-0.09f, 0.78f, 0.246f), new Vector3(0.026f, 0.034f, 0.018f), irisMaterial).transform;
            _rightPupil = AddPart("RightPupil", PrimitiveType.Sphere, new Vector3(0.09f, 0.78f, 0.246f), new Vector3(0.026f, 0.034f, 0.018f), irisMaterial).transform;
            AddPart("Nose", PrimitiveType.Sphere, new Vector3(0f, 0.695f, 0.224f), new Vector3(0.07f, 0.09f, 0.075f), skinMaterial);
            AddPart("Mouth", PrimitiveType.Cube, new Vector3(0f, 0.625f, 0.207f), new Vector3(0.105f, 0.022f, 0.018f), irisMaterial);
            AddPart("LeftBrow", PrimitiveType.Cube, new Vector3(-0.09f, 0.835f, 0.214f), new Vector3(0.09f, 0.022f, 0.02f), hairMaterial, -5f);
            AddPart("RightBrow", PrimitiveType.Cube, new Vector3(0.09f, 0.835f, 0.214f), new Vector3(0.09f, 0.022f, 0.02f), hairMaterial, 5f);

            // Keepers get long sleeves, cuffs and gloves. Outfield players get short sleeves with
            // bare forearms and hands.
            if (player.IsGoalkeeper)
            {
                AddPart("LeftUpperSleeve", PrimitiveType.Cube, new Vector3(-0.46f, 0.36f, 0f), new Vector3(0.22f, 0.25f, 0.23f), _jerseyMaterial, 8f);
                AddPart("RightUpperSleeve", PrimitiveType.Cube, new Vector3(0.46f, 0.36f, 0f), new Vector3(0.22f, 0.25f, 0.23f), _jerseyMaterial, -8f);
                AddPart("LeftLowerSleeve", PrimitiveType.Cube, new Vector3(-0.5f, 0.08f, 0f), new Vector3(0.18f, 0.25f, 0.21f), _jerseyMaterial, 8f);
                AddPart("RightLowerSleeve", PrimitiveType.Cube, new Vector3(0.5f, 0.08f, 0f), new Vector3(0.18f, 0.25f, 0.21f), _jerseyMaterial, -8f);
                AddPart("LeftKeeperCuff", PrimitiveType.Cube, new Vector3(-0.52f, -0.075f, 0f), new Vector3(0.2f, 0.075f, 0.23f), _trimMaterial, 8f);
                AddPart("RightKeeperCuff", PrimitiveType.Cube, new Vector3(0.52f, -0.075f, 0f), new Vector3(0.2f, 0.075f, 0.23f), _trimMaterial, -8f);
                Material gloveMaterial = whiteMaterial;
                AddPart("LeftGlove", PrimitiveType.Cube, new Vector3(-0.52f, -0.1f, 0f), new Vector3(0.24f, 0.19f, 0.25f), gloveMaterial, 8f);
                AddPart("RightGlove", PrimitiveType.Cube, new Vector3(0.52f, -0.1f, 0f), new Vector3(0.24f, 0.19f, 0.25f), gloveMaterial, -8f);
            }
            else
            {
                AddPart("LeftSleeve", PrimitiveType.Cube, new Vector3(-0.45f, 0.38f, 0f), new Vector3(0.23f, 0.29f, 0.23f), _jerseyMaterial, 8f);
                AddPart("RightSleeve", PrimitiveType.Cube, new Vector3(0.45f, 0.38f, 0f), new Vector3(0.23f, 0.29f, 0.23f), _jerseyMaterial, -8f);
                AddPart("LeftSleeveCuff", PrimitiveType.Cube, new Vector3(-0.48f, 0.245f, 0f), new Vector3(0.22f, 0.065f, 0.24f), _trimMaterial, 8f);
                AddPart("RightSleeveCuff", PrimitiveType.Cube, new Vector3(0.48f, 0.245f, 0f), new Vector3(0.22f, 0.065f, 0.24f), _trimMaterial, -8f);
                AddPart("LeftForearm", PrimitiveType.Cube, new Vector3(-0.51f, 0.06f, 0f), new Vector3(0.16f, 0.32f, 0.2f), skinMaterial, 8f);
                AddPart("RightForearm", PrimitiveType.Cube, new Vector3(0.51f, 0.06f, 0f), new Vector3(0.16f, 0.32f, 0.2f), skinMaterial, -8f);
                AddPart("LeftHand", PrimitiveType.Sphere, new Vector3(-0.54f, -0.105f, 0f), new Vector3(0.18f, 0.16f, 0.21f), skinMaterial);
                AddPart("RightHand", PrimitiveType.Sphere, new Vector3(0.54f, -0.105f, 0f), new Vector3(0.18f, 0.16f, 0.21f), skinMaterial);
            }

            // For keepers the full trouser leg becomes the leg bone. For outfield players the sock
            // part is the leg bone, so leg offsets move the socks while the shorts and knees stay
            // put.
            if (player.IsGoalkeeper)
            {
                _leftLeg = AddPart("LeftLeg", PrimitiveType.Cube, new Vector3(-0.18f, -0.51f, 0f), new Vector3(0.2f, 0.58f, 0.22f), _shortsMaterial).transform;
                _rightLeg = AddPart("RightLeg", PrimitiveType.Cube, new Vector3(0.18f, -0.51f, 0f), new Vector3(0.2f, 0.58f, 0.22f), _shortsMaterial).transform;
                GameObject leftKneePanel = AddPart("LeftKeeperKneePanel", PrimitiveType.Cube, new Vector3(-0.18f, -0.53f, 0.116f), new Vector3(0.18f, 0.15f, 0.025f), _trimMaterial);
                GameObject rightKneePanel = AddPart("RightKeeperKneePanel", PrimitiveType.Cube, new Vector3(0.18f, -0.53f, 0.116f), new Vector3(0.18f, 0.15f, 0.025f), _trimMaterial);
                // The knee panels are reparented with world placement kept, so they sit in the
                // same spot but move with the leg.
                leftKneePanel.transform.SetParent(_leftLeg, true);
                rightKneePanel.transform.SetParent(_rightLeg, true);
            }
            else
            {
                AddPart("LeftShortLeg", PrimitiveType.Cube, new Vector3(-0.18f, -0.34f, 0f), new Vector3(0.27f, 0.25f, 0.28f), _shortsMaterial);
                AddPart("RightShortLeg", PrimitiveType.Cube, new Vector3(0.18f, -0.34f, 0f), new Vector3(0.27f, 0.25f, 0.28f), _shortsMaterial);
                AddPart("LeftKnee", PrimitiveType.Cube, new Vector3(-0.18f, -0.50f, 0f), new Vector3(0.16f, 0.12f, 0.18f), skinMaterial);
                AddPart("RightKnee", PrimitiveType.Cube, new Vector3(0.18f, -0.50f, 0f), new Vector3(0.16f, 0.12f, 0.18f), skinMaterial);
                _leftLeg = AddPart("LeftSock", PrimitiveType.Cube, new Vector3(-0.18f, -0.67f, 0f), new Vector3(0.18f, 0.22f, 0.2f), _socksMaterial).transform;
                _rightLeg = AddPart("RightSock", PrimitiveType.Cube, new Vector3(0.18f, -0.67f, 0f), new Vector3(0.18f, 0.22f, 0.2f), _socksMaterial).transform;
            }
            _leftBoot = AddPart("LeftBoot", PrimitiveType.Cube, new Vector3(-0.18f, -0.88f, 0.08f), new Vector3(0.25f, 0.16f, 0.39f), darkMaterial).transform;
            _rightBoot = AddPart("RightBoot", PrimitiveType.Cube, new Vector3(0.18f, -0.88f, 0.08f), new Vector3(0.25f, 0.16f, 0.39f), darkMaterial).transform;
            GameObject leftBootSole = AddPart("LeftBootSole", PrimitiveType.Cube, new Vector3(-0.18f, -0.965f, 0.08f), new Vector3(0.27f, 0.045f, 0.42f), soleMaterial);
            GameObject rightBootSole = AddPart("RightBootSole", PrimitiveType.Cube, new Vector3(0.18f, -0.965f, 0.08f), new Vector3(0.27f, 0.045f, 0.42f), soleMaterial);
            GameObject leftBootLaces = AddPart("LeftBootLaces", PrimitiveType.Cube, new Vector3(-0.18f, -0.835f, 0.282f), new Vector3(0.13f, 0.035f, 0.018f), laceMaterial);
            GameObject rightBootLaces = AddPart("RightBootLaces", PrimitiveType.Cube, new Vector3(0.18f, -0.835f, 0.282f), new Vector3(0.13f, 0.035f, 0.018f), laceMaterial);
            // Soles and laces are reparented to their boots, so boot offsets carry them along.
            leftBootSole.transform.SetParent(_leftBoot, true);
            rightBootSole.transform.SetParent(_rightBoot, true);
            leftBootLaces.transform.SetParent(_leftBoot, true);
            rightBootLaces.transform.SetParent(_rightBoot, true);

            // Base positions are taken after reparenting, which is the pose the position-based
            // animations offset from.
            _leftLegBase = _leftLeg.localPosition;
            _rightLegBase = _rightLeg.localPosition;
            _leftBootBase = _leftBoot.localPosition;
            _rightBootBase = _rightBoot.localPosition;
            // Keepers use the standard digit style whatever the kit's style is.
            AddKitNumbers(player.ShirtNumber, player.IsGoalkeeper
                ? KitNumberStyle.Standard
                : kit.NumberStyle);
        }

        /// <summary>
        /// Adds the collar and hem, then at most one trim pattern. Keepers are checked first and
        /// then the national teams in order, so the first match wins. One team gets its stripes
        /// only on the home kit.
        /// </summary>
        private void BuildDetailedShirt(PlayerState player, TeamKit kit)
        {
            AddPart("LeftCollar", PrimitiveType.Cube, new Vector3(-0.055f, 0.555f, 0.207f), new Vector3(0.055f, 0.17f, 0.025f), _trimMaterial, -34f);
            AddPart("RightCollar", PrimitiveType.Cube, new Vector3(0.055f, 0.555f, 0.207f), new Vector3(0.055f, 0.17f, 0.025f), _trimMaterial, 34f);
            AddPart("ShirtHem", PrimitiveType.Cube, new Vector3(0f, -0.015f, 0.192f), new Vector3(0.67f, 0.045f, 0.022f), _trimMaterial);
            if (player.IsGoalkeeper)
            {
                AddPart("KeeperChestBand", PrimitiveType.Cube, new Vector3(0f, 0.39f, 0.207f), new Vector3(0.77f, 0.065f, 0.024f), _trimMaterial);
                AddPart("KeeperLeftPanel", PrimitiveType.Cube, new Vector3(-0.355f, 0.2f, 0f), new Vector3(0.035f, 0.45f, 0.39f), _trimMaterial);
                AddPart("KeeperRightPanel", PrimitiveType.Cube, new Vector3(0.355f, 0.2f, 0f), new Vector3(0.035f, 0.45f, 0.39f), _trimMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Italy)
            {
                AddPart("ItalyLeftPiping", PrimitiveType.Cube, new Vector3(-0.315f, 0.43f, 0.207f), new Vector3(0.05f, 0.22f, 0.024f), _trimMaterial, -18f);
                AddPart("ItalyRightPiping", PrimitiveType.Cube, new Vector3(0.315f, 0.43f, 0.207f), new Vector3(0.05f, 0.22f, 0.024f), _trimMaterial, 18f);
            }
            else if (kit.NationalTeam == NationalTeam.England)
            {
                AddPart("EnglandLeftSide", PrimitiveType.Cube, new Vector3(-0.335f, 0.2f, 0.207f), new Vector3(0.055f, 0.43f, 0.024f), _shortsMaterial);
                AddPart("EnglandRightSide", PrimitiveType.Cube, new Vector3(0.335f, 0.2f, 0.207f), new Vector3(0.055f, 0.43f, 0.024f), _shortsMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Norway)
            {
                AddPart("NorwayCrossWhiteVertical", PrimitiveType.Cube, new Vector3(-0.13f, 0.28f, 0.207f), new Vector3(0.13f, 0.56f, 0.024f), _trimMaterial);
                AddPart("NorwayCrossWhiteHorizontal", PrimitiveType.Cube, new Vector3(0f, 0.39f, 0.209f), new Vector3(0.76f, 0.13f, 0.026f), _trimMaterial);
                AddPart("NorwayCrossNavyVertical", PrimitiveType.Cube, new Vector3(-0.13f, 0.28f, 0.211f), new Vector3(0.065f, 0.56f, 0.028f), _shortsMaterial);
                AddPart("NorwayCrossNavyHorizontal", PrimitiveType.Cube, new Vector3(0f, 0.39f, 0.213f), new Vector3(0.76f, 0.065f, 0.03f), _shortsMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Spain)
            {
                AddPart("SpainShoulderBand", PrimitiveType.Cube, new Vector3(0f, 0.47f, 0.207f), new Vector3(0.76f, 0.07f, 0.024f), _trimMaterial);
                AddPart("SpainLeftSide", PrimitiveType.Cube, new Vector3(-0.335f, 0.2f, 0.207f), new Vector3(0.05f, 0.43f, 0.024f), _trimMaterial);
                AddPart("SpainRightSide", PrimitiveType.Cube, new Vector3(0.335f, 0.2f, 0.207f), new Vector3(0.05f, 0.43f, 0.024f), _trimMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Poland)
            {
                AddPart("PolandShoulderBand", PrimitiveType.Cube, new Vector3(0f, 0.47f, 0.207f), new Vector3(0.76f, 0.055f, 0.024f), _trimMaterial);
                AddPart("PolandLeftSide", PrimitiveType.Cube, new Vector3(-0.335f, 0.2f, 0.207f), new Vector3(0.045f, 0.43f, 0.024f), _trimMaterial);
                AddPart("PolandRightSide", PrimitiveType.Cube, new Vector3(0.335f, 0.2f, 0.207f), new Vector3(0.045f, 0.43f, 0.024f), _trimMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Argentina && !kit.IsAway)
            {
                AddPart("ArgentinaCentreStripe", PrimitiveType.Cube, new Vector3(0f, 0.27f, 0.207f), new Vector3(0.12f, 0.55f, 0.024f), _trimMaterial);
                AddPart("ArgentinaLeftStripe", PrimitiveType.Cube, new Vector3(-0.26f, 0.27f, 0.207f), new Vector3(0.1f, 0.55f, 0.024f), _trimMaterial);
                AddPart("ArgentinaRightStripe", PrimitiveType.Cube, new Vector3(0.26f, 0.27f, 0.207f), new Vector3(0.1f, 0.55f, 0.024f), _trimMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.France)
            {
                AddPart("FranceShoulderBand", PrimitiveType.Cube, new Vector3(0f, 0.47f, 0.207f), new Vector3(0.76f, 0.055f, 0.024f), _trimMaterial);
                AddPart("FranceLeftSide", PrimitiveType.Cube, new Vector3(-0.335f, 0.2f, 0.207f), new Vector3(0.045f, 0.43f, 0.024f), _trimMaterial);
                AddPart("FranceRightSide", PrimitiveType.Cube, new Vector3(0.335f, 0.2f, 0.207f), new Vector3(0.045f, 0.43f, 0.024f), _trimMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Morocco)
            {
                AddPart("MoroccoCollarBand", PrimitiveType.Cube, new Vector3(0f, 0.48f, 0.207f), new Vector3(0.42f, 0.05f, 0.024f), _trimMaterial);
                AddPart("MoroccoLeftCuff", PrimitiveType.Cube, new Vector3(-0.35f, 0.38f, 0.207f), new Vector3(0.08f, 0.16f, 0.024f), _trimMaterial, -18f);
                AddPart("MoroccoRightCuff", PrimitiveType.Cube, new Vector3(0.35f, 0.38f, 0.207f), new Vector3(0.08f, 0.16f, 0.024f), _trimMaterial, 18f);
            }
            else if (kit.NationalTeam == NationalTeam.Belgium)
            {
                AddPart("BelgiumShoulderBand", PrimitiveType.Cube, new Vector3(0f, 0.47f, 0.207f), new Vector3(0.76f, 0.06f, 0.024f), _shortsMaterial);
                AddPart("BelgiumLeftGold", PrimitiveType.Cube, new Vector3(-0.335f, 0.2f, 0.207f), new Vector3(0.04f, 0.43f, 0.026f), _trimMaterial);
                AddPart("BelgiumRightGold", PrimitiveType.Cube, new Vector3(0.335f, 0.2f, 0.207f), new Vector3(0.04f, 0.43f, 0.026f), _trimMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Switzerland)
            {
                AddPart("SwitzerlandShoulderBand", PrimitiveType.Cube, new Vector3(0f, 0.47f, 0.207f), new Vector3(0.76f, 0.055f, 0.024f), _trimMaterial);
                AddPart("SwitzerlandLeftSide", PrimitiveType.Cube, new Vector3(-0.335f, 0.2f, 0.207f), new Vector3(0.045f, 0.43f, 0.024f), _trimMaterial);
                AddPart("SwitzerlandRightSide", PrimitiveType.Cube, new Vector3(0.335f, 0.2f, 0.207f), new Vector3(0.045f, 0.43f, 0.024f), _trimMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Brazil)
            {
                AddPart("BrazilShoulderBand", PrimitiveType.Cube, new Vector3(0f, 0.47f, 0.207f), new Vector3(0.76f, 0.06f, 0.024f), _trimMaterial);
                AddPart("BrazilChestFlash", PrimitiveType.Cube, new Vector3(0f, 0.31f, 0.207f), new Vector3(0.42f, 0.045f, 0.026f), _shortsMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Portugal)
            {
                AddPart("PortugalGreenSide", PrimitiveType.Cube, new Vector3(-0.335f, 0.2f, 0.207f), new Vector3(0.075f, 0.43f, 0.024f), _trimMaterial);
                AddPart("PortugalGoldBand", PrimitiveType.Cube, new Vector3(0f, 0.47f, 0.207f), new Vector3(0.76f, 0.045f, 0.026f), _shortsMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Netherlands)
            {
                AddPart("NetherlandsShoulderBand", PrimitiveType.Cube, new Vector3(0f, 0.47f, 0.207f), new Vector3(0.76f, 0.065f, 0.024f), _shortsMaterial);
                AddPart("NetherlandsCentre", PrimitiveType.Cube, new Vector3(0f, 0.25f, 0.207f), new Vector3(0.055f, 0.48f, 0.026f), _trimMaterial);
            }
            else if (kit.NationalTeam == NationalTeam.Mexico)
            {
                AddPart("MexicoChestBand", PrimitiveType.Cube, new Vector3(0f, 0.43f, 0.207f), new Vector3(0.72f, 0.055f, 0.024f), _trimMaterial);
                AddPart("MexicoLeftSide", PrimitiveType.Cube, new Vector3(-0.335f, 0.2f, 0.207f), new Vector3(0.045f, 0.43f, 0.024f), _shortsMaterial);
                AddPart("MexicoRightSide", PrimitiveType.Cube, new Vector3(0.335f, 0.2f, 0.207f), new Vector3(0.045f, 0.43f, 0.024f), _shortsMaterial);
            }
        }

        /// <summary>
        /// Waistband and side piping use the trim material, so dimming the trim darkens them too.
        /// </summary>
        private void BuildDetailedShorts()
        {
            AddPart("ShortsWaistband", PrimitiveType.Cube, new Vector3(0f, -0.025f, 0.205f), new Vector3(0.65f, 0.045f, 0.022f), _trimMaterial);
            AddPart("LeftShortsPiping", PrimitiveType.Cube, new Vector3(-0.305f, -0.17f, 0.205f), new Vector3(0.035f, 0.22f, 0.022f), _trimMaterial);
            AddPart("RightShortsPiping", PrimitiveType.Cube, new Vector3(0.305f, -0.17f, 0.205f), new Vector3(0.035f, 0.22f, 0.022f), _trimMaterial);
        }

        /// <summary>
        /// The special long-hair build returns early. Otherwise style is the appearance hash modulo
        /// 4, so values 0 to 3 reach the switch and 3 uses the default branch.
        /// </summary>
        private void BuildHair(Material material, int style, bool isHaaland)
        {
            if (isHaaland)
            {
                AddPart("HairTop", PrimitiveType.Cube, new Vector3(0f, 0.95f, -0.02f), new Vector3(0.39f, 0.11f, 0.36f), material);
                AddPart("LongHairBack", PrimitiveType.Cube, new Vector3(0f, 0.71f, -0.19f), new Vector3(0.34f, 0.46f, 0.13f), material);
                AddPart("LongHairLeft", PrimitiveType.Cube, new Vector3(-0.19f, 0.7f, -0.03f), new Vector3(0.08f, 0.39f, 0.16f), material);
                AddPart("LongHairRight", PrimitiveType.Cube, new Vector3(0.19f, 0.7f, -0.03f), new Vector3(0.08f, 0.39f, 0.16f), material);
                AddPart("Ponytail", PrimitiveType.Cube, new Vector3(0f, 0.53f, -0.29f), new Vector3(0.14f, 0.34f, 0.14f), material);
                return;
            }

            switch (style)
            {
                case 0:
                    // Short fade.
                    AddPart("HairCrop", PrimitiveType.Cube, new Vector3(0f, 0.93f, -0.01f), new Vector3(0.36f, 0.07f, 0.34f), material);
                    break;
                case 1:
                    // Flat top with a neat front.
                    AddPart("HairFlatTop", PrimitiveType.Cube, new Vector3(0f, 0.97f, -0.01f), new Vector3(0.34f, 0.15f, 0.32f), material);
                    AddPart("HairFront", PrimitiveType.Cube, new Vector3(0.08f, 0.91f, 0.16f), new Vector3(0.19f, 0.1f, 0.08f), material);
                    break;
                case 2:
                    // Slight side part.
                    AddPart("HairSidePart", PrimitiveType.Cube, new Vector3(-0.04f, 0.95f, -0.01f), new Vector3(0.37f, 0.11f, 0.34f), material, -5f);
                    AddPart("HairSide", PrimitiveType.Cube, new Vector3(-0.18f, 0.82f, -0.03f), new Vector3(0.07f, 0.22f, 0.25f), material);
                    break;
                default:
                    // Medium back trim.
                    AddPart("HairMediumTop", PrimitiveType.Cube, new Vector3(0f, 0.94f, -0.02f), new Vector3(0.37f, 0.11f, 0.35f), material);
                    AddPart("HairMediumBack", PrimitiveType.Cube, new Vector3(0f, 0.79f, -0.18f), new Vector3(0.34f, 0.27f, 0.1f), material);
                    break;
            }
        }

        /// <summary>
        /// Hash of id, team and name characters. It relies on integer wraparound, and the final
        /// mask clears the sign bit so the result is non-negative. Id 0, team value 0 and an empty
        /// name give 17.
        /// </summary>
        private static int AppearanceSeed(PlayerState player)
        {
            int hash = 17 + player.Id * 31 + (int)player.Team * 101;
            // A null display name hashes like an empty one.
            string name = player.DisplayName ?? string.Empty;
            for (int i = 0; i < name.Length; i++)
            {
                hash = hash * 31 + name[i];
            }
            return hash & int.MaxValue;
        }

        /// <summary>
        /// Draws the number twice: large on the back and small on the shorts front. Two-digit
        /// numbers get tighter spacing and thinner blocks, so 7 uses 0.085 spacing and 10 uses
        /// 0.06.
        /// </summary>
        private void AddKitNumbers(int number, KitNumberStyle numberStyle)
        {
            bool twoDigits = number >= 10;
            BuildPixelNumber(
                "BackNumber",
                number,
                new Vector3(0f, 0.28f, -0.155f),
                new Vector2(twoDigits ? 0.06f : 0.085f, 0.075f),
                new Vector3(twoDigits ? 0.05f : 0.07f, 0.062f, 0.018f),
                MaterialFactory.Unlit(ContrastNumberColor(_teamColor)),
                false,
                numberStyle);
            BuildPixelNumber(
                "ShortsNumber",
                number,
                new Vector3(-0.12f, -0.27f, 0.135f),
                new Vector2(twoDigits ? 0.013f : 0.022f, 0.023f),
                new Vector3(twoDigits ? 0.01f : 0.017f, 0.018f, 0.009f),
                MaterialFactory.Unlit(ContrastNumberColor(_shortsColor)),
                true,
                numberStyle);
        }

        /// <summary>
        /// Draws the number as cubes on a grid. Each glyph is 3 columns wide with a 1-column gap,
        /// and the whole string is centred on center. For "10": glyphColumns = 7, the '1' starts at
        /// column 0 and the '0' at column 4.
        /// </summary>
        private void BuildPixelNumber(
            string prefix,
            int number,
            Vector3 center,
            Vector2 spacing,
            Vector3 blockScale,
            Material material,
            bool mirrorX,
            KitNumberStyle numberStyle)
        {
            string text = number.ToString();
            int glyphColumns = text.Length * 3 + (text.Length - 1);
            // Negates the x offsets for the shorts number.
            float xDirection = mirrorX ? -1f : 1f;
            int cursor = 0;
            for (int glyphIndex = 0; glyphIndex < text.Length; glyphIndex++)
            {
                string[] rows = numberStyle switch
                {
                    KitNumberStyle.Norway2026 => NorwegianDigitRows(text[glyphIndex]),
                    KitNumberStyle.Argentina2006 => ArgentinaDigitRows(text[glyphIndex]),
                    _ => DigitRows(text[glyphIndex])
                };
                for (int row = 0; row < rows.Length; row++)
                {
                    for (int column = 0; column < 3; column++)
                    {
                        // A '1' in a row string places a block and any other character leaves a
                        // gap.
                        if (rows[row][column] != '1')
                        {
                            continue;
                        }
                        int cellColumn = cursor + column;
                        // Centres on the column grid. In "10", column 0 of the '0' is cell 4, so x
                        // = center.x + (4 − 3) × spacing.x.
                        float x = center.x + (cellColumn - (glyphColumns - 1) * 0.5f) *
                            spacing.x * xDirection;
                        // Row 0 is the top. A 5-row glyph puts row 0 two spacings above centre and
                        // row 4 two below.
                        float y = center.y + ((rows.Length - 1) * 0.5f - row) * spacing.y;
                        AddPart(
                            $"{prefix}_{glyphIndex}_{row}_{column}",
                            PrimitiveType.Cube,
                            new Vector3(x, y, center.z),
                            blockScale,
                            material);
                    }
                }
                // Advances past the 3 glyph columns plus the 1-column gap.
                cursor += 4;
            }
        }

        /// <summary>
        /// Standard 3×5 digit bitmaps, one string per row. The default branch serves '9' and any
        /// non-digit character.
        /// </summary>
        private static string[] DigitRows(char digit)
        {
            return digit switch
            {
                '0' => new[] { "111", "101", "101", "101", "111" },
                '1' => new[] { "010", "110", "010", "010", "111" },
                '2' => new[] { "110", "001", "111", "100", "111" },
                '3' => new[] { "110", "001", "011", "001", "110" },
                '4' => new[] { "101", "101", "111", "001", "001" },
                '5' => new[] { "111", "100", "110", "001", "110" },
                '6' => new[] { "011", "100", "111", "101", "111" },
                '7' => new[] { "111", "001", "010", "010", "010" },
                '8' => new[] { "111", "101", "111", "101", "111" },
                _ => new[] { "111", "101", "111", "001", "110" }
            };
        }

        /// <summary>
        /// Taller 3×7 bitmaps for one kit style. The default branch again serves '9' and other
        /// characters.
        /// </summary>
        private static string[] NorwegianDigitRows(char digit)
        {
            return digit switch
            {
                '0' => new[] { "111", "101", "101", "101", "101", "101", "111" },
                '1' => new[] { "010", "110", "010", "010", "010", "010", "111" },
                '2' => new[] { "110", "001", "001", "011", "100", "100", "111" },
                '3' => new[] { "110", "001", "001", "011", "001", "001", "110" },
                '4' => new[] { "101", "101", "101", "111", "001", "001", "001" },
                '5' => new[] { "111", "100", "100", "110", "001", "001", "110" },
                '6' => new[] { "011", "100", "100", "111", "101", "101", "111" },
                '7' => new[] { "111", "001", "001", "010", "010", "010", "010" },
                '8' => new[] { "111", "101", "101", "111", "101", "101", "111" },
                _ => new[] { "111", "101", "101", "011", "001", "001", "110" }
            };
        }

        /// <summary>
        /// A second 3×7 set for another kit style, with the same default handling.
        /// </summary>
        private static string[] ArgentinaDigitRows(char digit)
        {
            return digit switch
            {
                '0' => new[] { "111", "101", "101", "101", "101", "101", "111" },
                '1' => new[] { "110", "010", "010", "010", "010", "010", "111" },
                '2' => new[] { "110", "001", "001", "010", "100", "100", "111" },
                '3' => new[] { "110", "001", "001", "010", "001", "001", "110" },
                '4' => new[] { "101", "101", "101", "111", "001", "001", "001" },
                '5' => new[] { "111", "100", "100", "110", "001", "001", "110" },
                '6' => new[] { "011", "100", "100", "111", "101", "101", "111" },
                '7' => new[] { "111", "001", "001", "010", "010", "100", "100" },
                '8' => new[] { "111", "101", "101", "111", "101", "101", "111" },
                _ => new[] { "111", "101", "101", "011", "001", "010", "100" }
            };
        }

        /// <summary>
        /// Weighted luminance using the Rec. 709 coefficients. Light garments above 0.62 get a dark
        /// navy number and darker ones get off-white. White (1.0) gets navy, and pure red (0.2126)
        /// gets off-white.
        /// </summary>
        private static Color ContrastNumberColor(Color garment)
        {
            float luminance = garment.r * 0.2126f + garment.g * 0.7152f + garment.b * 0.0722f;
            return luminance > 0.62f ? new Color(0.025f, 0.045f, 0.09f) : new Color(0.98f, 0.98f, 0.94f);
        }

        /// <summary>
        /// TeamA faces +x and the other team faces −x.
        /// </summary>
        private void FaceAttackDirection() => transform.rotation = Team == Team.TeamA
            ? Quaternion.LookRotation(Vector3.right)
            : Quaternion.LookRotation(Vector3.left);

        /// <summary>
        /// Parts hang under this transform, not the model root, and rotate only about z. The shared
        /// material is assigned, so parts built from the same material change colour together when
        /// it is tinted.
        /// </summary>
        private GameObject AddPart(string name, PrimitiveType type, Vector3 position, Vector3 scale, Material material, float zRotation = 0f)
        {
            GameObject part = RuntimePrimitive.CreateVisual(type);
            part.name = name;
            part.transform.SetParent(transform, false);
            part.transform.localPosition = position;
            part.transform.localScale = scale;
            part.transform.localRotation = Quaternion.Euler(0f, 0f, zRotation);
            part.GetComponent<Renderer>().sharedMaterial = material;
            return part;
        }

        /// <summary>
        /// The ring sits 0.02 above a humanoid rig's origin, or at local −1 on other rigs. It
        /// stacks a faint aura quad 1.16 times wider under the bright glyph quad. The selection
        /// ring uses its own glyph texture.
        /// </summary>
        private GameObject BuildRing(string name, Color color, float diameter)
        {
            GameObject ring = new(name);
            ring.name = name;
            ring.transform.SetParent(transform, false);
            // Local offsets are scaled by this transform, so the −1 lands at the scaled foot level
            // of the block figure.
            float ringY = _usesHumanoidRig ? 0.02f : -1f;
            ring.transform.localPosition = new Vector3(0f, ringY, 0f);

            string textureResource = name == "SelectionRing"
                ? "Textures/Board/SelectionGlyph"
                : "Textures/Board/TacticalGlyph";
            Texture2D glyphTexture = Resources.Load<Texture2D>(textureResource);
            Material glyphMaterial = MaterialFactory.TexturedEmissiveTransparent(
                glyphTexture, new Color(color.r, color.g, color.b, 0.94f), 2.35f);
            Material auraMaterial = MaterialFactory.TexturedMarkerTransparent(
                glyphTexture, new Color(color.r, color.g, color.b, 0.13f));

            CreateTexturedRingLayer(ring.transform, "SoftAura", diameter * 1.16f, auraMaterial, 0f);
            Transform glyphLayer = CreateTexturedRingLayer(
                ring.transform, "TacticalGlyph", diameter, glyphMaterial, 0.012f);

            // A small point light with no shadows tints the grass around the player. The selection
            // ring is a little brighter at 0.34.
            Light ringLight = ring.AddComponent<Light>();
            ringLight.type = LightType.Point;
            ringLight.color = color;
            ringLight.range = diameter * 1.15f;
            ringLight.intensity = name == "SelectionRing" ? 0.34f : 0.28f;
            ringLight.shadows = LightShadows.None;

            // The glyph layer and light are handed to the ring's animation component.
            MagicalPlayerRing animatedRing = ring.AddComponent<MagicalPlayerRing>();
            animatedRing.Initialize(glyphLayer, ringLight);

            // Rings start hidden. The SetSelected, SetActivatable and SetPressured calls switch
            // them on.
            ring.SetActive(false);
            return ring;
        }

        /// <summary>
        /// A quad rotated 90° about x lies flat on the ground. Shadows are off both ways so the
        /// marker does not darken the grass or the player.
        /// </summary>
        private static Transform CreateTexturedRingLayer(
            Transform parent,
            string name,
            float diameter,
            Material material,
            float y)
        {
            GameObject layer = RuntimePrimitive.CreateVisual(PrimitiveType.Quad);
            layer.name = name;
            layer.transform.SetParent(parent, false);
            layer.transform.localPosition = new Vector3(0f, y, 0f);
            layer.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            layer.transform.localScale = new Vector3(diameter, diameter, 1f);

            Renderer renderer = layer.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return layer.transform;
        }

        private static readonly Color AvailableRingColor = new(0.3f, 1f, 0.65f);
        private static readonly Color PressureRingColor = new(1f, 0.25f, 0.2f);
        /// <summary>
        /// Starts empty so the pitch-clamping helpers see a length of zero before Init fills it.
        /// </summary>
        private Renderer[] _modelRenderers = System.Array.Empty<Renderer>();

        /// <summary>
        /// Blinking runs before the idle pose. Coroutines resumed after Update then write their own
        /// poses on top.
        /// </summary>
        private void Update()
        {
            UpdateBlink();
            UpdateIdleStep();
        }

        /// <summary>
        /// Runs after Update, so body turning and head aiming apply after the idle pose. The head
        /// is aimed after the body turn so it uses the final facing.
        /// </summary>
        private void LateUpdate()
        {
            UpdateActionAttention();
            UpdateHeadTracking();
        }

        public void TrackHeadToward(Transform target)
            => _headTrackingTarget = target;

        /// <summary>
        /// The watching-ball flag adds a head bob and wide eyes. The level-gaze flag flattens head
        /// pitch.
        /// </summary>
        public void WatchActionAround(
            Transform target,
            bool watchingNearbyBall = false,
            bool keepGazeLevel = false)
        {
            _actionAttentionTarget = target;
            _isWatchingNearbyBall = watchingNearbyBall;
            _keepsActionGazeLevel = keepGazeLevel;
        }

        /// <summary>
        /// Snaps the head back to rest straight away, unless a head target, an emote or a held
        /// reaction still owns it.
        /// </summary>
        public void ClearActionAttention()
        {
            _actionAttentionTarget = null;
            _isWatchingNearbyBall = false;
            _keepsActionGazeLevel = false;
            if (_headTrackingTarget == null && _headPivot != null && !_isEmoting && !_isHoldingGoalReaction)
            {
                _headPivot.localRotation = _headRestRotation;
            }
        }

        /// <summary>
        /// Returns the head to rest only when nothing else is steering it. With an attention target
        /// still set, LateUpdate keeps aiming at that.
        /// </summary>
        public void StopHeadTracking()
        {
            _headTrackingTarget = null;
            if (_headPivot != null && !_isEmoting && !_isHoldingGoalReaction && _actionAttentionTarget == null)
            {
                _headPivot.localRotation = _headRestRotation;
            }
        }

        /// <summary>
        /// Turns the whole body toward the attention target unless a move, kick, tackle, turn,
        /// emote, held reaction or juggle is driving the pose.
        /// </summary>
        private void UpdateActionAttention()
        {
            if (_actionAttentionTarget == null || IsAnimating || IsKicking || IsTackling
                || _isTurningToAction || _isEmoting || _isHoldingGoalReaction || _isJuggling)
            {
                return;
            }

            Vector3 toTarget = _actionAttentionTarget.position - transform.position;
            toTarget.y = 0f;
            // Ignores targets closer than about 0.42 horizontally (squared distance 0.18), where
            // the look direction would swing wildly.
            if (toTarget.sqrMagnitude < 0.18f)
            {
                return;
            }

            Quaternion targetRotation = Quaternion.LookRotation(toTarget.normalized, Vector3.up);
            // Frame-rate independent smoothing. At 60 fps the blend per frame is 1 − e^(−5.5/60) ≈
            // 0.088 of the remaining angle.
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                targetRotation,
                1f - Mathf.Exp(-5.5f * Time.deltaTime));
        }

        /// <summary>
        /// Aims the head at the head target, or else the attention target. Yaw is clamped to ±95°
        /// and pitch to −32..28° relative to the body.
        /// </summary>
        private void UpdateHeadTracking()
        {
            Transform target = _headTrackingTarget != null
                ? _headTrackingTarget
                : _actionAttentionTarget;
            if (target == null || _headPivot == null || _isEmoting || _isHoldingGoalReaction)
            {
                return;
            }

            Vector3 toTarget = target.position - transform.position;
            toTarget.y = 0f;
            // Very close targets ease the head back to rest at rate 10 instead of aiming.
            if (toTarget.sqrMagnitude < 0.18f)
            {
                _headPivot.localRotation = Quaternion.Slerp(
                    _headPivot.localRotation,
                    _headRestRotation,
                    1f - Mathf.Exp(-10f * Time.deltaTime));
                return;
            }

            Vector3 toHead = target.position - _headPivot.position;
            if (toHead.sqrMagnitude < 0.0001f)
            {
                return;
            }

            // The direction is converted into body space, so yaw and pitch are measured from where
            // the body faces.
            Vector3 localDirection = transform.InverseTransformDirection(toHead.normalized);
            float yaw = Mathf.Clamp(
                Mathf.Atan2(localDirection.x, localDirection.z) * Mathf.Rad2Deg,
                -95f,
                95f);
            // Positive Euler x tips the head down, so a target above eye level (positive y)
            // becomes negative pitch and the head lifts.
            float pitch = Mathf.Clamp(
                -Mathf.Asin(Mathf.Clamp(localDirection.y, -1f, 1f)) * Mathf.Rad2Deg,
                -32f,
                28f);
            if (_keepsActionGazeLevel)
            {
                pitch = 0f;
            }
            if (_isWatchingNearbyBall && !IsAnimating && !IsKicking && !IsTackling)
            {
                // A small nod of up to 4.2° while watching a nearby ball, phased by player so
                // heads do not bob together.
                pitch += Mathf.Sin(Time.time * 6.4f + _idlePhase * 3.1f) * 4.2f;
            }
            // The offset is applied on top of the rest rotation, so a tilted head pivot keeps its
            // built orientation.
            Quaternion targetRotation = _headRestRotation * Quaternion.Euler(pitch, yaw, 0f);
            _headPivot.localRotation = Quaternion.Slerp(
                _headPivot.localRotation,
                targetRotation,
                1f - Mathf.Exp(-14f * Time.deltaTime));
        }

        /// <summary>
        /// Shut eyes stay closed (height floored at 0.008). During moves and kicks the eyes are
        /// forced open without widening. Otherwise a 0.14 s blink starts once Time.time passes
        /// _nextBlinkTime.
        /// </summary>
        private void UpdateBlink()
        {
            if (_eyesShut)
            {
                SetEyeScale(_leftEye, _eyeOpenWidth, _eyeOpenHeight, 0f, false);
                SetEyeScale(_rightEye, _eyeOpenWidth, _eyeOpenHeight, 0f, false);
                SetEyeScale(_leftIris, _irisOpenWidth, _irisOpenHeight, 0f, false);
                SetEyeScale(_rightIris, _irisOpenWidth, _irisOpenHeight, 0f, false);
                SetEyeScale(_leftPupil, _pupilOpenWidth, _pupilOpenHeight, 0f, false);
                SetEyeScale(_rightPupil, _pupilOpenWidth, _pupilOpenHeight, 0f, false);
                return;
            }
            if (IsAnimating || IsKicking)
            {
                SetEyes(1f, false);
                return;
            }

            // Starts a blink when it is due and none has started for this schedule.
            if (Time.time >= _nextBlinkTime && _blinkEndTime <= _nextBlinkTime)
            {
                _blinkEndTime = Time.time + 0.14f;
            }

            float openness = 1f;
            if (Time.time < _blinkEndTime)
            {
                // Gives a V-shaped openness curve across the blink. 0.035 s into a blink that
                // began on schedule, InverseLerp gives 0.25 and openness is |0.5 − 1| = 0.5. It
                // reaches 0 at the midpoint.
                openness = Mathf.Abs(Mathf.InverseLerp(_nextBlinkTime, _blinkEndTime, Time.time) * 2f - 1f);
            }
            else if (_blinkEndTime > _nextBlinkTime)
            {
                // Schedules the next blink 1.8 to 4.4 s away. Zeroing the end time re-arms the
                // start check above.
                _nextBlinkTime = Time.time + 1.8f + Mathf.Abs(Mathf.Sin(Time.time * 1.73f + PlayerId)) * 2.6f;
                _blinkEndTime = 0f;
            }

            SetEyes(openness, isWide: true);
        }

        private void SetEyes(float openness, bool isWide = true)
        {
            // Eyes widen when the player is watching a nearby ball and the caller allows it.
            bool wide = isWide && _isWatchingNearbyBall;
            SetEyeScale(_leftEye, _eyeOpenWidth, _eyeOpenHeight, openness, wide);
            SetEyeScale(_rightEye, _eyeOpenWidth, _eyeOpenHeight, openness, wide);
            SetEyeScale(_leftIris, _irisOpenWidth, _irisOpenHeight, openness, wide);
            SetEyeScale(_rightIris, _irisOpenWidth, _irisOpenHeight, openness, wide);
            SetEyeScale(_leftPupil, _pupilOpenWidth, _pupilOpenHeight, openness, wide);
            SetEyeScale(_rightPupil, _pupilOpenWidth, _pupilOpenHeight, openness, wide);
        }

        /// <summary>
        /// Width is set to the open width (×1.12 when wide), and height to open height × openness
        /// (×1.22 when wide). The 0.008 floor keeps a closed eye as a thin line rather than a zero
        /// scale.
        /// </summary>
        private static void SetEyeScale(Transform eye, float openWidth, float openHeight, float openness, bool wide)
        {
            if (eye == null)
            {
                return;
            }
            Vector3 scale = eye.localScale;
            float widen = wide ? 1.22f : 1f;
            scale.x = openWidth * (wide ? 1.12f : 1f);
            scale.y = Mathf.Max(0.008f, openHeight * openness * widen);
            eye.localScale = scale;
        }

        /// <summary>
        /// Chooses the idle pose by priority: a held reaction, a move or clip, kick/tackle/emote,
        /// sole control, juggling, holding the ball, goalkeeper ready or defending poses, the happy
        /// idle, the outfield alternate idle, then the default weight shift.
        /// </summary>
        private void UpdateIdleStep()
        {
            // Cleared first, so it reports None whenever an earlier branch returns.
            ActiveGoalkeeperIdleAnimation = GoalkeeperIdleAnimation.None;
            if (_isHoldingGoalReaction)
            {
                return;
            }
            if (IsAnimating || _keeperClipPlaying)
            {
                return;
            }
            if (IsKicking || IsTackling || _isEmoting)
            {
                // A tackle gets the legs reset here. The tackle coroutine resumes after Update and
                // writes its pose on top, while kicks and emotes keep their own legs.
                if (!IsKicking && !_isEmoting)
                {
                    ResetLegPose();
                }
                return;
            }
            if (_isControllingBallUnderFoot)
            {
                UpdateSoleBallControlPose();
                return;
            }
            if (_isJuggling)
            {
                UpdateJuggleLegs();
                return;
            }
            if (_isHoldingBall)
            {
                UpdateGoalkeeperHoldingPose();
                ActiveGoalkeeperIdleAnimation = GoalkeeperIdleAnimation.HoldingBall;
                return;
            }

            // Per-player clock. Speed and phase come from the Init hash.
            float clock = Time.time * _idleSpeed + _idlePhase;
            if (_isGoalkeeper && _guardingGoalLine)
            {
                UpdateGoalkeeperReadyPose(clock);
                ActiveGoalkeeperIdleAnimation = GoalkeeperIdleAnimation.ReadyPose;
                return;
            }
            // A defending keeper tries the defending clip, then the happy idle clip, then the
            // procedural ready pose. Active reports whichever ran.
            if (_isGoalkeeper && _goalkeeperDefending)
            {
                if (UpdateGoalkeeperDefendingIdle())
                {
                    ActiveGoalkeeperIdleAnimation = Team == Team.TeamA
                        ? GoalkeeperIdleAnimation.DefendingIdle
                        : GoalkeeperIdleAnimation.DefendingIdle2;
                    return;
                }
                if (UpdateGoalkeeperHappyIdle())
                {
                    ActiveGoalkeeperIdleAnimation = GoalkeeperIdleAnimation.HappyIdle;
                    return;
                }
                UpdateGoalkeeperReadyPose(clock);
                ActiveGoalkeeperIdleAnimation = GoalkeeperIdleAnimation.ReadyPose;
                return;
            }
            if (_isGoalkeeper && UpdateGoalkeeperHappyIdle())
            {
                ActiveGoalkeeperIdleAnimation = GoalkeeperIdleAnimation.HappyIdle;
                return;
            }
            // The outfield alternate idle returns true while it owns the pose. In that case the
            // default weight shift below is skipped.
            if (UpdateOutfieldRandomIdle())
                {
                    return;
                }
            // step drives the alternating legs and body is a slower sway. Lifts use only the
            // positive half of each side, raised to 1.6 to sharpen the peak, so step 0.5 lifts the
            // left leg by about 0.33.
            float step = Mathf.Sin(clock);
            float body = Mathf.Sin(clock * 0.5f + 0.35f);
            float leftLift = Mathf.Pow(Mathf.Max(0f, step), 1.6f);
            float rightLift = Mathf.Pow(Mathf.Max(0f, -step), 1.6f);

            // On a jointed rig, positions are pinned to base and only small rotations are applied:
            // ±3.5° leg swing, under 1° of body sway and ±2.6° arm swing.
            if (_usesHumanoidRig)
            {
                _leftLeg.localPosition = _leftLegBase;
                _rightLeg.localPosition = _rightLegBase;
                _leftBoot.localPosition = _leftBootBase;
                _rightBoot.localPosition = _rightBootBase;
                _leftLeg.localRotation = _leftLegRestRotation * Quaternion.Euler(step * 3.5f, 0f, body * 0.7f);
                _rightLeg.localRotation = _rightLegRestRotation * Quaternion.Euler(-step * 3.5f, 0f, -body * 0.7f);
                _leftBoot.localRotation = _leftBootRestRotation;
                _rightBoot.localRotation = _rightBootRestRotation;
                if (_modelRoot != null)
                {
                    _modelRoot.localPosition = _modelRootBase;
                    _modelRoot.localRotation = Quaternion.Euler(0f, body * 0.4f, -body * 0.35f);
                }
                if (_leftArm != null && _rightArm != null)
                {
                    _leftArm.localRotation = _leftArmRestRotation * Quaternion.Euler(step * 2.6f, 0f, -body * 0.8f);
                    _rightArm.localRotation = _rightArmRestRotation * Quaternion.Euler(-step * 2.6f, 0f, body * 0.8f);
                }
                return;
            }

            // On the block figure the legs slide forward and back by the stride and lift up to
            // 0.03, and the body bobs slightly as the lifts sum.
            _leftLeg.localPosition = _leftLegBase + new Vector3(0f, leftLift * 0.03f, step * _idleStride);
            _rightLeg.localPosition = _rightLegBase + new Vector3(0f, rightLift * 0.03f, -step * _idleStride);
            if (_modelRoot != null)
            {
                float breathe = (leftLift + rightLift) * 0.008f;
                _modelRoot.localPosition = _modelRootBase + new Vector3(body * 0.006f, breathe, 0f);
                _modelRoot.localRotation = Quaternion.Euler(step * 0.7f, 0f, -body * 0.8f);
            }
            if (_leftArm != null && _rightArm != null)
            {
                _leftArm.localRotation = _leftArmRestRotation * Quaternion.Euler(step * 1.8f, 0f, -body * 1.2f);
                _rightArm.localRotation = _rightArmRestRotation * Quaternion.Euler(-step * 1.8f, 0f, body * 1.2f);
            }
        }

        /// <summary>
        /// Samples the team's defending clip, or the other team's if it is missing, then widens the
        /// arms. It returns false when the library or both clips are absent.
        /// </summary>
        private bool UpdateGoalkeeperDefendingIdle()
        {
            if (_goalkeeperAnimations == null)
            {
                return false;
            }
            AnimationClip idle = Team == Team.TeamA
                ? _goalkeeperAnimations.DefendingIdle
                : _goalkeeperAnimations.DefendingIdle2;
            idle ??= Team == Team.TeamA
                ? _goalkeeperAnimations.DefendingIdle2
                : _goalkeeperAnimations.DefendingIdle;
            if (!SampleLoopingGoalkeeperClip(idle))
            {
                return false;
            }
            // The clip is re-sampled before this call every frame, so the extra spread is added
            // once and does not accumulate.
            WidenGoalkeeperArms(GoalkeeperAlertArmSpread);
            return true;
        }

        /// <summary>
        /// Rotates each arm about the body's forward axis, starting from its current sampled
        /// rotation. The left arm gets a negative angle and the right a positive one, so both open
        /// outward.
        /// </summary>
        private void WidenGoalkeeperArms(float spread)
        {
            if (_leftArm != null)
            {
                RotateAroundWorldAxis(
                    _leftArm,
                    _leftArm.localRotation,
                    transform.forward,
                    -spread);
            }
            if (_rightArm != null)
            {
                RotateAroundWorldAxis(
                    _rightArm,
                    _rightArm.localRotation,
                    transform.forward,
                    spread);
            }
        }

        private bool UpdateGoalkeeperHappyIdle()
        {
            AnimationClip idle = _goalkeeperAnimations != null ? _goalkeeperAnimations.HappyIdle : null;
            return SampleLoopingGoalkeeperClip(idle);
        }

        /// <summary>
        /// Loops a clip by wall time offset by the player's phase, so keepers do not move in step.
        /// A 2 s clip at time 5.3 with phase 0.6 samples 5.9 mod 2 = 1.9 s, or 0.95 normalized. The
        /// 0.001 floor avoids dividing by a zero length.
        /// </summary>
        private bool SampleLoopingGoalkeeperClip(AnimationClip clip)
        {
            if (clip == null || _goalkeeperAnimations == null)
            {
                return false;
            }
            float clipSeconds = Mathf.Max(clip.length, 0.001f);
            float clipTime = Mathf.Repeat(Time.time + _idlePhase, clipSeconds);
            return _goalkeeperAnimations.Sample(clip, clipTime / clipSeconds);
        }

        /// <summary>
        /// Outfield players on a jointed rig occasionally play a short alternate idle. While one
        /// runs it returns true with progress from 0 to 1. When it ends, the rig rest pose is
        /// restored once and the end time is cleared.
        /// </summary>
        private bool UpdateOutfieldRandomIdle()
        {
            if (_isGoalkeeper || !_usesHumanoidRig)
            {
                return false;
            }
            if (Time.time < _alternateIdleEndTime)
            {
                float duration = Mathf.Max(_alternateIdleEndTime - _alternateIdleStartTime, 0.001f);
                ApplySafeOutfieldIdle(_alternateIdleStyle, Mathf.Clamp01((Time.time - _alternateIdleStartTime) / duration));
                return true;
            }
            if (_alternateIdleEndTime > 0f)
            {
                _goalkeeperAnimations?.RestoreRestPose();
                _alternateIdleEndTime = 0f;
            }
            if (Time.time < _nextAlternateIdleTime)
            {
                return false;
            }
            // Linear congruential step. unchecked lets the multiply wrap, and the mask keeps the
            // roll non-negative.
            _alternateIdleSequence = unchecked(_alternateIdleSequence * 1103515245 + 12345);
            int roll = _alternateIdleSequence & int.MaxValue;
            // About one roll in three starts an alternate idle lasting 1.8 to 2.76 s with style 1
            // or 2. A roll of 21 gives 1.8 s and style 1 + (7 mod 2) = 2. Other rolls wait 2.8 to
            // 6.58 s before trying again.
            if (roll % 3 == 0)
            {
                _alternateIdleStartTime = Time.time;
                _alternateIdleEndTime = Time.time + 1.8f + (roll % 7) * 0.16f;
                _alternateIdleStyle = 1 + ((roll / 3) % 2);
                _nextAlternateIdleTime = _alternateIdleEndTime;
                ApplySafeOutfieldIdle(_alternateIdleStyle, 0f);
                return true;
            }
            _nextAlternateIdleTime = Time.time + 2.8f + (roll % 19) * 0.21f;
            return false;
        }

        /// <summary>
        /// Legs are pinned to rest while the arms, head and body move a little. wave is a single
        /// hump and body a full sine cycle, so both are zero at progress 0 and 1 and the pose
        /// begins and ends at rest.
        /// </summary>
        private void ApplySafeOutfieldIdle(int style, float progress)
        {
            float wave = Mathf.Sin(Mathf.Clamp01(progress) * Mathf.PI);
            float body = Mathf.Sin(progress * Mathf.PI * 2f);
            _leftLeg.localPosition = _leftLegBase;
            _rightLeg.localPosition = _rightLegBase;
            _leftBoot.localPosition = _leftBootBase;
            _rightBoot.localPosition = _rightBootBase;
            _leftLeg.localRotation = _leftLegRestRotation;
            _rightLeg.localRotation = _rightLegRestRotation;
            _leftBoot.localRotation = _leftBootRestRotation;
            _rightBoot.localRotation = _rightBootRestRotation;
            if (_leftArm != null && _rightArm != null)
            {
                // Style 1 swings arms back and forth over the cycle. Style 2 lifts them once by up
                // to 4°.
                float sweep = style == 1 ? body * 2.5f : wave * 4f;
                _leftArm.localRotation = _leftArmRestRotation * Quaternion.Euler(sweep, 0f, -wave * 2f);
                _rightArm.localRotation = _rightArmRestRotation * Quaternion.Euler(-sweep, 0f, wave * 2f);
            }
            if (_headPivot != null)
            {
                // Style 1 turns the head up to 9° each way, and style 2 up to 5° the other way.
                float turn = style == 1 ? body * 9f : -body * 5f;
                _headPivot.localRotation = _headRestRotation * Quaternion.Euler(
                    wave * 2f,
                    turn,
                    0f);
            }
            if (_modelRoot != null)
            {
                float bodySway = style == 1 ? body * 0.006f : wave * 0.012f;
                _modelRoot.localPosition = _modelRootBase + new Vector3(bodySway, 0f, 0f);
                _modelRoot.localRotation = Quaternion.Euler(
                    0f,
                    style == 1 ? body * 0.8f : 0f,
                    -bodySway * 70f);
            }
        }

        /// <summary>
        /// Applies the idle pose immediately and returns the goalkeeper idle
        /// animation that was used.
        /// </summary>
        public GoalkeeperIdleAnimation RefreshIdleAnimationNow()
        {
            // Running the idle step here can also roll and start the outfield alternate idle
            // early, since that check lives inside it.
            UpdateIdleStep();
            return ActiveGoalkeeperIdleAnimation;
        }

        /// <summary>
        /// Goalkeeper ready stance. It uses a slow clock (0.34 × idle clock), a weight shift that
        /// spreads the legs 7 ± 5° and arms held out about 62° with a 22° hand sway.
        /// </summary>
        private void UpdateGoalkeeperReadyPose(float clock)
        {
            float seconds = clock * 0.34f;
            float sway = Mathf.Cos(seconds * 2f);
            float weightShift = Mathf.Sin(seconds * 1.35f);
            if (_usesHumanoidRig)
            {
                _leftLeg.localPosition = _leftLegBase;
                _rightLeg.localPosition = _rightLegBase;
                _leftBoot.localPosition = _leftBootBase;
                _rightBoot.localPosition = _rightBootBase;

                // With a weight shift of 1, the legs spread 12° each side, and at −1 they spread
                // 2°.
                float legSpread = 7f + weightShift * 5f;
                SwingAroundFacing(_leftLeg, _leftLegRestRotation, -legSpread);
                SwingAroundFacing(_rightLeg, _rightLegRestRotation, legSpread);
                SwingAroundFacing(_leftBoot, _leftBootRestRotation, weightShift * 2.5f);
                SwingAroundFacing(_rightBoot, _rightBootRestRotation, weightShift * 2.5f);

                if (_modelRoot != null)
                {
                    _modelRoot.localPosition = _modelRootBase + new Vector3(
                        weightShift * 0.02f,
                        -0.012f + sway * 0.004f,
                        0f);
                    _modelRoot.localRotation = Quaternion.Euler(
                        3.5f + sway * 0.35f,
                        0f,
                        -weightShift * 2.5f);
                }
                // Left arm angles are negated so both arms rise outward about the forward axis.
                // The sway subtracts from the left and right together, so the hands drift the same
                // way.
                float armAbduction = 62f;
                float handSway = Mathf.Sin(clock * 0.85f) * 22f;
                SwingAroundFacing(_leftArm, _leftArmRestRotation, -(armAbduction + handSway));
                SwingAroundFacing(_rightArm, _rightArmRestRotation, armAbduction - handSway);
                return;
            }
            // On the block figure the legs step 0.045 apart, the body crouches about 0.028, and
            // the arms use Euler offsets instead of world-axis swings.
            _leftLeg.localPosition = _leftLegBase + new Vector3(-0.045f + weightShift * 0.01f, 0f, 0f);
            _rightLeg.localPosition = _rightLegBase + new Vector3(0.045f + weightShift * 0.01f, 0f, 0f);
            if (_modelRoot != null)
            {
                float height = -0.028f + sway * 0.006f;
                _modelRoot.localPosition = _modelRootBase + new Vector3(weightShift * 0.022f, height, 0f);
                _modelRoot.localRotation = Quaternion.Euler(3.5f + sway * 0.7f, 0f, -weightShift * 3f);
            }
            if (_leftArm != null && _rightArm != null)
            {
                float armSpread = 52f + sway;
                float handSway = Mathf.Sin(clock * 0.85f) * 20f;
                _leftArm.localRotation = _leftArmRestRotation * Quaternion.Euler(
                    12f,
                    -10f,
                    -(armSpread + handSway));
                _rightArm.localRotation = _rightArmRestRotation * Quaternion.Euler(
                    12f,
                    10f,
                    armSpread - handSway);
            }
        }

        /// <summary>
        /// Swings a bone about the body's forward axis, which moves limbs sideways in the body's
        /// frame.
        /// </summary>
        private void SwingAroundFacing(Transform bone, Quaternion restRotation, float degrees)
        {
            RotateAroundWorldAxis(bone, restRotation, transform.forward, degrees);
        }

        /// <summary>
        /// Applies a rotation about a world axis on top of the bone's rest rotation. Conjugating by
        /// the parent's world rotation converts the world rotation into the parent's frame, so the
        /// swing stays about the given axis however the parent is turned. A null bone is ignored,
        /// so optional bones can be passed.
        /// </summary>
        private static void RotateAroundWorldAxis(
            Transform bone,
            Quaternion restRotation,
            Vector3 worldAxis,
            float degrees)
        {
            if (bone == null)
            {
                return;
            }
            Quaternion worldRotation = Quaternion.AngleAxis(degrees, worldAxis);
            Quaternion parentRotation = bone.parent != null ? bone.parent.rotation : Quaternion.identity;
            bone.localRotation = Quaternion.Inverse(parentRotation) * worldRotation * parentRotation * restRotation;
        }

        /// <summary>
        /// JuggleRhythm supplies the lift amount and which foot is up (0 meaning left). Only that
        /// leg bends: 34° at the hip and 18° at the boot on a jointed rig, or a 0.16 up and 0.3
        /// forward slide on the block figure.
        /// </summary>
        private void UpdateJuggleLegs()
        {
            float lift = JuggleRhythm.LegLift(Time.time);
            bool leftActive = JuggleRhythm.ActiveFoot(Time.time) == 0;
            if (_usesHumanoidRig)
            {
                _leftLeg.localPosition = _leftLegBase;
                _rightLeg.localPosition = _rightLegBase;
                _leftBoot.localPosition = _leftBootBase;
                _rightBoot.localPosition = _rightBootBase;
                _leftLeg.localRotation = _leftLegRestRotation * Quaternion.Euler(leftActive ? lift * 34f : 0f, 0f, 0f);
                _rightLeg.localRotation = _rightLegRestRotation * Quaternion.Euler(leftActive ? 0f : lift * 34f, 0f, 0f);
                _leftBoot.localRotation = _leftBootRestRotation * Quaternion.Euler(leftActive ? -lift * 18f : 0f, 0f, 0f);
                _rightBoot.localRotation = _rightBootRestRotation * Quaternion.Euler(leftActive ? 0f : -lift * 18f, 0f, 0f);
                return;
            }
            Vector3 offset = new Vector3(0f, lift * 0.16f, lift * 0.3f);
            _leftLeg.localPosition = _leftLegBase + (leftActive ? offset : Vector3.zero);
            _leftBoot.localPosition = _leftBootBase + (leftActive ? offset : Vector3.zero);
            _rightLeg.localPosition = _rightLegBase + (leftActive ? Vector3.zero : offset);
            _rightBoot.localPosition = _rightBootBase + (leftActive ? Vector3.zero : offset);
        }

        /// <summary>
        /// Setters like this one do nothing when the value is unchanged, so repeated calls do not
        /// reset the pose. Leaving the state resets the legs.
        /// </summary>
        public void SetGuardingGoalLine(bool guarding)
        {
            if (_guardingGoalLine == guarding)
            {
                return;
            }
            _guardingGoalLine = guarding;
            if (!guarding)
            {
                ResetLegPose();
            }
        }

        public void SetGoalkeeperDefending(bool defending)
        {
            // Outfield players cannot enter the defending stance. Leaving it resets the legs only
            // when no move, kick, tackle or emote owns the pose.
            defending = defending && _isGoalkeeper;
            if (_goalkeeperDefending == defending)
            {
                return;
            }
            _goalkeeperDefending = defending;
            if (!defending && !IsAnimating && !IsKicking && !IsTackling && !_isEmoting)
            {
                ResetLegPose();
            }
        }

        public void SetJuggling(bool juggling)
        {
            if (_isJuggling == juggling)
            {
                return;
            }
            _isJuggling = juggling;
            if (!juggling)
            {
                ResetLegPose();
            }
        }

        public void SetHoldingBall(bool holding)
        {
            // Holding the ball is limited to goalkeepers.
            holding = holding && _isGoalkeeper;
            if (_isHoldingBall == holding)
            {
                return;
            }
            _isHoldingBall = holding;
            if (!holding && !IsKicking && !IsTackling && !_isEmoting)
            {
                ResetLegPose();
            }
        }

        public void SetControllingBallUnderFoot(bool controlling)
        {
            // Sole control is limited to outfield players.
            controlling = controlling && !_isGoalkeeper;
            if (_isControllingBallUnderFoot == controlling)
            {
                return;
            }
            _isControllingBallUnderFoot = controlling;
            if (!controlling && !IsKicking && !IsTackling && !_isEmoting)
            {
                ResetLegPose();
            }
        }

        /// <summary>
        /// Outfield sole-on-ball pose, rebuilt from rest every frame. The body shifts 0.034 away
        /// from the working foot, and the working leg is bent by IK on a jointed rig or lifted by
        /// offsets on the block figure. The standing leg tips 2° about the right axis.
        /// </summary>
        private void UpdateSoleBallControlPose()
        {
            bool leftFooted = _preferredFoot == PreferredFoot.Left;
            float side = leftFooted ? -1f : 1f;
            float settle = Mathf.Sin(Time.time * 2.3f + PlayerId) * 0.012f;
            // Starting from rest keeps the IK measuring the bone lengths from the built pose
            // rather than last frame's bent pose.
            ResetLegPose();

            Transform activeLeg = leftFooted ? _leftLeg : _rightLeg;
            Transform activeLowerLeg = leftFooted ? _leftLowerLeg : _rightLowerLeg;
            Transform activeBoot = leftFooted ? _leftBoot : _rightBoot;
            Transform plantedLeg = leftFooted ? _rightLeg : _leftLeg;
            Quaternion plantedLegRest = leftFooted ? _rightLegRestRotation : _leftLegRestRotation;
            if (_modelRoot != null)
            {
                _modelRoot.localPosition = _modelRootBase + new Vector3(-side * 0.034f, settle * 0.25f, 0f);
                _modelRoot.localRotation = Quaternion.Euler(-2f, 0f, side * 5f);
            }
            if (_usesHumanoidRig)
            {
                ApplySoleControlIk(activeLeg, activeLowerLeg, activeBoot, leftFooted, side);
                RotateAroundWorldAxis(plantedLeg, plantedLegRest, transform.right, 2f);
            }
            else
            {
                Vector3 activeLegBase = leftFooted ? _leftLegBase : _rightLegBase;
                Vector3 activeBootBase = leftFooted ? _leftBootBase : _rightBootBase;
                activeLeg.localPosition = activeLegBase + new Vector3(0f, 0.15f, 0.16f);
                activeBoot.localPosition = activeBootBase + new Vector3(0f, 0.25f, 0.25f);
            }
            if (_leftArm != null && _rightArm != null)
            {
                _leftArm.localRotation = _leftArmRestRotation * Quaternion.Euler(0f, 0f, -side * 5f);
                _rightArm.localRotation = _rightArmRestRotation * Quaternion.Euler(0f, 0f, -side * 5f);
            }
        }

        /// <summary>
        /// Two-bone IK that puts the boot 0.085 behind and 0.215 above the ball spot. Lengths are
        /// measured from the current positions, the reach is clamped to what the chain can span,
        /// and the knee is pushed forward and outward by the bend hint.
        /// </summary>
        private void ApplySoleControlIk(
            Transform upperLeg,
            Transform lowerLeg,
            Transform boot,
            bool leftFooted,
            float side)
        {
            if (upperLeg == null || lowerLeg == null || boot == null)
            {
                return;
            }
            Vector3 hip = upperLeg.position;
            Vector3 knee = lowerLeg.position;
            Vector3 currentFoot = boot.position;
            float upperLength = Vector3.Distance(hip, knee);
            float lowerLength = Vector3.Distance(knee, currentFoot);
            if (upperLength < 0.001f || lowerLength < 0.001f)
            {
                return;
            }

            Vector3 ballPosition = DominantFootBallPosition;
            Vector3 footTarget = ballPosition - transform.forward * 0.085f + Vector3.up * 0.215f;
            Vector3 towardFoot = footTarget - hip;
            float rawDistance = towardFoot.magnitude;
            if (rawDistance < 0.001f)
            {
                return;
            }

            Vector3 direction = towardFoot / rawDistance;
            // Clamping keeps the law-of-cosines step below defined. Targets too close or too far
            // make the leg fold or straighten instead of producing a NaN.
            float distance = Mathf.Clamp(
                rawDistance,
                Mathf.Abs(upperLength - lowerLength) + 0.001f,
                upperLength + lowerLength - 0.001f);
            Vector3 bendHint = Vector3.ProjectOnPlane(
                transform.forward * 0.72f + transform.right * side * 0.58f,
                direction).normalized;
            // Falls back to a sideways hint when the preferred hint is parallel to the leg
            // direction and projects to nothing.
            if (bendHint.sqrMagnitude < 0.001f)
            {
                bendHint = transform.right * side;
            }

            // Distance from hip to the knee's foot point along the hip-foot line. With thigh and
            // shin both 0.45 and reach 0.6, this is 0.3 and the knee sits √(0.2025 − 0.09) ≈ 0.335
            // off the line.
            float hipOffset = (upperLength * upperLength - lowerLength * lowerLength + distance * distance) /
                (2f * distance);
            float bendHeight = Mathf.Sqrt(Mathf.Max(0f, upperLength * upperLength - hipOffset * hipOffset));
            Vector3 targetKnee = hip + direction * hipOffset + bendHint * bendHeight;
            Vector3 currentThigh = (lowerLeg.position - upperLeg.position).normalized;
            Vector3 wantedThigh = (targetKnee - upperLeg.position).normalized;
            // The thigh is rotated first. The shin direction below is then read from the moved
            // knee, so the two steps must stay in this order.
            upperLeg.rotation = Quaternion.FromToRotation(currentThigh, wantedThigh) * upperLeg.rotation;

            Vector3 currentShank = (boot.position - lowerLeg.position).normalized;
            Vector3 wantedShank = (footTarget - lowerLeg.position).normalized;
            lowerLeg.rotation = Quaternion.FromToRotation(currentShank, wantedShank) * lowerLeg.rotation;
            // The boot is reset to its built orientation relative to the body, so the foot stays
            // flat however far the leg bent.
            boot.rotation = transform.rotation * (leftFooted ? _leftBootRestFacingRotation : _rightBootRestFacingRotation);
        }

        /// <summary>
        /// Samples the happy idle clip without the player phase offset, or a small procedural
        /// settle when the clip is missing. Both arms are then solved so the wrists meet 0.205
        /// either side of the hold point.
        /// </summary>
        private void UpdateGoalkeeperHoldingPose()
        {
            AnimationClip idle = _goalkeeperAnimations != null
                ? _goalkeeperAnimations.HappyIdle
                : null;
            if (idle != null)
            {
                float cycle = Mathf.Max(idle.length, 0.001f);
                _goalkeeperAnimations.Sample(idle, Mathf.Repeat(Time.time, cycle) / cycle);
            }
            else
            {
                ResetLegPose();
                if (_modelRoot != null)
                {
                    float settle = Mathf.Sin(Time.time * 2.8f) * 0.004f;
                    _modelRoot.localPosition = _modelRootBase + Vector3.up * settle;
                    _modelRoot.localRotation = Quaternion.Euler(-3f, 0f, 0f);
                }
            }

            // Solved after the clip has been sampled, so the hands end on the
            // ball hold point in front of the chest.
            float pitchY = transform.position.y - _heightOffset;
            Vector3 wrists = transform.position + transform.forward * 0.34f;
            wrists.y = pitchY + 0.94f;
            SolveKeeperHoldingArm(
                _leftArm,
                _leftLowerArm,
                _leftHand,
                wrists - transform.right * 0.205f,
                -1f);
            SolveKeeperHoldingArm(
                _rightArm,
                _rightLowerArm,
                _rightHand,
                wrists + transform.right * 0.205f,
                1f);
        }

        /// <summary>
        /// Same two-bone IK for an arm, with the elbow hinted down, outward and slightly back. It
        /// skips chains with a missing bone or where two links are the same transform, since the
        /// lengths and directions would be meaningless.
        /// </summary>
        private void SolveKeeperHoldingArm(
            Transform upperArm,
            Transform lowerArm,
            Transform hand,
            Vector3 wristTarget,
            float side)
        {
            if (upperArm == null || lowerArm == null || hand == null ||
                upperArm == lowerArm || lowerArm == hand)
            {
                return;
            }
            float upperLength = Vector3.Distance(upperArm.position, lowerArm.position);
            float lowerLength = Vector3.Distance(lowerArm.position, hand.position);
            Vector3 delta = wristTarget - upperArm.position;
            // The lower bound avoids dividing by zero. The upper bound keeps the arm from fully
            // locking straight.
            float distance = Mathf.Clamp(
                delta.magnitude,
                0.001f,
                Mathf.Max(0.001f, upperLength + lowerLength - 0.002f));
            Vector3 direction = delta.normalized;
            Vector3 bendHint = Vector3.ProjectOnPlane(
                Vector3.down * 0.62f + transform.right * side * 0.42f - transform.forward * 0.12f,
                direction).normalized;
            if (bendHint.sqrMagnitude < 0.001f)
            {
                bendHint = transform.right * side;
            }
            float shoulderOffset = (upperLength * upperLength - lowerLength * lowerLength + distance * distance) /
                (2f * distance);
            float bendHeight = Mathf.Sqrt(Mathf.Max(0f, upperLength * upperLength - shoulderOffset * shoulderOffset));
            Vector3 targetElbow = upperArm.position + direction * shoulderOffset + bendHint * bendHeight;

            Vector3 currentUpper = (lowerArm.position - upperArm.position).normalized;
            Vector3 wantedUpper = (targetElbow - upperArm.position).normalized;
            upperArm.rotation = Quaternion.FromToRotation(currentUpper, wantedUpper) * upperArm.rotation;
            Vector3 currentLower = (hand.position - lowerArm.position).normalized;
            Vector3 wantedLower = (wristTarget - lowerArm.position).normalized;
            lowerArm.rotation = Quaternion.FromToRotation(currentLower, wantedLower) * lowerArm.rotation;
        }

        /// <summary>
        /// Ignored while a kick is already running. releaseAt is clamped to 0..1, and 0 fires the
        /// callback as the kick starts.
        /// </summary>
        public void PlayKick(System.Action onKickStarted = null, float releaseAt = 0f)
        {
            if (IsKicking)
            {
                return;
            }
            StartCoroutine(KickRoutine(onKickStarted, Mathf.Clamp01(releaseAt)));
        }

        public void PlayEliteVolley(System.Action onVolleyStarted = null)
        {
            if (IsKicking)
            {
                return;
            }
            StartCoroutine(EliteVolleyRoutine(onVolleyStarted));
        }

        /// <summary>
        /// Plays the drop-kick clip when the library has one, and the procedural punt otherwise.
        /// Both clear the ball-held flag at the start.
        /// </summary>
        public void PlayGoalkeeperPunt()
        {
            if (!_isGoalkeeper || IsKicking)
            {
                return;
            }
            AnimationClip dropKick = _goalkeeperAnimations != null
                ? _goalkeeperAnimations.DropKick
                : null;
            StartCoroutine(dropKick != null
                ? ImportedGoalkeeperPuntRoutine(dropKick)
                : GoalkeeperPuntRoutine());
        }

        /// <summary>
        /// When the keeper cannot act, both callbacks fire at once so the caller is not left
        /// waiting. The clip is chosen by team with the other team's clip as fallback. With no
        /// clip, the ball is released and both callbacks fire.
        /// </summary>
        public void PlayGoalkeeperPlaceBall(System.Action onBallPlaced, System.Action onComplete)
        {
            if (!_isGoalkeeper || IsAnimating || IsKicking || IsTackling || _isEmoting)
            {
                onBallPlaced?.Invoke();
                onComplete?.Invoke();
                return;
            }
            AnimationClip clip = _goalkeeperAnimations != null
                ? Team == Team.TeamA
                    ? _goalkeeperAnimations.PlacingBall
                    : _goalkeeperAnimations.PlacingBall2
                : null;
            clip ??= _goalkeeperAnimations != null
                ? Team == Team.TeamA
                    ? _goalkeeperAnimations.PlacingBall2
                    : _goalkeeperAnimations.PlacingBall
                : null;
            if (clip == null)
            {
                _isHoldingBall = false;
                onBallPlaced?.Invoke();
                onComplete?.Invoke();
                return;
            }
            StartCoroutine(GoalkeeperPlacingBallRoutine(clip, onBallPlaced, onComplete));
        }

        /// <summary>
        /// Without the ground-pass clip, it falls back to the ordinary kick with the callback fired
        /// immediately.
        /// </summary>
        public void PlayGoalkeeperGroundPass(System.Action onKickStarted)
        {
            if (!_isGoalkeeper || IsKicking)
            {
                return;
            }
            AnimationClip clip = _goalkeeperAnimations != null
                ? _goalkeeperAnimations.GroundPass
                : null;
            if (clip == null)
            {
                PlayKick(onKickStarted, 0f);
                return;
            }
            StartCoroutine(GoalkeeperGroundPassRoutine(clip, onKickStarted));
        }

        /// <summary>
        /// Ground catch lasts 0.92 s with ball collection at 0.56 s. If the keeper cannot play it,
        /// both callbacks fire straight away.
        /// </summary>
        public void PlayGoalkeeperGroundCatch(
            System.Action onBallCollected,
            System.Action onComplete)
        {
            AnimationClip clip = _goalkeeperAnimations != null
                ? _goalkeeperAnimations.GroundCatch
                : null;
            if (!_isGoalkeeper || clip == null || IsAnimating || IsKicking || IsTackling || _isEmoting)
            {
                onBallCollected?.Invoke();
                onComplete?.Invoke();
                return;
            }
            StartCoroutine(GoalkeeperCatchRoutine(
                clip,
                0.92f,
                0.56f,
                trackIncomingBall: false,
                transform.position + transform.forward,
                onBallCollected,
                onComplete));
        }

        /// <summary>
        /// High catches run 0.96 s with contact at 0.48 s, and body catches 0.82 s with contact at
        /// 0.44 s. The target is stored for GoalkeeperSaveContactPosition. A request the keeper
        /// cannot play is dropped without a callback.
        /// </summary>
        public void PlayGoalkeeperStandingCatch(Vector3 worldTarget, bool highBall)
        {
            AnimationClip clip = _goalkeeperAnimations != null
                ? highBall ? _goalkeeperAnimations.HighCatch : _goalkeeperAnimations.BodyCatch
                : null;
            if (!_isGoalkeeper || clip == null || IsAnimating || IsKicking || IsTackling || _isEmoting)
            {
                return;
            }
            _goalkeeperDiveTarget = worldTarget;
            StartCoroutine(GoalkeeperCatchRoutine(
                clip,
                highBall ? 0.96f : 0.82f,
                highBall ? 0.48f : 0.44f,
                trackIncomingBall: true,
                worldTarget,
                null,
                null));
        }

        /// <summary>
        /// A second dive request is ignored while one is waiting on its delay. The target and save
        /// hand are set straight away, so the save contact reads the new target during the delay. A
        /// negative local x picks the left hand.
        /// </summary>
        public void PlayGoalkeeperDive(
            Vector3 worldTarget,
            bool successfulSave = false,
            float delay = 0f,
            Vector3? worldLanding = null)
        {
            if (!_isGoalkeeper || _goalkeeperDivePending || _isEmoting || IsKicking || IsTackling)
            {
                return;
            }
            _goalkeeperDiveTarget = worldTarget;
            Vector3 localTarget = transform.InverseTransformPoint(worldTarget);
            _goalkeeperSaveHand = localTarget.x < 0f ? _leftHand : _rightHand;
            _goalkeeperDivePending = true;
            StartCoroutine(DelayedGoalkeeperDiveRoutine(
                worldTarget,
                successfulSave,
                Mathf.Max(0f, delay),
                worldLanding));
        }

        /// <summary>
        /// Clears the pending flag after the wait and re-checks emote, kick and tackle, since any
        /// of them may have started in the meantime.
        /// </summary>
        private IEnumerator DelayedGoalkeeperDiveRoutine(
            Vector3 worldTarget,
            bool successfulSave,
            float delay,
            Vector3? worldLanding)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            _goalkeeperDivePending = false;
            if (_isEmoting || IsKicking || IsTackling)
            {
                yield break;
            }
            yield return GoalkeeperDiveRoutine(worldTarget, successfulSave, worldLanding);
        }

        /// <summary>
        /// Front tackles use the procedural stab. Other approaches use a slide clip when one
        /// exists, else the procedural slide.
        /// </summary>
        public void PlayTackle(
            TackleOutcome outcome,
            TackleApproach approach = TackleApproach.Front)
        {
            if (IsTackling || IsKicking)
            {
                return;
            }
            if (approach == TackleApproach.Front)
            {
                StartCoroutine(TackleRoutine(outcome));
            }
            else
            {
                AnimationClip clip = SelectSlideTackleClip(approach);
                StartCoroutine(clip != null
                    ? ImportedSlideTackleRoutine(clip)
                    : SlideTackleRoutine(outcome, approach));
            }
        }

        /// <summary>
        /// Reaction of the player being tackled. Ignored while this player is tackling or kicking.
        /// </summary>
        public void PlayTackleContact(bool lostBall, bool knockedDown = false)
        {
            if (!IsTackling && !IsKicking)
            {
                StartCoroutine(knockedDown
                    ? KnockdownContactRoutine()
                    : TackleContactRoutine(lostBall));
            }
        }

        /// <summary>
        /// Any held reaction is released first, so the new one starts from rest.
        /// </summary>
        public void PlayGoalReaction(GoalReactionRole role, int variant)
        {
            ReleaseGoalReaction();
            if (role == GoalReactionRole.Scoring)
            {
                PlayCelebrate(variant);
            }
            else
            {
                PlayConcedingReaction(variant);
            }
        }

        /// <summary>
        /// Picks reaction 0 to 8 from the variant, or from PlayerId when the variant is negative.
        /// For outfield players with a library, 3 to 8 map to clips. Anything else, or a missing
        /// clip, goes to PlayDespair. PlayerId 14 gives 5 and the third angry clip. A keeper with 5
        /// gets despair 5 mod 3 = 2, the starfish fall.
        /// </summary>
        private void PlayConcedingReaction(int variant)
        {
            int reaction = variant < 0 ? Mathf.Abs(PlayerId) % 9 : Mathf.Abs(variant) % 9;
            AnimationClip clip = !_isGoalkeeper && _goalkeeperAnimations != null
                ? reaction switch
                {
                    3 => _goalkeeperAnimations.Angry1,
                    4 => _goalkeeperAnimations.Angry2,
                    5 => _goalkeeperAnimations.Angry3,
                    6 => _goalkeeperAnimations.Complain1,
                    7 => _goalkeeperAnimations.Complain2,
                    8 => _goalkeeperAnimations.Cry,
                    _ => null
                }
                : null;
            if (clip != null && !_isEmoting)
            {
                ResetLegPose();
                StartCoroutine(ImportedGoalReactionRoutine(clip));
                return;
            }

            PlayDespair(reaction);
        }

        /// <summary>
        /// The clip is stretched or squeezed into 0.8 to 2.4 s. It ends on its last frame and is
        /// held.
        /// </summary>
        private IEnumerator ImportedGoalReactionRoutine(AnimationClip clip)
        {
            _isEmoting = true;
            const float maximumDuration = 2.4f;
            float duration = Mathf.Clamp(clip.length, 0.8f, maximumDuration);
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                _goalkeeperAnimations.Sample(clip, Mathf.Clamp01(elapsed / duration));
                yield return null;
            }
            _goalkeeperAnimations.Sample(clip, 1f);
            HoldGoalReaction();
        }

        /// <summary>
        /// Clears the held pose and any shut eyes. The head and arms go back to rest, and the idle
        /// resumes on the next Update.
        /// </summary>
        public void ReleaseGoalReaction()
        {
            if (!_isHoldingGoalReaction)
            {
                return;
            }
            _isHoldingGoalReaction = false;
            _eyesShut = false;
            ResetLegPose();
            if (_headPivot != null)
            {
                _headPivot.localRotation = _headRestRotation;
            }
            if (_leftArm != null)
            {
                _leftArm.localRotation = _leftArmRestRotation;
            }
            if (_rightArm != null)
            {
                _rightArm.localRotation = _rightArmRestRotation;
            }
        }

        /// <summary>
        /// Requires a left arm. The variant, or PlayerId when negative, modulo 3 picks the plain,
        /// airplane or punch celebration.
        /// </summary>
        public void PlayCelebrate(int variant = -1)
        {
            if (_leftArm != null && !_isEmoting)
            {
                ResetLegPose();
                int selectedCelebration = variant < 0
                    ? Mathf.Abs(PlayerId) % 3
                    : Mathf.Abs(variant) % 3;
                StartCoroutine(selectedCelebration switch
                {
                    1 => AirplaneCelebrateRoutine(),
                    2 => PunchCelebrateRoutine(),
                    _ => CelebrateRoutine()
                });
            }
        }

        public void PlayHeadShake()
        {
            if (_headPivot != null && !_isEmoting)
            {
                ResetLegPose();
                StartCoroutine(HeadShakeRoutine());
            }
        }

        public void PlayHeadBounce()
        {
            if (_headPivot == null || _isEmoting)
            {
                return;
            }
            ResetLegPose();
            StartCoroutine(HeadBounceRoutine());
        }

        /// <summary>
        /// Damped bounce of the head, lean and arms over 0.62 s. At 10% through, sin(0.26π) ×
        /// e^(−0.42) ≈ 0.48 tips the head back about 16°. It chains into a head shake when done.
        /// </summary>
        private IEnumerator HeadBounceRoutine()
        {
            _isEmoting = true;
            float elapsed = 0f;
            while (elapsed < 0.62f)
            {
                elapsed += Time.deltaTime;
                float normalized = Mathf.Clamp01(elapsed / 0.62f);
                float bounce = Mathf.Sin(normalized * Mathf.PI * 2.6f) *
                    Mathf.Exp(-normalized * 4.2f);
                // Negative angles about the body's right axis tip the head back and swing the arms
                // forward and up.
                RotateAroundWorldAxis(
                    _headPivot,
                    _headRestRotation,
                    transform.right,
                    -34f * bounce);
                if (_modelRoot != null)
                {
                    _modelRoot.localRotation = Quaternion.Euler(-11f * bounce, 0f, 0f);
                }
                RotateAroundWorldAxis(
                    _leftArm,
                    _leftArmRestRotation,
                    transform.right,
                    -26f * Mathf.Abs(bounce));
                RotateAroundWorldAxis(
                    _rightArm,
                    _rightArmRestRotation,
                    transform.right,
                    -26f * Mathf.Abs(bounce));
                yield return null;
            }
            _headPivot.localRotation = _headRestRotation;
            if (_modelRoot != null)
            {
                _modelRoot.localRotation = Quaternion.identity;
            }
            if (_leftArm != null)
            {
                _leftArm.localRotation = _leftArmRestRotation;
            }
            if (_rightArm != null)
            {
                _rightArm.localRotation = _rightArmRestRotation;
            }
            // The emote flag has to be cleared here, because PlayHeadShake refuses to start while
            // it is set.
            _isEmoting = false;
            PlayHeadShake();
        }

        /// <summary>
        /// Variant, or PlayerId when negative, modulo 3 picks the hands-on-head, starfish fall or
        /// head-drop routine. Ignored during another emote.
        /// </summary>
        public void PlayDespair(int variant = -1)
        {
            if (_isEmoting)
            {
                return;
            }
            ResetLegPose();
            int selectedDespair = variant < 0 ? Mathf.Abs(PlayerId) % 3 : Mathf.Abs(variant) % 3;
            StartCoroutine(selectedDespair switch
            {
                1 => HandsOnHeadRoutine(),
                2 => StarfishFallRoutine(),
                _ => HeadDropNodRoutine()
            });
        }

        /// <summary>
        /// The head drops 30° over the first 24% of the time, with a nod of up to 9° that fades out
        /// by the end. The final pose is written exactly before holding, in case the last frame
        /// stopped short of it.
        /// </summary>
        private IEnumerator HeadDropNodRoutine()
        {
            _isEmoting = true;
            const float duration = 1.15f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float normalized = Mathf.Clamp01(elapsed / duration);
                float ease = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(normalized / 0.24f));
                float nod = Mathf.Sin(normalized * Mathf.PI * 6f) * 9f * ease * (1f - normalized);
                RotateAroundWorldAxis(
                    _headPivot,
                    _headRestRotation,
                    transform.right,
                    (30f + nod) * ease);
                if (_modelRoot != null)
                {
                    _modelRoot.localRotation = Quaternion.Euler(9f * ease, 0f, 0f);
                }
                RotateAroundWorldAxis(_leftArm, _leftArmRestRotation, transform.right, 11f * ease);
                RotateAroundWorldAxis(_rightArm, _rightArmRestRotation, transform.right, 11f * ease);
                yield return null;
            }
            RotateAroundWorldAxis(_headPivot, _headRestRotation, transform.right, 30f);
            if (_modelRoot != null)
            {
                _modelRoot.localRotation = Quaternion.Euler(9f, 0f, 0f);
            }
            RotateAroundWorldAxis(_leftArm, _leftArmRestRotation, transform.right, 11f);
            RotateAroundWorldAxis(_rightArm, _rightArmRestRotation, transform.right, 11f);
            HoldGoalReaction();
        }

        /// <summary>
        /// Arms swing −132° about the right axis to rest the hands on the head, while the head tips
        /// 18° and the body rocks in yaw.
        /// </summary>
        private IEnumerator HandsOnHeadRoutine()
        {
            _isEmoting = true;
            const float duration = 1.1f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float normalized = Mathf.Clamp01(elapsed / duration);
                float ease = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(normalized / 0.22f));
                RotateAroundWorldAxis(_leftArm, _leftArmRestRotation, transform.right, -132f * ease);
                RotateAroundWorldAxis(_rightArm, _rightArmRestRotation, transform.right, -132f * ease);
                RotateAroundWorldAxis(_headPivot, _headRestRotation, transform.right, 18f * ease);
                if (_modelRoot != null)
                {
                    _modelRoot.localRotation = Quaternion.Euler(
                        4f * ease,
                        Mathf.Sin(normalized * Mathf.PI * 4f) * 8f * ease,
                        0f);
                }
                yield return null;
            }
            RotateAroundWorldAxis(_leftArm, _leftArmRestRotation, transform.right, -132f);
            RotateAroundWorldAxis(_rightArm, _rightArmRestRotation, transform.right, -132f);
            RotateAroundWorldAxis(_headPivot, _headRestRotation, transform.right, 18f);
            if (_modelRoot != null)
            {
                _modelRoot.localRotation = Quaternion.Euler(4f, 0f, 0f);
            }
            HoldGoalReaction();
        }

        /// <summary>
        /// Eyes shut, a 0.82 s fall, a 0.55 s pause, then the final pose is held. The shut eyes
        /// stay until ReleaseGoalReaction clears them.
        /// </summary>
        private IEnumerator StarfishFallRoutine()
        {
            _isEmoting = true;
            _eyesShut = true;

            const float collapseDuration = 0.82f;
            float elapsed = 0f;
            while (elapsed < collapseDuration)
            {
                elapsed += Time.deltaTime;
                ApplyStarfishFall(Mathf.Clamp01(elapsed / collapseDuration));
                yield return null;
            }
            yield return new WaitForSeconds(0.55f);
            ApplyStarfishFall(1f);
            HoldGoalReaction();
        }

        /// <summary>
        /// Three overlapping curves drive the fall: ease from 0 to 0.34, release from 0.12 to 0.88
        /// and settle from 0.78 to 1. At 0.34, ease is 1 and release is about 0.2, so the root is
        /// near its lowest at about −0.14. PlayerId parity picks the fall direction.
        /// </summary>
        private void ApplyStarfishFall(float pose)
        {
            float ease = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 0.34f, pose));
            float release = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.12f, 0.88f, pose));
            float settle = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.78f, 1f, pose));
            float direction = (PlayerId & 1) == 0 ? -1f : 1f;
            if (_modelRoot != null)
            {
                // The root dips while the knees buckle, then rises back by 0.11 as the body tips
                // forward 73° toward the ground.
                float drop = -0.18f * ease * (1f - release);
                _modelRoot.localPosition = _modelRootBase + new Vector3(
                    direction * 0.035f * release,
                    drop + 0.11f * release,
                    0.11f * release);
                float roll = direction * (Mathf.Sin(release * Mathf.PI) * 14f + settle * 5f);
                _modelRoot.localRotation = Quaternion.Euler(
                    10f * ease + 73f * release,
                    direction * 7f * release,
                    roll);
            }

            // Limb axes come from the already-tipped model root, so the legs and arms bend in the
            // falling body's frame.
            Vector3 bodyRight = _modelRoot != null ? _modelRoot.right : transform.right;
            Vector3 bodyForward = _modelRoot != null ? _modelRoot.forward : transform.forward;
            float collapsedLegs = ease * (1f - release);
            RotateAroundWorldAxis(_leftLeg, _leftLegRestRotation, bodyRight, -42f * collapsedLegs - 12f * release);
            RotateAroundWorldAxis(_rightLeg, _rightLegRestRotation, bodyRight, -34f * collapsedLegs - 18f * release);
            RotateAroundWorldAxis(_leftLowerLeg, _leftLowerLegRestRotation, bodyRight, 58f * collapsedLegs + 18f * release);
            RotateAroundWorldAxis(_rightLowerLeg, _rightLowerLegRestRotation, bodyRight, 48f * collapsedLegs + 12f * release);
            RotateAroundWorldAxis(_leftBoot, _leftBootRestRotation, bodyRight, -28f * collapsedLegs + 12f * release);
            RotateAroundWorldAxis(_rightBoot, _rightBootRestRotation, bodyRight, -22f * collapsedLegs - 8f * release);

            float armRelease = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.18f, 0.72f, pose));
            RotateAroundWorldAxis(_leftArm, _leftArmRestRotation, bodyForward, -72f * armRelease);
            RotateAroundWorldAxis(_rightArm, _rightArmRestRotation, bodyForward, 72f * armRelease);
            RotateAroundWorldAxis(_leftLowerArm, _leftLowerArmRestRotation, bodyRight, -34f * armRelease + 12f * settle);
            RotateAroundWorldAxis(_rightLowerArm, _rightLowerArmRestRotation, bodyRight, -26f * armRelease + 18f * settle);
            RotateAroundWorldAxis(_headPivot, _headRestRotation, bodyRight, 18f * release + 7f * settle);
        }

        /// <summary>
        /// Kneeling despair with three phases: a 0.3 s collapse, a 1.6 s hold with a small slump,
        /// and a 0.45 s recovery. Unlike the held reactions, it ends fully reset.
        /// </summary>
        private IEnumerator DespairRoutine()
        {
            _isEmoting = true;
            _eyesShut = true;
            const float duration = 1.6f;
            const float collapseTime = 0.3f;
            const float recoveryTime = 0.45f;
            float elapsed = 0f;
            while (elapsed < collapseTime)
            {
                elapsed += Time.deltaTime;
                float amount = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / collapseTime));
                ApplyDespairPose(amount, 0f);
                yield return null;
            }
            elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                ApplyDespairPose(1f, elapsed);
                yield return null;
            }
            elapsed = 0f;
            while (elapsed < recoveryTime)
            {
                elapsed += Time.deltaTime;
                float amount = 1f - Mathf.SmoothStep(
                    0f,
                    1f,
                    Mathf.Clamp01(elapsed / recoveryTime));
                ApplyDespairPose(amount, 0f);
                // Let them open their eyes again before fully recovering.
                _eyesShut = amount > 0.5f;
                yield return null;
            }

            _eyesShut = false;
            _isEmoting = false;
            ResetLegPose();
            if (_headPivot != null)
            {
                _headPivot.localRotation = _headRestRotation;
            }
            if (_leftArm != null)
            {
                _leftArm.localRotation = _leftArmRestRotation;
            }
            if (_rightArm != null)
            {
                _rightArm.localRotation = _rightArmRestRotation;
            }
        }

        /// <summary>
        /// Kneel pose. The root drops 0.34 and leans 14°, the thighs swing −62° and boots +74°
        /// about the right axis, the head bows 34° and the arms hang forward 16°.
        /// </summary>
        private void ApplyDespairPose(float amount, float holdTime)
        {
            float slump = holdTime > 0f ? Mathf.Sin(holdTime * 5.5f) * 0.006f : 0f;
            Vector3 localRight = transform.right;
            if (_modelRoot != null)
            {
                _modelRoot.localPosition = _modelRootBase + new Vector3(
                    0f,
                    -0.34f * amount + slump,
                    0.05f * amount);
                _modelRoot.localRotation = Quaternion.Euler(14f * amount, 0f, 0f);
            }
            RotateAroundWorldAxis(_leftLeg, _leftLegRestRotation, localRight, -62f * amount);
            RotateAroundWorldAxis(_rightLeg, _rightLegRestRotation, localRight, -62f * amount);
            RotateAroundWorldAxis(_leftBoot, _leftBootRestRotation, localRight, 74f * amount);
            RotateAroundWorldAxis(_rightBoot, _rightBootRestRotation, localRight, 74f * amount);
            RotateAroundWorldAxis(_headPivot, _headRestRotation, localRight, 34f * amount);
            RotateAroundWorldAxis(_leftArm, _leftArmRestRotation, localRight, 16f * amount);
            RotateAroundWorldAxis(_rightArm, _rightArmRestRotation, localRight, 16f * amount);
        }

        /// <summary>
        /// Arms rise to 155° over 0.22 s, then the whole transform bounces up to 0.22 for 1.1 s.
        /// |sin| over one cycle gives two hops. The start position is restored before holding.
        /// </summary>
        private IEnumerator CelebrateRoutine()
        {
            _isEmoting = true;
            const float raise = 0.22f;
            const float hold = 1.1f;
            // The start position is captured so the bounce returns exactly and does not drift.
            Vector3 basePosition = transform.position;

            // Both arms thrust up and out.
            float elapsed = 0f;
            while (elapsed < raise)
            {
                elapsed += Time.deltaTime;
                float normalized = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / raise));
                SetArmAngles(155f * normalized);
                yield return null;
            }

            elapsed = 0f;
            while (elapsed < hold)
            {
                elapsed += Time.deltaTime;
                float bounceStage = elapsed / hold;
                float bounce = Mathf.Abs(Mathf.Sin(bounceStage * Mathf.PI * 2f)) * 0.22f;
                transform.position = basePosition + Vector3.up * bounce;
                yield return null;
            }
            transform.position = basePosition;
            SetArmAngles(155f);

            HoldGoalReaction();
        }

        /// <summary>
        /// The body spins one full turn over 1.55 s with arms out level, hopping three times. 360°
        /// equals 0°, so the final snap to yaw 0 matches the last frame.
        /// </summary>
        private IEnumerator AirplaneCelebrateRoutine()
        {
            _isEmoting = true;
            const float duration = 1.55f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float normalized = Mathf.Clamp01(elapsed / duration);
                float amount = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(normalized / 0.15f));
                if (_modelRoot != null)
                {
                    _modelRoot.localPosition = _modelRootBase + Vector3.up * Mathf.Abs(
                        Mathf.Sin(normalized * Mathf.PI * 3f)) * 0.055f;
                    _modelRoot.localRotation = Quaternion.Euler(
                        -12f * amount,
                        normalized * 360f * amount,
                        8f * Mathf.Sin(normalized * Mathf.PI * 2f) * amount);
                }
                ApplyAirplaneArms(amount);
                yield return null;
            }
            if (_modelRoot != null)
            {
                _modelRoot.localPosition = _modelRootBase;
                _modelRoot.localRotation = Quaternion.Euler(-12f, 0f, 0f);
            }
            ApplyAirplaneArms(1f);
            HoldGoalReaction();
        }

        /// <summary>
        /// Arms swing 82° about the body's forward axis, straight out to the sides. The forearms
        /// are held at rest.
        /// </summary>
        private void ApplyAirplaneArms(float pose)
        {
            Vector3 bodyForward = _modelRoot != null ? _modelRoot.forward : transform.forward;
            RotateAroundWorldAxis(_leftArm, _leftArmRestRotation, bodyForward, -82f * pose);
            RotateAroundWorldAxis(_rightArm, _rightArmRestRotation, bodyForward, 82f * pose);
            if (_leftLowerArm != null)
            {
                _leftLowerArm.localRotation = _leftLowerArmRestRotation;
            }
            if (_rightLowerArm != null)
            {
                _rightLowerArm.localRotation = _rightLowerArmRestRotation;
            }
        }

        /// <summary>
        /// An even PlayerId punches with the left arm and an odd one with the right. The punching
        /// arm swings 158° up over the side while the other arm comes forward 48°, across three
        /// hops of up to 0.18.
        /// </summary>
        private IEnumerator PunchCelebrateRoutine()
        {
            _isEmoting = true;
            Vector3 rootStart = transform.position;
            bool punchLeft = (PlayerId & 1) == 0;
            const float duration = 1.45f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float normalized = Mathf.Clamp01(elapsed / duration);
                float amount = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(normalized / 0.16f));
                float hopStage = normalized * Mathf.PI * 3f;
                float hop = Mathf.Pow(Mathf.Abs(Mathf.Sin(hopStage)), 1.8f) * 0.18f * amount;
                transform.position = rootStart + Vector3.up * hop;

                Transform activeArm = punchLeft ? _leftArm : _rightArm;
                Transform supportArm = punchLeft ? _rightArm : _leftArm;
                Quaternion activeRest = punchLeft ? _leftArmRestRotation : _rightArmRestRotation;
                Quaternion supportRest = punchLeft ? _rightArmRestRotation : _leftArmRestRotation;
                SwingAroundFacing(activeArm, activeRest, (punchLeft ? -1f : 1f) * 158f * amount);
                RotateAroundWorldAxis(supportArm, supportRest, transform.right, -48f * amount);
                if (_modelRoot != null)
                {
                    _modelRoot.localRotation = Quaternion.Euler(
                        -8f * amount,
                        0f,
                        (punchLeft ? 1f : -1f) * 9f * amount);
                }
                yield return null;
            }

            transform.position = rootStart;
            Transform finalArm = punchLeft ? _leftArm : _rightArm;
            Transform finalSupport = punchLeft ? _rightArm : _leftArm;
            Quaternion finalActiveRest = punchLeft ? _leftArmRestRotation : _rightArmRestRotation;
            Quaternion finalSupportRest = punchLeft ? _rightArmRestRotation : _leftArmRestRotation;
            SwingAroundFacing(finalArm, finalActiveRest, (punchLeft ? -1f : 1f) * 158f);
            RotateAroundWorldAxis(finalSupport, finalSupportRest, transform.right, -48f);
            if (_modelRoot != null)
            {
                _modelRoot.localRotation = Quaternion.Euler(
                    -8f,
                    0f,
                    (punchLeft ? 1f : -1f) * 9f);
            }
            HoldGoalReaction();
        }

        /// <summary>
        /// The emote flag is cleared and the held flag set. The idle step, head tracking and new
        /// emotes stay off through the held flag until ReleaseGoalReaction.
        /// </summary>
        private void HoldGoalReaction()
        {
            _isEmoting = false;
            _isHoldingGoalReaction = true;
        }

        /// <summary>
        /// Rolls each arm about its local z from rest, left negative and right positive, so both
        /// lift outward.
        /// </summary>
        private void SetArmAngles(float upAngle)
        {
            _leftArm.localRotation = _leftArmRestRotation * Quaternion.Euler(0f, 0f, -upAngle);
            _rightArm.localRotation = _rightArmRestRotation * Quaternion.Euler(0f, 0f, upAngle);
        }

        /// <summary>
        /// Three full side-to-side sweeps. Amplitude starts at 26° and shrinks to 60% by the end.
        /// </summary>
        private IEnumerator HeadShakeRoutine()
        {
            _isEmoting = true;
            const float duration = 1.15f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                float sweep = Mathf.Sin(t * Mathf.PI * 6f) * 26f * (1f - t * 0.4f);
                _headPivot.localRotation = _headRestRotation * Quaternion.Euler(0f, sweep, 0f);
                yield return null;
            }
            _headPivot.localRotation = _headRestRotation;
            _isEmoting = false;
        }

        /// <summary>
        /// Eases the legs, arms and root from the sole-control pose back to rest over 0.2 s. Lower
        /// legs are included because the IK bent them.
        /// </summary>
        private IEnumerator ReturnFromSoleControlRoutine()
        {
            Quaternion leftLegStart = _leftLeg.localRotation;
            Quaternion rightLegStart = _rightLeg.localRotation;
            Quaternion leftLowerStart = _leftLowerLeg != null ? _leftLowerLeg.localRotation : Quaternion.identity;
            Quaternion rightLowerStart = _rightLowerLeg != null ? _rightLowerLeg.localRotation : Quaternion.identity;
            Quaternion leftBootStart = _leftBoot.localRotation;
            Quaternion rightBootStart = _rightBoot.localRotation;
            Quaternion leftArmStart = _leftArm != null ? _leftArm.localRotation : Quaternion.identity;
            Quaternion rightArmStart = _rightArm != null ? _rightArm.localRotation : Quaternion.identity;
            Vector3 modelPositionStart = _modelRoot != null ? _modelRoot.localPosition : Vector3.zero;
            Quaternion modelRotationStart = _modelRoot != null ? _modelRoot.localRotation : Quaternion.identity;
            const float duration = 0.2f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float blend = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
                _leftLeg.localRotation = Quaternion.Slerp(leftLegStart, _leftLegRestRotation, blend);
                _rightLeg.localRotation = Quaternion.Slerp(rightLegStart, _rightLegRestRotation, blend);
                if (_leftLowerLeg != null)
                {
                    _leftLowerLeg.localRotation = Quaternion.Slerp(leftLowerStart, _leftLowerLegRestRotation, blend);
                }
                if (_rightLowerLeg != null)
                {
                    _rightLowerLeg.localRotation = Quaternion.Slerp(rightLowerStart, _rightLowerLegRestRotation, blend);
                }
                _leftBoot.localRotation = Quaternion.Slerp(leftBootStart, _leftBootRestRotation, blend);
                _rightBoot.localRotation = Quaternion.Slerp(rightBootStart, _rightBootRestRotation, blend);
                if (_leftArm != null)
                {
                    _leftArm.localRotation = Quaternion.Slerp(leftArmStart, _leftArmRestRotation, blend);
                }
                if (_rightArm != null)
                {
                    _rightArm.localRotation = Quaternion.Slerp(rightArmStart, _rightArmRestRotation, blend);
                }
                if (_modelRoot != null)
                {
                    _modelRoot.localPosition = Vector3.Lerp(modelPositionStart, _modelRootBase, blend);
                    _modelRoot.localRotation = Quaternion.Slerp(modelRotationStart, Quaternion.identity, blend);
                }
                yield return null;
            }
            ResetLegPose();
        }

        /// <summary>
        /// IsKicking is raised before the sole-control blend, so the 0.2 s blend runs before the
        /// kick clock starts and other kick requests are already blocked. A releaseAt of 0.88 fires
        /// the callback at 0.88 × 0.34 ≈ 0.3 s.
        /// </summary>
        private IEnumerator KickRoutine(System.Action onKickStarted, float releaseAt = 0f)
        {
            IsKicking = true;
            if (_isControllingBallUnderFoot)
            {
                yield return ReturnFromSoleControlRoutine();
            }
            bool released = false;
            if (releaseAt <= 0f)
            {
                released = true;
                onKickStarted?.Invoke();
            }
            const float duration = KickDuration;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                if (!released && t >= releaseAt)
                {
                    released = true;
                    onKickStarted?.Invoke();
                }

                const float BackswingEnd = 0.27f;
                const float StrikeEnd = 0.68f;
                float swing;
                float torsoLean;
                // Backswing to −34° by t 0.27, strike to +68° by 0.68, then follow-through back to
                // 0. The torso leans −5°, then 14°, then returns.
                if (t < BackswingEnd)
                {
                    float backswing = Mathf.SmoothStep(0f, 1f, t / BackswingEnd);
                    swing = Mathf.Lerp(0f, -34f, backswing);
                    torsoLean = Mathf.Lerp(0f, -5f, backswing);
                }
                else if (t < StrikeEnd)
                {
                    float strike = Mathf.SmoothStep(0f, 1f, (t - BackswingEnd) / (StrikeEnd - BackswingEnd));
                    swing = Mathf.Lerp(-34f, 68f, strike);
                    torsoLean = Mathf.Lerp(-5f, 14f, strike);
                }
                else
                {
                    float follow = Mathf.SmoothStep(0f, 1f, (t - StrikeEnd) / (1f - StrikeEnd));
                    swing = Mathf.Lerp(68f, 0f, follow);
                    torsoLean = Mathf.Lerp(14f, 0f, follow);
                }
                float lift = Mathf.Sin(t * Mathf.PI);
                bool leftFooted = _preferredFoot == PreferredFoot.Left;
                if (_usesHumanoidRig)
                {
                    Transform activeLeg = leftFooted ? _leftLeg : _rightLeg;
                    Transform activeBoot = leftFooted ? _leftBoot : _rightBoot;
                    Transform plantedLeg = leftFooted ? _rightLeg : _leftLeg;
                    Quaternion activeLegRest = leftFooted ? _leftLegRestRotation : _rightLegRestRotation;
                    Quaternion activeBootRest = leftFooted ? _leftBootRestRotation : _rightBootRestRotation;
                    Quaternion plantedRest = leftFooted ? _rightLegRestRotation : _leftLegRestRotation;
                    activeLeg.localRotation = activeLegRest * Quaternion.Euler(swing, 0f, 0f);
                    activeBoot.localRotation = activeBootRest * Quaternion.Euler(-swing * 0.38f, 0f, 0f);
                    plantedLeg.localRotation = plantedRest * Quaternion.Euler(-Mathf.Max(0f, torsoLean) * 0.1f, 0f, 0f);
                }
                else
                {
                    // On the block figure, the swing angle becomes a foot offset: −34° pulls the
                    // foot 0.18 back and +68° pushes it 0.42 forward.
                    float displacement = swing < 0f ? swing / 34f * 0.18f : swing / 68f * 0.42f;
                    if (leftFooted)
                    {
                        _leftLeg.localPosition = _leftLegBase + new Vector3(0f, lift * 0.08f, displacement);
                        _leftBoot.localPosition = _leftBootBase + new Vector3(0f, lift * 0.12f, displacement * 1.18f);
                    }
                    else
                    {
                        _rightLeg.localPosition = _rightLegBase + new Vector3(0f, lift * 0.08f, displacement);
                        _rightBoot.localPosition = _rightBootBase + new Vector3(0f, lift * 0.12f, displacement * 1.18f);
                    }
                }
                if (_modelRoot != null)
                {
                    _modelRoot.localRotation = Quaternion.Euler(torsoLean, 0f, 0f);
                    // The body moves forward only while leaning forward.
                    _modelRoot.localPosition = _modelRootBase + Vector3.forward * Mathf.Max(0f, torsoLean) * 0.0045f;
                }
                yield return null;
            }
            ResetLegPose();
            IsKicking = false;
            if (!released)
            {
                onKickStarted?.Invoke();
            }
        }

        /// <summary>
        /// Volley lasting 0.94 s with the callback at the start. The weak leg drives up over the
        /// first 34%, then the strong leg swings from 0 to −48° by t 0.62, to 84° by 0.8 and back
        /// to 0.
        /// </summary>
        private IEnumerator EliteVolleyRoutine(System.Action onVolleyStarted)
        {
            IsKicking = true;
            if (_isControllingBallUnderFoot)
            {
                yield return ReturnFromSoleControlRoutine();
            }
            onVolleyStarted?.Invoke();
            bool strongLeft = _preferredFoot == PreferredFoot.Left;
            bool weakLeft = !strongLeft;
            const float duration = 0.94f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                float powerDrive = Mathf.Sin(Mathf.Clamp01(t / 0.34f) * Mathf.PI);
                float swing;
                if (t < 0.4f)
                {
                    swing = 0f;
                }
                else if (t < 0.62f)
                {
                    swing = Mathf.Lerp(0f, -48f, Mathf.SmoothStep(0f, 1f, (t - 0.4f) / 0.22f));
                }
                else if (t < 0.8f)
                {
                    swing = Mathf.Lerp(-48f, 84f, Mathf.SmoothStep(0f, 1f, (t - 0.62f) / 0.18f));
                }
                else
                {
                    swing = Mathf.Lerp(84f, 0f, Mathf.SmoothStep(0f, 1f, (t - 0.8f) / 0.2f));
                }
                float side = strongLeft ? -1f : 1f;
                float followThrough = Mathf.SmoothStep(
                    0f,
                    1f,
                    Mathf.InverseLerp(0.54f, 0.8f, t));
                float settle = 1f - Mathf.SmoothStep(
                    0f,
                    1f,
                    Mathf.InverseLerp(0.8f, 1f, t));
                // Peaks at t 0.8 where followThrough is 1 and settle is 1. At t 0.67,
                // followThrough is smoothstep(0.5) = 0.5, so the body twist is half strength.
                float kineticPose = followThrough * settle;

                if (_usesHumanoidRig)
                {
                    Transform weakLegBone = weakLeft ? _leftLeg : _rightLeg;
                    Transform weakBootBone = weakLeft ? _leftBoot : _rightBoot;
                    Transform strongLegBone = strongLeft ? _leftLeg : _rightLeg;
                    Transform strongBootBone = strongLeft ? _leftBoot : _rightBoot;
                    Quaternion weakLegRest = weakLeft ? _leftLegRestRotation : _rightLegRestRotation;
                    Quaternion weakBootRest = weakLeft ? _leftBootRestRotation : _rightBootRestRotation;
                    Quaternion strongLegRest = strongLeft ? _leftLegRestRotation : _rightLegRestRotation;
                    Quaternion strongBootRest = strongLeft ? _leftBootRestRotation : _rightBootRestRotation;
                    weakLegBone.localRotation = weakLegRest * Quaternion.Euler(powerDrive * 37f, 0f, 0f);
                    weakBootBone.localRotation = weakBootRest * Quaternion.Euler(-powerDrive * 24f, 0f, 0f);
                    strongLegBone.localRotation = strongLegRest * Quaternion.Euler(
                        swing,
                        side * kineticPose * 34f,
                        side * kineticPose * 13f);
                    strongBootBone.localRotation = strongBootRest * Quaternion.Euler(
                        -swing * 0.32f,
                        side * kineticPose * 9f,
                        0f);
                }
                else
                {
                    Vector3 weakPose = new(0f, powerDrive * 0.15f, powerDrive * 0.27f);
                    Vector3 strongPose = new(
                        side * kineticPose * 0.13f,
                        Mathf.Abs(swing) / 84f * 0.1f,
                        swing / 84f * 0.45f);
                    _leftLeg.localPosition = _leftLegBase + (weakLeft ? weakPose : strongPose);
                    _leftBoot.localPosition = _leftBootBase + (weakLeft ? weakPose * 1.12f : strongPose * 1.15f);
                    _rightLeg.localPosition = _rightLegBase + (weakLeft ? strongPose : weakPose);
                    _rightBoot.localPosition = _rightBootBase + (weakLeft ? strongPose * 1.15f : weakPose * 1.12f);
                }
                if (_modelRoot != null)
                {
                    _modelRoot.localPosition = _modelRootBase + new Vector3(-side * kineticPose * 0.055f, -kineticPose * 0.024f, 0f);
                    _modelRoot.localRotation = Quaternion.Euler(
                        -kineticPose * 10f,
                        side * kineticPose * 22f,
                        side * kineticPose * 18f);
                }
                // Arms flare for balance, opening against the kicking side.
                if (_leftArm != null && _rightArm != null)
                {
                    _leftArm.localRotation = _leftArmRestRotation * Quaternion.Euler(
                        0f, 0f, -kineticPose * (strongLeft ? 32f : 58f));
                    _rightArm.localRotation = _rightArmRestRotation * Quaternion.Euler(
                        0f, 0f, kineticPose * (strongLeft ? 58f : 32f));
                }
                yield return null;
            }
            ResetLegPose();
            IsKicking = false;
        }

        /// <summary>
        /// Procedural punt lasting 1.02 s. The arms drop from −58° to +18° as the ball is let go,
        /// and the leg swings −42° then +78° between t 0.34 and 0.72.
        /// </summary>
        private IEnumerator GoalkeeperPuntRoutine()
        {
            IsKicking = true;
            _isHoldingBall = false;
            bool leftFooted = _preferredFoot == PreferredFoot.Left;
            const float duration = 1.02f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                float preDrop = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.05f, 0.36f, t));
                float swing;
                if (t < 0.34f)
                {
                    swing = 0f;
                }
                else if (t < 0.5f)
                {
                    swing = Mathf.Lerp(
                        0f,
                        -42f,
                        Mathf.SmoothStep(0f, 1f, (t - 0.34f) / 0.16f));
                }
                else if (t < 0.72f)
                {
                    swing = Mathf.Lerp(
                        -42f,
                        78f,
                        Mathf.SmoothStep(0f, 1f, (t - 0.5f) / 0.22f));
                }
                else
                {
                    swing = Mathf.Lerp(
                        78f,
                        0f,
                        Mathf.SmoothStep(0f, 1f, (t - 0.72f) / 0.28f));
                }
                // Lift rises and falls over the second half of the punt, from t 0.48 to 1.
                float kickLift = Mathf.Sin(Mathf.Clamp01(Mathf.InverseLerp(0.48f, 1f, t)) * Mathf.PI);
                Transform activeLeg = leftFooted ? _leftLeg : _rightLeg;
                Transform activeBoot = leftFooted ? _leftBoot : _rightBoot;
                Transform supportLeg = leftFooted ? _rightLeg : _leftLeg;
                Quaternion activeLegRest = leftFooted ? _leftLegRestRotation : _rightLegRestRotation;
                Quaternion activeBootRest = leftFooted ? _leftBootRestRotation : _rightBootRestRotation;
                Quaternion supportLegRest = leftFooted ? _rightLegRestRotation : _leftLegRestRotation;
                if (_usesHumanoidRig)
                {
                    activeLeg.localRotation = activeLegRest * Quaternion.Euler(swing, 0f, 0f);
                    activeBoot.localRotation = activeBootRest * Quaternion.Euler(-swing * 0.34f, 0f, 0f);
                    supportLeg.localRotation = supportLegRest * Quaternion.Euler(-kickLift * 8f, 0f, 0f);
                }
                else
                {
                    float displacement = swing < 0f ? swing / 42f * 0.19f : swing / 78f * 0.48f;
                    Vector3 pose = new(0f, kickLift * 0.13f, displacement);
                    activeLeg.localPosition = (leftFooted ? _leftLegBase : _rightLegBase) + pose;
                    activeBoot.localPosition = (leftFooted ? _leftBootBase : _rightBootBase) + pose * 1.15f;
                }
                // Both arms drop and reach forward behind the ball.
                Vector3 armAxis = transform.right;
                RotateAroundWorldAxis(
                    _leftArm,
                    _leftArmRestRotation,
                    armAxis,
                    Mathf.Lerp(-58f, 18f, preDrop));
                RotateAroundWorldAxis(
                    _rightArm,
                    _rightArmRestRotation,
                    armAxis,
                    Mathf.Lerp(-58f, 18f, preDrop));
                if (_modelRoot != null)
                {
                    _modelRoot.localPosition = _modelRootBase + new Vector3(
                        0f,
                        kickLift * 0.025f,
                        kickLift * 0.045f);
                    _modelRoot.localRotation = Quaternion.Euler(kickLift * 11f, 0f, 0f);
                }
                yield return null;
            }
            ResetLegPose();
            IsKicking = false;
        }

        /// <summary>
        /// The clip plays over a fixed 1.02 s whatever its length. The clip flag keeps the idle
        /// step from overwriting it.
        /// </summary>
        private IEnumerator ImportedGoalkeeperPuntRoutine(AnimationClip clip)
        {
            IsKicking = true;
            _isHoldingBall = false;
            _keeperClipPlaying = true;
            ResetLegPose();
            const float duration = 1.02f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                _goalkeeperAnimations.Sample(clip, elapsed / duration);
                yield return null;
            }
            _keeperClipPlaying = false;
            ResetLegPose();
            IsKicking = false;
        }

        /// <summary>
        /// The callback fires 0.19 s into the 0.48 s clip. If the loop ended first it fires at the
        /// end, so it is not skipped.
        /// </summary>
        private IEnumerator GoalkeeperGroundPassRoutine(
            AnimationClip clip,
            System.Action onKickStarted)
        {
            IsKicking = true;
            _isHoldingBall = false;
            _keeperClipPlaying = true;
            bool contacted = false;
            const float duration = 0.48f;
            const float contactTime = GoalkeeperGroundPassContactTime;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                _goalkeeperAnimations.Sample(clip, elapsed / duration);
                if (!contacted && elapsed >= contactTime)
                {
                    contacted = true;
                    onKickStarted?.Invoke();
                }
                yield return null;
            }
            if (!contacted)
            {
                onKickStarted?.Invoke();
            }
            _keeperClipPlaying = false;
            ResetLegPose();
            IsKicking = false;
        }

        /// <summary>
        /// Uses IsAnimating rather than IsKicking. The ball-held flag clears at 0.62 s as the ball
        /// is released, then onComplete fires after the pose resets.
        /// </summary>
        private IEnumerator GoalkeeperPlacingBallRoutine(
            AnimationClip clip,
            System.Action onBallPlaced,
            System.Action onComplete)
        {
            IsAnimating = true;
            _keeperClipPlaying = true;
            ResetLegPose();
            bool placed = false;
            const float duration = 1.02f;
            const float contactTime = GoalkeeperPlaceBallContactTime;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                _goalkeeperAnimations.Sample(clip, elapsed / duration);
                if (!placed && elapsed >= contactTime)
                {
                    placed = true;
                    _isHoldingBall = false;
                    onBallPlaced?.Invoke();
                }
                yield return null;
            }
            if (!placed)
            {
                _isHoldingBall = false;
                onBallPlaced?.Invoke();
            }
            _keeperClipPlaying = false;
            ResetLegPose();
            IsAnimating = false;
            onComplete?.Invoke();
        }

        /// <summary>
        /// Shared by the ground, high and body catches. It stretches the clip to the given duration
        /// and fires onContact once at contactTime, or at the end if the loop finished first.
        /// </summary>
        private IEnumerator GoalkeeperCatchRoutine(
            AnimationClip clip,
            float duration,
            float contactTime,
            bool trackIncomingBall,
            Vector3 worldTarget,
            System.Action onContact,
            System.Action onComplete)
        {
            IsAnimating = true;
            _isHoldingBall = false;
            _keeperClipPlaying = true;
            _goalkeeperStandingCatchPlaying = trackIncomingBall;
            _goalkeeperDiveTarget = worldTarget;
            ResetLegPose();
            bool contacted = false;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                _goalkeeperAnimations.Sample(clip, elapsed / duration);
                if (!contacted && elapsed >= contactTime)
                {
                    contacted = true;
                    onContact?.Invoke();
                }
                yield return null;
            }
            if (!contacted)
            {
                onContact?.Invoke();
            }
            _goalkeeperStandingCatchPlaying = false;
            _keeperClipPlaying = false;
            ResetLegPose();
            IsAnimating = false;
            onComplete?.Invoke();
        }

        /// <summary>
        /// Uses an imported dive clip when one exists. Otherwise the transform is moved along the
        /// flat direction to the target, up to 0.78 for a save or 0.68 for a miss, with the body
        /// rolled 72° and arms stretched overhead.
        /// </summary>
        private IEnumerator GoalkeeperDiveRoutine(
            Vector3 worldTarget,
            bool successfulSave,
            Vector3? worldLanding)
        {
            AnimationClip importedDive = SelectGoalkeeperDiveClip(worldTarget);
            if (importedDive != null)
            {
                yield return ImportedGoalkeeperDiveRoutine(
                    importedDive,
                    worldTarget,
                    worldLanding);
                yield break;
            }

            _isEmoting = true;
            _isHoldingBall = false;
            ResetLegPose();
            Vector3 basePosition = transform.position;
            Quaternion baseRotation = transform.rotation;
            Vector3 direction = worldTarget - basePosition;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.001f)
            {
                direction = transform.right;
            }
            direction.Normalize();
            float side = Mathf.Sign(Vector3.Dot(direction, transform.right));
            // When the target is almost straight ahead, the side comes from world z instead of the
            // near-zero dot product.
            if (Mathf.Abs(Vector3.Dot(direction, transform.right)) < 0.08f)
            {
                side = worldTarget.z >= basePosition.z ? 1f : -1f;
            }
            const float animationDuration = 1.06f;
            float reach = successfulSave ? 0.78f : 0.68f;
            float elapsed = 0f;
            while (elapsed < animationDuration)
            {
                elapsed += Time.deltaTime;
                float launch;
                float phase;
                // Launch over 0.24 s to phase 0.58, extension to phase 1 by 0.64 s, then recovery
                // back to 0 by 1.06 s.
                if (elapsed < 0.24f)
                {
                    launch = Mathf.SmoothStep(0f, 1f, elapsed / 0.24f);
                    phase = launch * 0.58f;
                }
                else if (elapsed < 0.64f)
                {
                    float extension = (elapsed - 0.24f) / 0.40f;
                    launch = 1f;
                    phase = Mathf.Lerp(0.58f, 1f, extension);
                }
                else
                {
                    // At elapsed 0.85, recovery is smoothstep(0.5) = 0.5, so phase and launch are
                    // both 0.5.
                    float recovery = Mathf.SmoothStep(0f, 1f, (elapsed - 0.24f - 0.40f) / 0.42f);
                    launch = 1f - recovery;
                    phase = Mathf.Lerp(1f, 0f, recovery);
                }
                // Hop height peaks at 0.25 when phase is 0.5 and is zero at full reach.
                float arc = Mathf.Sin(phase * Mathf.PI) * 0.25f;
                transform.position = basePosition + direction * (reach * phase) + Vector3.up * arc;
                if (_modelRoot != null)
                {
                    _modelRoot.localPosition = _modelRootBase + new Vector3(side * launch * 0.08f, launch * 0.035f, launch * 0.06f);
                    _modelRoot.localRotation = Quaternion.Euler(-launch * 8f, 0f, -side * launch * 72f);
                }
                Vector3 armAxis = transform.right;
                RotateAroundWorldAxis(
                    _leftArm,
                    _leftArmRestRotation,
                    armAxis,
                    -launch * 92f);
                RotateAroundWorldAxis(
                    _rightArm,
                    _rightArmRestRotation,
                    armAxis,
                    -launch * 92f);
                // Legs splay to either side as the body dives.
                RotateAroundWorldAxis(
                    _leftLeg,
                    _leftLegRestRotation,
                    armAxis,
                    launch * (side > 0f ? 18f : -8f));
                RotateAroundWorldAxis(
                    _rightLeg,
                    _rightLegRestRotation,
                    armAxis,
                    launch * (side > 0f ? -8f : 18f));
                yield return null;
            }
            transform.position = basePosition;
            transform.rotation = baseRotation;
            ResetLegPose();
            _isEmoting = false;
            // Applies the idle pose straight away, so the keeper does not show the rest pose for a
            // frame.
            UpdateIdleStep();
        }

        /// <summary>
        /// A negative local x picks DivingSave and otherwise DivingSave2. Each falls back to the
        /// other when missing.
        /// </summary>
        private AnimationClip SelectGoalkeeperDiveClip(Vector3 worldTarget)
        {
            if (_goalkeeperAnimations == null)
            {
                return null;
            }
            float side = transform.InverseTransformPoint(worldTarget).x;
            AnimationClip preferred = side < 0f
                ? _goalkeeperAnimations.DivingSave
                : _goalkeeperAnimations.DivingSave2;
            return preferred != null
                ? preferred
                : side < 0f
                    ? _goalkeeperAnimations.DivingSave2
                    : _goalkeeperAnimations.DivingSave;
        }

        /// <summary>
        /// The first 0.3 s covers the first 48% of the clip for a quick take-off, and the remaining
        /// 0.76 s covers the rest. The root moves toward the landing point, 0.82 to the side by
        /// default, and returns as recovery runs from 0.82 to 1.06 s.
        /// </summary>
        private IEnumerator ImportedGoalkeeperDiveRoutine(
            AnimationClip clip,
            Vector3 worldTarget,
            Vector3? requestedLanding)
        {
            _isEmoting = true;
            _isHoldingBall = false;
            _keeperClipPlaying = true;
            ResetLegPose();
            Vector3 basePosition = transform.position;
            Quaternion baseRotation = transform.rotation;
            Vector3 direction = worldTarget - basePosition;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.001f)
            {
                direction = transform.right;
            }
            direction.Normalize();
            float side = Mathf.Sign(Vector3.Dot(direction, transform.right));
            if (Mathf.Abs(side) < 0.01f)
            {
                side = 1f;
            }
            const float duration = 1.06f;
            Vector3 landing = requestedLanding ??
                basePosition + transform.right * side * 0.82f;
            // The landing keeps the start height, so the root slides sideways without sinking.
            landing.y = basePosition.y;
            float pitchY = basePosition.y - _heightOffset;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float clipTime = elapsed <= 0.3f
                    ? Mathf.Lerp(0f, 0.48f, elapsed / 0.3f)
                    : Mathf.Lerp(0.48f, 1f, (elapsed - 0.3f) / (duration - 0.3f));
                _goalkeeperAnimations.Sample(clip, clipTime);
                float launch = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.04f, 0.42f, elapsed));
                float recover = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.82f, 1.06f, elapsed));
                // Rises to 1 by 0.42 s and falls back to 0 by 1.06 s, so the keeper ends where it
                // started.
                float rootWeight = launch * (1f - recover);
                transform.position = Vector3.Lerp(
                    basePosition,
                    landing,
                    rootWeight);
                // After take-off the lowest point of the model is kept on the pitch.
                if (elapsed >= 0.22f)
                {
                    SetDiveVisualOnPitch(pitchY);
                }
                yield return null;
            }
            transform.position = basePosition;
            transform.rotation = baseRotation;
            _keeperClipPlaying = false;
            ResetLegPose();
            _isEmoting = false;
            UpdateIdleStep();
        }

        /// <summary>
        /// Plays the StandingUp clip on the tackle victim. Callers must have
        /// already set <c>IsTackling</c> to true.
        /// </summary>
        private IEnumerator ImportedTackleVictimStandingUpRoutine()
        {
            // Leaves IsTackling as it is. KnockdownContactRoutine clears it after this returns.
            AnimationClip clip = _goalkeeperAnimations != null
                ? _goalkeeperAnimations.StandingUp
                : null;
            if (clip == null)
            {
                yield break;
            }
            // The clip is fitted into 0.55 to 1.4 s.
            float duration = Mathf.Clamp(clip.length, 0.55f, 1.4f);
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                _goalkeeperAnimations.Sample(clip, elapsed / duration);
                yield return null;
            }
        }

        /// <summary>
        /// Moves this transform up or down so the lowest enabled model renderer sits 0.012 above
        /// the pitch. A lowest point at 0.1 with pitch at 0 moves it 0.088 down. The rings sit
        /// under this transform rather than the model root, so they are not counted.
        /// </summary>
        private void SetDiveVisualOnPitch(float pitchY)
        {
            if (_modelRenderers == null || _modelRenderers.Length == 0)
            {
                return;
            }

            float lowestY = float.PositiveInfinity;
            for (int i = 0; i < _modelRenderers.Length; i++)
            {
                Renderer modelRenderer = _modelRenderers[i];
                if (modelRenderer != null && modelRenderer.enabled)
                {
                    lowestY = Mathf.Min(lowestY, modelRenderer.bounds.min.y);
                }
            }
            if (float.IsPositiveInfinity(lowestY))
            {
                return;
            }

            Vector3 pitchPosition = transform.position;
            pitchPosition.y += pitchY + 0.012f - lowestY;
            transform.position = pitchPosition;
        }

        /// <summary>
        /// Front stab tackle lasting 0.46 s with the preferred foot. A beaten defender also
        /// overcommits, leaning up to 7° further forward and 13° to the side late in the move.
        /// </summary>
        private IEnumerator TackleRoutine(TackleOutcome outcome)
        {
            IsTackling = true;
            bool leftFooted = _preferredFoot == PreferredFoot.Left;
            bool overcommitted = outcome == TackleOutcome.DefenderBeaten;
            const float duration = 0.46f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float normalized = Mathf.Clamp01(elapsed / duration);
                float arc = Mathf.Sin(normalized * Mathf.PI);
                float arrival = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.08f, 0.46f, normalized));
                float recover = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.58f, 1f, normalized));
                // At the midpoint, arc, arrival and recover are all 1, so the stab is full: 48° at
                // the hip and −22° at the boot on a jointed rig.
                float stab = arc * Mathf.Lerp(0.82f, 1f, arrival) * recover;
                float committed = overcommitted
                    ? Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.42f, 0.86f, normalized))
                        * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.86f, 1f, normalized)))
                    : 0f;
                Transform activeLeg = leftFooted ? _leftLeg : _rightLeg;
                Transform activeBoot = leftFooted ? _leftBoot : _rightBoot;
                Quaternion activeLegRest = leftFooted ? _leftLegRestRotation : _rightLegRestRotation;
                Quaternion activeBootRest = leftFooted ? _leftBootRestRotation : _rightBootRestRotation;
                if (_usesHumanoidRig)
                {
                    activeLeg.localRotation = activeLegRest * Quaternion.Euler(stab * 48f, 0f, 0f);
                    activeBoot.localRotation = activeBootRest * Quaternion.Euler(-stab * 22f, 0f, 0f);
                }
                else
                {
                    Vector3 legBase = leftFooted ? _leftLegBase : _rightLegBase;
                    Vector3 bootBase = leftFooted ? _leftBootBase : _rightBootBase;
                    activeLeg.localPosition = legBase + new Vector3(0f, stab * 0.055f, stab * 0.34f);
                    activeBoot.localPosition = bootBase + new Vector3(0f, stab * 0.075f, stab * 0.43f);
                }
                if (_modelRoot != null)
                {
                    float side = leftFooted ? -1f : 1f;
                    _modelRoot.localPosition = _modelRootBase + new Vector3(
                        side * stab * 0.025f,
                        -stab * 0.035f,
                        stab * 0.1f + committed * 0.05f);
                    _modelRoot.localRotation = Quaternion.Euler(
                        stab * 12f + committed * 7f,
                        0f,
                        -side * stab * 5f + side * committed * 13f);
                }
                yield return null;
            }
            ResetLegPose();
            IsTackling = false;
        }

        /// <summary>
        /// Procedural slide lasting 0.78 s. The reach grows from 0.86 to 1.14 as the approach moves
        /// round from diagonal to behind. The root drops 0.24 and tips back 34°, more for a beaten
        /// defender.
        /// </summary>
        private IEnumerator SlideTackleRoutine(TackleOutcome outcome, TackleApproach approach)
        {
            IsTackling = true;
            bool leftFooted = _preferredFoot == PreferredFoot.Left;
            float side = leftFooted ? -1f : 1f;
            float reach = approach switch
            {
                TackleApproach.Diagonal => 0.86f,
                TackleApproach.Side => 1f,
                TackleApproach.Behind => 1.14f,
                _ => 0.9f
            };
            float overcommit = outcome == TackleOutcome.DefenderBeaten ? 1f : 0f;
            const float duration = 0.78f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float normalized = Mathf.Clamp01(elapsed / duration);
                float launch = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 0.28f, normalized));
                float recover = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.68f, 1f, normalized));
                // Plateaus at 1 between t 0.28 and 0.68, then eases back, so the player gets up
                // before the routine ends.
                float amount = launch * (1f - recover);
                float slide = Mathf.Sin(normalized * Mathf.PI) * reach;
                Transform activeLeg = leftFooted ? _leftLeg : _rightLeg;
                Transform activeBoot = leftFooted ? _leftBoot : _rightBoot;
                Transform supportLeg = leftFooted ? _rightLeg : _leftLeg;
                Quaternion activeLegRest = leftFooted ? _leftLegRestRotation : _rightLegRestRotation;
                Quaternion activeBootRest = leftFooted ? _leftBootRestRotation : _rightBootRestRotation;
                Quaternion supportRest = leftFooted ? _rightLegRestRotation : _leftLegRestRotation;
                activeLeg.localRotation = activeLegRest * Quaternion.Euler(76f * amount, 0f, 0f);
                activeBoot.localRotation = activeBootRest * Quaternion.Euler(-28f * amount, 0f, 0f);
                supportLeg.localRotation = supportRest * Quaternion.Euler(28f * amount, 0f, 0f);
                if (_modelRoot != null)
                {
                    _modelRoot.localPosition = _modelRootBase + new Vector3(
                        side * 0.045f * amount,
                        -0.24f * amount,
                        0.38f * slide);
                    _modelRoot.localRotation = Quaternion.Euler(
                        -34f * amount - overcommit * 12f * amount,
                        0f,
                        side * (12f + overcommit * 8f) * amount);
                }
                yield return null;
            }
            ResetLegPose();
            IsTackling = false;
        }

        /// <summary>
        /// Tries the approach's own clip, then the first available of the three in order.
        /// </summary>
        private AnimationClip SelectSlideTackleClip(TackleApproach approach)
        {
            if (_goalkeeperAnimations == null)
            {
                return null;
            }
            AnimationClip clip = approach switch
            {
                TackleApproach.Diagonal => _goalkeeperAnimations.SoccerTackle,
                TackleApproach.Side => _goalkeeperAnimations.SoccerTackle2,
                TackleApproach.Behind => _goalkeeperAnimations.SoccerTackle3,
                _ => null
            };
            return clip
                ?? _goalkeeperAnimations.SoccerTackle
                ?? _goalkeeperAnimations.SoccerTackle2
                ?? _goalkeeperAnimations.SoccerTackle3;
        }

        /// <summary>
        /// The clip is fitted into 0.55 to 1.15 s.
        /// </summary>
        private IEnumerator ImportedSlideTackleRoutine(AnimationClip clip)
        {
            IsTackling = true;
            ResetLegPose();
            float duration = Mathf.Clamp(clip.length, 0.55f, 1.15f);
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                _goalkeeperAnimations.Sample(clip, elapsed / duration);
                yield return null;
            }
            ResetLegPose();
            IsTackling = false;
        }

        /// <summary>
        /// Jolt back for the player who was tackled, lasting 0.38 s. Losing the ball gives the full
        /// jolt and keeping it gives 48%.
        /// </summary>
        private IEnumerator TackleContactRoutine(bool lostBall)
        {
            IsTackling = true;
            const float duration = 0.38f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float normalized = Mathf.Clamp01(elapsed / duration);
                float pulse = Mathf.Sin(normalized * Mathf.PI);
                float strength = lostBall ? 1f : 0.48f;
                if (_modelRoot != null)
                {
                    _modelRoot.localPosition = _modelRootBase + new Vector3(
                        pulse * 0.025f * strength,
                        0f,
                        -pulse * 0.07f * strength);
                    _modelRoot.localRotation = Quaternion.Euler(-pulse * 9f * strength, 0f, pulse * 5f * strength);
                }
                yield return null;
            }
            ResetLegPose();
            IsTackling = false;
        }

        /// <summary>
        /// Fall over 0.28 s, lie for 0.55 s, then get up with the stand-up clip, or with the fall
        /// reversed over 0.44 s.
        /// </summary>
        private IEnumerator KnockdownContactRoutine()
        {
            IsTackling = true;
            const float duration = 0.28f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                ApplyKnockdownPose(Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration)));
                yield return null;
            }
            const float holdTime = 0.55f;
            elapsed = 0f;
            while (elapsed < holdTime)
            {
                elapsed += Time.deltaTime;
                ApplyKnockdownPose(1f);
                yield return null;
            }
            if ((_goalkeeperAnimations != null ? _goalkeeperAnimations.StandingUp : null) != null)
            {
                yield return ImportedTackleVictimStandingUpRoutine();
            }
            else
            {
                elapsed = 0f;
                while (elapsed < 0.44f)
                {
                    elapsed += Time.deltaTime;
                    float amount = 1f - Mathf.SmoothStep(0f, 1f, elapsed / 0.44f);
                    ApplyKnockdownPose(amount);
                    yield return null;
                }
            }
            ResetLegPose();
            IsTackling = false;
        }

        /// <summary>
        /// Root tips 78° back and drops 0.32. The whole model is then lifted if it has sunk below
        /// the pitch.
        /// </summary>
        private void ApplyKnockdownPose(float amount)
        {
            if (_modelRoot != null)
            {
                _modelRoot.localPosition = _modelRootBase + new Vector3(0.06f * amount, -0.32f * amount, -0.16f * amount);
                _modelRoot.localRotation = Quaternion.Euler(-78f * amount, 0f, 9f * amount);
            }
            _leftLeg.localRotation = _leftLegRestRotation * Quaternion.Euler(-34f * amount, 0f, 0f);
            _rightLeg.localRotation = _rightLegRestRotation * Quaternion.Euler(26f * amount, 0f, 0f);
            _leftBoot.localRotation = _leftBootRestRotation * Quaternion.Euler(24f * amount, 0f, 0f);
            _rightBoot.localRotation = _rightBootRestRotation * Quaternion.Euler(-18f * amount, 0f, 0f);
            KeepVisualAbovePitch(_modelRoot, _modelRenderers);
        }

        /// <summary>
        /// Only ever lifts, raising the model root until the lowest enabled renderer is 0.012 above
        /// the pitch. The world lift is converted to the parent's local space, so a parent with
        /// 0.739 vertical scale moves the root by lift / 0.739 locally.
        /// </summary>
        private void KeepVisualAbovePitch(Transform visualRoot, Renderer[] renderers)
        {
            if (visualRoot == null || renderers == null || renderers.Length == 0)
            {
                return;
            }

            float lowestY = float.PositiveInfinity;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer != null && renderer.enabled)
                {
                    lowestY = Mathf.Min(lowestY, renderer.bounds.min.y);
                }
            }

            if (float.IsPositiveInfinity(lowestY))
            {
                return;
            }

            float pitchY = transform.position.y - _heightOffset + 0.012f;
            float lift = pitchY - lowestY;
            if (lift <= 0f)
            {
                return;
            }

            Transform parent = visualRoot.parent;
            Vector3 localLift = parent != null
                ? parent.InverseTransformVector(Vector3.up * lift)
                : Vector3.up * lift;
            visualRoot.localPosition += localLift;
        }


        /// <summary>
        /// Writes back every cached rest rotation and base position after the library restores its
        /// rig. Arms are left alone while the emote flag is set, so an emote that resets its legs
        /// keeps its arm pose.
        /// </summary>
        private void ResetLegPose()
        {
            _goalkeeperAnimations?.RestoreRestPose();
            _leftLeg.localPosition = _leftLegBase;
            _rightLeg.localPosition = _rightLegBase;
            _leftBoot.localPosition = _leftBootBase;
            _rightBoot.localPosition = _rightBootBase;
            _leftLeg.localRotation = _leftLegRestRotation;
            _rightLeg.localRotation = _rightLegRestRotation;
            if (_leftLowerLeg != null)
            {
                _leftLowerLeg.localRotation = _leftLowerLegRestRotation;
            }
            if (_rightLowerLeg != null)
            {
                _rightLowerLeg.localRotation = _rightLowerLegRestRotation;
            }
            _leftBoot.localRotation = _leftBootRestRotation;
            _rightBoot.localRotation = _rightBootRestRotation;
            if (_modelRoot != null)
            {
                _modelRoot.localPosition = _modelRootBase;
                _modelRoot.localRotation = Quaternion.identity;
            }
            if (!_isEmoting && _leftArm != null && _rightArm != null)
            {
                _leftArm.localRotation = _leftArmRestRotation;
                _rightArm.localRotation = _rightArmRestRotation;
                if (_leftLowerArm != null) _leftLowerArm.localRotation = _leftLowerArmRestRotation;
                if (_rightLowerArm != null) _rightLowerArm.localRotation = _rightLowerArmRestRotation;
            }
        }

        public void SetSelected(bool selected) => _selectionRing.SetActive(selected);

        public void SetActivatable(bool activatable) => _availableRing.SetActive(activatable);

        public void SetPressured(bool pressured) => _pressureRing.SetActive(pressured);

        /// <summary>
        /// A baked kit multiplies the jersey by 0.55 grey, since the colour lives in the texture.
        /// Other kits move each colour 45% toward black, so (1, 0, 0) becomes (0.55, 0, 0).
        /// </summary>
        public void SetActivatedDim(bool dim)
        {
            if (_usesBakedKit)
            {
                Color tint = dim ? new Color(0.55f, 0.55f, 0.55f) : Color.white;
                SetMaterialColor(_jerseyMaterial, tint);
                SetMaterialColor(_trimMaterial, dim
                    ? Color.Lerp(_trimColor, Color.black, 0.45f)
                    : _trimColor);
                return;
            }
            Color jersey = dim
                ? Color.Lerp(_jerseyColor, Color.black, 0.45f)
                : _jerseyColor;
            SetMaterialColor(_jerseyMaterial, jersey);
            SetMaterialColor(_shortsMaterial, dim
                ? Color.Lerp(_shortsColor, Color.black, 0.45f)
                : _shortsColor);
            SetMaterialColor(_trimMaterial, dim
                ? Color.Lerp(_trimColor, Color.black, 0.45f)
                : _trimColor);
            SetMaterialColor(_socksMaterial, dim
                ? Color.Lerp(_socksColor, Color.black, 0.45f)
                : _socksColor);
        }

        /// <summary>
        /// Writes whichever of the two common colour properties the shader has, so one call covers
        /// both kinds of material.
        /// </summary>
        private static void SetMaterialColor(Material material, Color color)
        {
            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", color);
            }
            if (material.HasProperty("_Color"))
            {
                material.SetColor("_Color", color);
            }
        }

        /// <summary>
        /// The given position is at pitch level and the height offset is added. Facing is reset to
        /// the attack direction as well.
        /// </summary>
        public void SetWorldPosition(Vector3 groundPosition)
        {
            transform.position = groundPosition + Vector3.up * _heightOffset;
            FaceAttackDirection();
        }

        /// <summary>
        /// Cancels a smooth turn first, so it cannot overwrite this facing on its next frame.
        /// </summary>
        public void FaceWorldPoint(Vector3 worldPoint)
        {
            CancelActionTurn();
            ApplyWorldFacing(worldPoint);
        }

        /// <summary>
        /// Turn time scales with the angle: Lerp(0.08, max, angle/180). 90° with a 0.5 s maximum
        /// takes 0.29 s. Tiny angles or a non-positive maximum snap and call back at once. A turn
        /// cancelled by a later facing call does not fire its onComplete.
        /// </summary>
        public void TurnToFaceWorldPoint(
            Vector3 worldPoint,
            float maximumDuration,
            System.Action onComplete)
        {
            CancelActionTurn();
            Vector3 toPoint = worldPoint - transform.position;
            toPoint.y = 0f;
            if (toPoint.sqrMagnitude < 0.0001f)
            {
                onComplete?.Invoke();
                return;
            }

            Quaternion targetRotation = Quaternion.LookRotation(toPoint.normalized, Vector3.up);
            float angle = Quaternion.Angle(transform.rotation, targetRotation);
            if (angle < 0.5f || maximumDuration <= 0f)
            {
                transform.rotation = targetRotation;
                onComplete?.Invoke();
                return;
            }

            float duration = Mathf.Lerp(
                0.08f,
                Mathf.Max(0.08f, maximumDuration),
                Mathf.Clamp01(angle / 180f));
            _turnToActionRoutine = StartCoroutine(TurnToActionRoutine(
                targetRotation,
                duration,
                onComplete));
        }

        /// <summary>
        /// The eased rotation is snapped to the exact target at the end, then the callback fires.
        /// </summary>
        private IEnumerator TurnToActionRoutine(
            Quaternion targetRotation,
            float duration,
            System.Action onComplete)
        {
            _isTurningToAction = true;
            Quaternion startRotation = transform.rotation;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float blend = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
                transform.rotation = Quaternion.Slerp(startRotation, targetRotation, blend);
                yield return null;
            }
            transform.rotation = targetRotation;
            _isTurningToAction = false;
            _turnToActionRoutine = null;
            onComplete?.Invoke();
        }

        private void CancelActionTurn()
        {
            if (_turnToActionRoutine != null)
            {
                StopCoroutine(_turnToActionRoutine);
                _turnToActionRoutine = null;
            }
            _isTurningToAction = false;
        }

        /// <summary>
        /// Points leave the facing unchanged when they are at the player's own spot.
        /// </summary>
        private void ApplyWorldFacing(Vector3 worldPoint)
        {
            Vector3 toPoint = worldPoint - transform.position;
            toPoint.y = 0f;
            if (toPoint.sqrMagnitude < 0.0001f)
            {
                return;
            }
            transform.rotation = Quaternion.LookRotation(toPoint.normalized, Vector3.up);
        }

        /// <summary>
        /// Goalkeeper sidesteps use a sidestep clip. Outfield moves of 4 cells or more use the run
        /// clip, and other moves use procedural poses. The body turns to face the move unless a
        /// sidestep clip is used, so a sidestepping keeper keeps facing the play.
        /// </summary>
        public void AnimateTo(
            Vector3 groundPosition,
            float duration,
            System.Action onComplete,
            bool technicalDribble = false,
            bool goalkeeperSidestep = false,
            int moveDistanceInCells = 0)
        {
            // Clears a sole-control or alternate-idle pose before moving, since the move routine
            // does not reset the bones first.
            if (_isControllingBallUnderFoot)
            {
                ResetLegPose();
            }
            else if (_alternateIdleEndTime > 0f)
            {
                ResetLegPose();
            }
            Vector3 target = groundPosition + Vector3.up * _heightOffset;
            Vector3 toTarget = target - transform.position;
            toTarget.y = 0f;
            AnimationClip sidestepClip = goalkeeperSidestep
                ? SelectGoalkeeperSidestepClip(toTarget)
                : null;
            AnimationClip movementClip = !_isGoalkeeper &&
                moveDistanceInCells >= 4 &&
                _goalkeeperAnimations != null
                ? _goalkeeperAnimations.Run
                : null;
            AnimationClip moveClip = sidestepClip != null ? sidestepClip : movementClip;
            if (toTarget.sqrMagnitude > 0.0001f)
            {
                if (moveClip == null || movementClip != null)
                {
                    transform.rotation = Quaternion.LookRotation(toTarget.normalized, Vector3.up);
                }
            }
            StartCoroutine(MoveRoutine(
                target,
                duration,
                onComplete,
                technicalDribble,
                moveClip));
        }

        /// <summary>
        /// Position is smoothstep-eased while clip time runs linearly. The rotation captured at the
        /// start is restored at the end, undoing the twist the dribble pose applies. onComplete
        /// fires after the legs are reset.
        /// </summary>
        private IEnumerator MoveRoutine(
            Vector3 target,
            float duration,
            System.Action onComplete,
            bool technicalDribble,
            AnimationClip moveClip)
        {
            IsAnimating = true;
            _keeperClipPlaying = moveClip != null;
            Vector3 start = transform.position;
            Quaternion moveRotation = transform.rotation;
            float distance = Vector3.Distance(start, target);
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
                transform.position = Vector3.Lerp(start, target, t);
                if (moveClip != null)
                {
                    _goalkeeperAnimations.Sample(moveClip, Mathf.Clamp01(elapsed / duration));
                }
                else if (technicalDribble)
                {
                    ApplyTechnicalDribblePose(t, moveRotation);
                }
                else
                {
                    ApplyMovePose(t, distance);
                }
                yield return null;
            }
            transform.position = target;
            transform.rotation = moveRotation;
            _keeperClipPlaying = false;
            IsAnimating = false;
            ResetLegPose();
            onComplete?.Invoke();
        }

        /// <summary>
        /// Picks the left or right sidestep by the move direction, falling back to the other clip
        /// when one is missing.
        /// </summary>
        private AnimationClip SelectGoalkeeperSidestepClip(Vector3 worldDirection)
        {
            if (!_isGoalkeeper || _goalkeeperAnimations == null)
            {
                return null;
            }
            float side = Vector3.Dot(worldDirection, transform.right);
            AnimationClip preferred = side < 0f
                ? _goalkeeperAnimations.Sidestep
                : _goalkeeperAnimations.Sidestep2;
            return preferred != null
                ? preferred
                : side < 0f
                    ? _goalkeeperAnimations.Sidestep2
                    : _goalkeeperAnimations.Sidestep;
        }

        /// <summary>
        /// A side-to-side feint. side swings from +1 to −1 between progress 0.34 and 0.7 under a
        /// stride hump, and close peaks between 0.42 and 0.82. At 0.5, stride is 1, side about 0.17
        /// and close about 0.59. A right-footer then yaws about 0.17 × 17 + 0.59 × 7 ≈ 6.9°.
        /// </summary>
        private void ApplyTechnicalDribblePose(float progress, Quaternion moveRotation)
        {
            float stride = Mathf.Sin(
                Mathf.Clamp01(Mathf.InverseLerp(0.08f, 0.92f, progress)) * Mathf.PI);
            float commitment = Mathf.SmoothStep(
                0f,
                1f,
                Mathf.InverseLerp(0.34f, 0.7f, progress));
            float side = Mathf.Lerp(1f, -1f, commitment) * stride;
            float close = Mathf.Sin(
                Mathf.Clamp01(Mathf.InverseLerp(0.42f, 0.82f, progress)) * Mathf.PI);
            float kickingSide = _preferredFoot == PreferredFoot.Left ? -1f : 1f;
            side *= kickingSide;
            transform.rotation = moveRotation * Quaternion.Euler(
                0f,
                side * 17f + kickingSide * close * 7f,
                0f);
            if (_usesHumanoidRig)
            {
                _leftLeg.localPosition = _leftLegBase;
                _rightLeg.localPosition = _rightLegBase;
                _leftBoot.localPosition = _leftBootBase;
                _rightBoot.localPosition = _rightBootBase;
                _leftLeg.localRotation = _leftLegRestRotation * Quaternion.Euler(
                    close * 20f,
                    -side * 15f,
                    -side * 7f);
                _rightLeg.localRotation = _rightLegRestRotation * Quaternion.Euler(
                    (stride - close) * 18f,
                    -side * 10f,
                    side * 7f);
                _leftBoot.localRotation = _leftBootRestRotation * Quaternion.Euler(
                    -close * 9f,
                    0f,
                    0f);
                _rightBoot.localRotation = _rightBootRestRotation * Quaternion.Euler(
                    -(stride - close) * 8f,
                    0f,
                    0f);
            }
            else
            {
                Vector3 plant = new(
                    -side * 0.065f,
                    close * 0.055f,
                    close * 0.12f);
                Vector3 glide = new(
                    -side * 0.045f,
                    (stride - close) * 0.05f,
                    (stride - close) * 0.1f);
                _leftLeg.localPosition = _leftLegBase + plant;
                _leftBoot.localPosition = _leftBootBase + plant * 1.12f;
                _rightLeg.localPosition = _rightLegBase + glide;
                _rightBoot.localPosition = _rightBootBase + glide * 1.12f;
            }
            if (_modelRoot != null)
            {
                _modelRoot.localPosition = _modelRootBase + new Vector3(
                    side * 0.045f,
                    -stride * 0.018f,
                    close * 0.025f);
                _modelRoot.localRotation = Quaternion.Euler(
                    stride * 5f,
                    kickingSide * close * 8f,
                    -side * 11f);
            }
            if (_leftArm != null && _rightArm != null)
            {
                _leftArm.localRotation = _leftArmRestRotation * Quaternion.Euler(
                    -close * 9f,
                    0f,
                    -side * 24f);
                _rightArm.localRotation = _rightArmRestRotation * Quaternion.Euler(
                    close * 9f,
                    0f,
                    -side * 18f);
            }
        }

        /// <summary>
        /// Walk cycle for the jointed rig, with at least 1.5 strides and 1.65 strides per unit of
        /// distance. A distance of 2 gives 3.3 strides. The envelope fades the swing in over the
        /// first sixth and out over the last sixth, so the legs start and stop at rest.
        /// </summary>
        private void ApplyMovePose(float progress, float distance)
        {
            if (!_usesHumanoidRig)
            {
                return;
            }
            float response = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(progress * 6f))
                * Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((1f - progress) * 6f));
            float cycles = Mathf.Max(1.5f, distance * 1.65f);
            float stride = Mathf.Sin(progress * Mathf.PI * 2f * cycles) * response;
            // The absolute sine peaks twice per stride and drives a slight forward body dip on
            // each footfall.
            float plant = Mathf.Abs(Mathf.Sin(progress * Mathf.PI * 2f * cycles)) * response;
            _leftLeg.localPosition = _leftLegBase;
            _rightLeg.localPosition = _rightLegBase;
            _leftBoot.localPosition = _leftBootBase;
            _rightBoot.localPosition = _rightBootBase;
            _leftLeg.localRotation = _leftLegRestRotation * Quaternion.Euler(stride * 27f, 0f, 0f);
            _rightLeg.localRotation = _rightLegRestRotation * Quaternion.Euler(-stride * 27f, 0f, 0f);
            _leftBoot.localRotation = _leftBootRestRotation * Quaternion.Euler(-Mathf.Max(0f, stride) * 10f, 0f, 0f);
            _rightBoot.localRotation = _rightBootRestRotation * Quaternion.Euler(-Mathf.Max(0f, -stride) * 10f, 0f, 0f);
            if (_leftArm != null && _rightArm != null)
            {
                _leftArm.localRotation = _leftArmRestRotation * Quaternion.Euler(-stride * 18f, 0f, -1.5f);
                _rightArm.localRotation = _rightArmRestRotation * Quaternion.Euler(stride * 18f, 0f, 1.5f);
            }
            if (_modelRoot != null)
            {
                _modelRoot.localPosition = _modelRootBase;
                _modelRoot.localRotation = Quaternion.Euler(plant * 1.1f, 0f, -stride * 1.2f);
            }
        }
    }
}
