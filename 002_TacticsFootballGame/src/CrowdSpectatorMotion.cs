/*
 * Drives one crowd spectator's body from a manually evaluated PlayableGraph with a two-input
 * mixer. The spectator turns toward the ball, keeps its feet planted on its own origin, and an
 * optional scarf is posed after each evaluation. Init, either called directly or through
 * RestoreBaked, builds the graph and must run before anything else. LateUpdate then acts at most
 * once per pose interval and only while visible: it refreshes facing, sets clip times from
 * Time.time, evaluates the graph and corrects the model height. Match-event reactions pick clips
 * from a per-event random state, while ambient choices advance a running seed. A goal reaction
 * blocks other reactions and ambient changes until ReleaseGoalReaction.
 */
using TacticsFootball.Core;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace TacticsFootball.Game
{
    internal sealed class CrowdSpectatorMotion : MonoBehaviour
    {
        private const float BlendDuration = 0.18f;
        private const float ImmediateReactionBlend = 0.28f;

        /// <summary>
        /// Static, so once any spectator finds the ball by name, the others reuse it instead of
        /// searching the scene again.
        /// </summary>
        private static Transform _sharedBall;
        private Transform _ball;
        private Transform _modelRoot;
        private Transform _leftFoot;
        private Transform _rightFoot;
        private Renderer[] _renderers;
        private CrowdScarf _scarf;
        /// <summary>
        /// The foot-bone-to-sole height and the foot centre in this object's space are both
        /// captured once in CacheFootPlanting. PlantFeet aims to restore them after every
        /// evaluation.
        /// </summary>
        private float _footBoneToSole;
        private Vector3 _footCenterLocal;
        /// <summary>
        /// These serialized fields hold copies of the Init arguments and are exposed through the
        /// read-only properties further down.
        /// </summary>
        [SerializeField] private Animator _animator;
        [SerializeField] private Vector3 _fallbackFocus;
        [SerializeField] private CrowdAffiliation _affiliation;
        [SerializeField] private bool _casual;
        [SerializeField] private uint _appearanceSeed;
        [SerializeField] private bool _female;
        [SerializeField] private float _phase;
        [SerializeField] private float _speed;
        [SerializeField] private float _poseInterval;
        [SerializeField] private uint _identitySeed;
        [SerializeField] private float _targetHeight;
        [SerializeField] private bool _frontRow;
        [SerializeField] private bool _hasScarf;
        [SerializeField] private float _scarfLift;
        [SerializeField] private float _scarfAngle;
        [SerializeField] private float _scarfHeadClearance;

        private CrowdAnimationSet _animations;
        /// <summary>
        /// Running random state for ambient choices. Every parameterless NextFloat call advances
        /// it.
        /// </summary>
        private uint _seed;
        private float _nextAmbientAt;
        private float _nextPoseAt;
        private float _clipEndsAt;
        /// <summary>
        /// While set by a goal reaction, the other reaction methods return early and
        /// UpdateAnimation makes no automatic clip changes.
        /// </summary>
        private bool _reactionLocked;

        private PlayableGraph _graph;
        private AnimationMixerPlayable _mixer;
        private AnimationClipPlayable _currentPlayable;
        private AnimationClipPlayable _incomingPlayable;
        private AnimationClip _currentClip;
        private AnimationClip _incomingClip;
        /// <summary>
        /// A value of -1 means no clip is connected yet. After that, the current and incoming clips
        /// alternate between mixer ports 0 and 1.
        /// </summary>
        private int _currentPort = -1;
        private int _incomingPort = -1;
        /// <summary>
        /// The start times are stored as Time.time minus the start offset, so a clip's local time
        /// is always Time.time minus this value.
        /// </summary>
        private float _currentStarted;
        private float _incomingStarted;
        private float _blendStarted;
        private bool _currentLoops;
        private bool _incomingLoops;
        private bool _blending;
        private bool _runtimeReady;

        public void Init(Animator animator, CrowdAnimationSet animations, Vector3 fallbackFocus,
            CrowdAffiliation affiliation, bool casual, uint appearanceSeed, bool female,
            float phase, float speed, float poseRate, uint seed, float targetHeight,
            bool frontRow, bool hasScarf, float scarfLift, float scarfAngle, float scarfHeadClearance)
        {
            _animator = animator;
            _fallbackFocus = fallbackFocus;
            _affiliation = affiliation;
            _casual = casual;
            _appearanceSeed = appearanceSeed;
            _female = female;
            _animations = animations;
            _phase = phase;
            _speed = speed;
            // A pose rate below 1 is treated as 1, so the interval never exceeds one second. For
            // example, a rate of 4 gives 0.25 s.
            _poseInterval = 1f / Mathf.Max(1f, poseRate);
            _identitySeed = seed;
            _seed = seed;
            _targetHeight = targetHeight;
            _frontRow = frontRow;
            _hasScarf = hasScarf;
            _scarfLift = scarfLift;
            _scarfAngle = scarfAngle;
            _scarfHeadClearance = scarfHeadClearance;
            _renderers = animator.GetComponentsInChildren<Renderer>(true);
            CacheFootPlanting(animator);
            _graph = PlayableGraph.Create("CrowdSpectator_" + seed);
            // In Manual mode the graph only advances on explicit Evaluate calls. Clip times are
            // set by hand before each Evaluate(0).
            _graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);
            _mixer = AnimationMixerPlayable.Create(_graph, 2);
            AnimationPlayableOutput output = AnimationPlayableOutput.Create(_graph, "CrowdAnimation", animator);
            output.SetSourcePlayable(_mixer);
            _graph.Play();
            Face(fallbackFocus, 0f, 0f);
            PlayBaseLoop();
            // The phase is wrapped to 0..2π and turned into a fraction of the interval, which
            // staggers the first poses. For example, phase π with a 0.25 s interval gives a first
            // pose 0.125 s from now.
            _nextPoseAt = Time.time + Mathf.Repeat(phase, Mathf.PI * 2f) / (Mathf.PI * 2f) * _poseInterval;
            // Culling is forced to AlwaysAnimate just for the first evaluation, so the skeleton is
            // posed even off-screen before PlantFeet reads the bones. The original setting is then
            // restored.
            AnimatorCullingMode originalCulling = animator.cullingMode;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            _graph.Evaluate(0f);
            animator.cullingMode = originalCulling;
            PlantFeet();
            _scarf?.ApplyPose();
            // This is set last, so LateUpdate does nothing and RestoreBaked stays usable until
            // setup has finished.
            _runtimeReady = true;
        }

        public CrowdAffiliation Affiliation => _affiliation;
        public bool Casual => _casual;
        public uint AppearanceSeed => _appearanceSeed;
        public bool Female => _female;
        public Animator Animator => _animator;
        public Vector3 FallbackFocus => _fallbackFocus;
        public float TargetHeight => _targetHeight;
        public bool FrontRow => _frontRow;
        public float Phase => _phase;
        public float Speed => _speed;
        public float PoseRate => 1f / Mathf.Max(0.001f, _poseInterval);
        public uint IdentitySeed => _identitySeed;
        public bool HasScarf => _hasScarf;
        public float ScarfLift => _scarfLift;
        public float ScarfAngle => _scarfAngle;
        public float ScarfHeadClearance => _scarfHeadClearance;

        public void RestoreBaked(BakedCrowdSpectator baked, CrowdAnimationSet animations)
        {
            // Already-initialized spectators are skipped, so this runs at most once and never
            // rebuilds the graph.
            if (_runtimeReady || baked == null || baked.Animator == null || animations == null)
            {
                return;
            }

            Init(baked.Animator, animations, baked.FallbackFocus, baked.Affiliation, baked.Casual,
                baked.AppearanceSeed, baked.Female, baked.Phase, baked.Speed, baked.PoseRate, baked.IdentitySeed,
                baked.TargetHeight, baked.FrontRow, baked.HasScarf, baked.ScarfLift, baked.ScarfAngle,
                baked.ScarfHeadClearance);
            // The scarf is bound after Init because Init's ApplyPose ran before any scarf existed.
            if (baked.HasScarf)
            {
                SetScarf(CrowdScarf.BindExisting(baked.Animator, transform, baked.TargetHeight,
                    baked.ScarfLift, baked.ScarfAngle, baked.ScarfHeadClearance, baked.FallbackFocus));
            }
        }

        /// <summary>
        /// Replaces every material slot on each cached renderer with the body material. A null body
        /// leaves the materials untouched, while the scarf material is still forwarded.
        /// </summary>
        public void SetAppearance(Material body, Material scarf)
        {
            if (body != null)
            {
                foreach (Renderer renderer in _renderers)
                {
                    if (renderer == null)
                    {
                        continue;
                    }
                    Material[] materials = renderer.sharedMaterials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        materials[i] = body;
                    }
                    renderer.sharedMaterials = materials;
                }
            }

            _scarf?.SetMaterial(scarf);
        }

        public void SetScarf(CrowdScarf scarf)
        {
            _scarf = scarf;
            _scarf?.ApplyPose();
        }

        /// <summary>
        /// Neutral spectators clap. Supporters of the scoring team cheer 70% of the time and clap
        /// otherwise. Opponents get an angry or complain clip. The clip loops, and the lock holds
        /// until ReleaseGoalReaction.
        /// </summary>
        public void PlayGoalReaction(Team scoringTeam, int reactionSeed)
        {
            uint state = ReactionState(reactionSeed);
            _reactionLocked = true;
            AnimationClip reaction;
            if (_affiliation == CrowdAffiliation.Neutral)
            {
                reaction = _animations.Clap;
            }
            else if (Supports(scoringTeam))
            {
                reaction = NextFloat(ref state) < 0.7f ? _animations.Cheer : _animations.Clap;
            }
            else
            {
                reaction = ChooseNegative(ref state);
            }

            PlayContextClip(reaction, true, ref state);
        }

        public void ReleaseGoalReaction()
        {
            // The lock is cleared before PlayBaseLoop so that normal ambient switching resumes
            // afterward.
            _reactionLocked = false;
            PlayBaseLoop();
        }

        public void PlayGoodPlayReaction(Team team, int reactionSeed)
        {
            // Because && binds tighter than ||, this only skips locked spectators and fans of the
            // other team. Neutral spectators and supporters both clap.
            if (_reactionLocked || !Supports(team) && _affiliation != CrowdAffiliation.Neutral)
            {
                return;
            }

            uint state = ReactionState(reactionSeed);
            PlayContextClip(_animations.Clap, false, ref state);
        }

        public void PlayBadPlayReaction(Team team, int reactionSeed)
        {
            if (_reactionLocked || _affiliation == CrowdAffiliation.Neutral)
            {
                return;
            }

            uint state = ReactionState(reactionSeed);
            // Supporters of the team that played badly react negatively, and fans of the other
            // team cheer.
            PlayContextClip(Supports(team) ? ChooseNegative(ref state) : _animations.Cheer, false, ref state);
        }

        public void PlayDuelReaction(Team successfulTeam, Team failedTeam, int reactionSeed)
        {
            if (_reactionLocked)
            {
                return;
            }

            uint state = ReactionState(reactionSeed);
            // Neutral spectators and supporters of the winner clap, and supporters of the loser
            // react negatively. Everyone else keeps their current clip.
            if (_affiliation == CrowdAffiliation.Neutral || Supports(successfulTeam))
            {
                PlayContextClip(_animations.Clap, false, ref state);
            }
            else if (Supports(failedTeam))
            {
                PlayContextClip(ChooseNegative(ref state), false, ref state);
            }
        }

        private void LateUpdate()
        {
            if (!_runtimeReady)
            {
                return;
            }

            if (Time.time < _nextPoseAt)
            {
                return;
            }
            // The next pose is scheduled before the visibility test, so hidden spectators only
            // poll at the pose rate. Because clip times come from Time.time, animations resume at
            // the correct point once the spectator is visible again.
            _nextPoseAt = Time.time + _poseInterval;
            if (!IsVisible())
            {
                return;
            }

            if (_ball == null)
            {
                if (_sharedBall == null)
                {
                    GameObject ball = GameObject.Find("Ball");
                    if (ball != null)
                    {
                        _sharedBall = ball.transform;
                    }
                }
                _ball = _sharedBall;
            }
            // The sway lies in -1..1, so the yaw offset stays within ±0.65 degrees and the lean
            // within ±0.18 degrees. Both are passed to Quaternion.Euler in degrees.
            float sway = Mathf.Sin(Time.time * _speed + _phase);
            Vector3 focus = _ball != null ? _ball.position : _fallbackFocus;
            Face(focus, 0.65f * sway, 0.18f * sway);
            UpdateAnimation();
            // Evaluate(0) applies the times set in UpdateAnimation without advancing them. The
            // feet and scarf are then fitted to the new pose.
            _graph.Evaluate(0f);
            PlantFeet();
            _scarf?.ApplyPose();
        }

        private bool IsVisible()
        {
            // A visible scarf counts as visible even when every body renderer is culled.
            if (_scarf != null && _scarf.IsVisible)
            {
                return true;
            }

            if (_renderers == null)
            {
                return false;
            }

            foreach (Renderer renderer in _renderers)
            {
                if (renderer != null && renderer.enabled && renderer.isVisible)
                {
                    return true;
                }
            }

            return false;
        }

        private void UpdateAnimation()
        {
            UpdatePlayableTime(_currentPlayable, _currentClip, _currentStarted, _currentLoops);
            if (_blending)
            {
                UpdatePlayableTime(_incomingPlayable, _incomingClip, _incomingStarted, _incomingLoops);
                // For example, 0.09 s into the 0.18 s blend gives t = 0.5 and equal weights on
                // both ports.
                float t = Mathf.Clamp01((Time.time - _blendStarted) / BlendDuration);
                _mixer.SetInputWeight(_currentPort, 1f - t);
                _mixer.SetInputWeight(_incomingPort, t);
                if (t >= 1f)
                {
                    FinishBlend();
                }
            }

            if (_reactionLocked)
            {
                return;
            }

            // A finished one-shot clip falls back to a base loop. A loop that has passed its
            // ambient deadline rolls a variation instead. Neither happens during a blend.
            if (!_currentLoops && !_blending && Time.time >= _clipEndsAt)
            {
                PlayBaseLoop();
            }
            else if (_currentLoops && !_blending && Time.time >= _nextAmbientAt)
            {
                PlayAmbientVariation();
            }
        }

        private void PlayAmbientVariation()
        {
            // The roll gives a 5% chance of a cheer, a 23% chance of a look-around, and 72% for
            // simply picking a fresh base loop.
            float roll = NextFloat();
            if (roll < 0.05f)
            {
                PlayClip(_animations.Cheer, false, false);
            }
            else if (roll < 0.28f)
            {
                PlayClip(_animations.LookAround, false, false);
            }
            else
            {
                PlayBaseLoop();
            }
        }

        private void PlayBaseLoop()
        {
            // Idle is chosen 52% of the time and Wait otherwise. The clip starts at a random time,
            // and the next ambient check falls between 5.5 s and 11 s later.
            AnimationClip clip = NextFloat() < 0.52f ? _animations.Idle : _animations.Wait;
            PlayClip(clip, true, true);
            _nextAmbientAt = Time.time + Mathf.Lerp(5.5f, 11f, NextFloat());
        }

        private AnimationClip ChooseNegative(ref uint state)
        {
            // Angry is chosen 58% of the time, as one of three clips, and Complain otherwise, as
            // one of two. Both draws use the caller's per-event state.
            return NextFloat(ref state) < 0.58f
                ? _animations.Angry[NextIndex(_animations.Angry.Length, ref state)]
                : _animations.Complain[NextIndex(_animations.Complain.Length, ref state)];
        }

        private void PlayContextClip(AnimationClip clip, bool loop, ref uint state)
        {
            bool animateImmediately = IsVisible();
            if (animateImmediately)
            {
                // Clip times are brought up to date first, so a blend starts from the pose the
                // spectator actually shows now.
                SynchronizePlayableTimes();
            }
            // The reaction starts at a random point within the first 18% of its clip. This keeps
            // neighbouring spectators from moving in unison.
            PlayClip(clip, loop, false, NextFloat(ref state) * 0.18f);
            // When the spectator is hidden, this makes LateUpdate pose it on its first visible
            // frame.
            _nextPoseAt = Time.time;
            if (!animateImmediately || !_graph.IsValid())
            {
                return;
            }
            if (_blending)
            {
                // The blend is moved back by 28% of its duration, which is 0.0504 s.
                // UpdateAnimation then continues from t = 0.28, so the reaction shows on this very
                // frame.
                _blendStarted = Time.time - BlendDuration * ImmediateReactionBlend;
                _mixer.SetInputWeight(_currentPort, 1f - ImmediateReactionBlend);
                _mixer.SetInputWeight(_incomingPort, ImmediateReactionBlend);
            }
            _graph.Evaluate(0f);
            PlantFeet();
            _scarf?.ApplyPose();
            // After the immediate evaluation, LateUpdate waits a full interval before posing
            // again.
            _nextPoseAt = Time.time + _poseInterval;
        }

        private void CacheFootPlanting(Animator animator)
        {
            if (animator == null)
            {
                return;
            }
            _modelRoot = animator.transform;
            // Walks up from the animator to the direct child of this object. That child is the
            // model root that PlantFeet moves.
            while (_modelRoot != transform && _modelRoot.parent != null && _modelRoot.parent != transform)
            {
                _modelRoot = _modelRoot.parent;
            }
            // When the animator sits on this object itself, planting is turned off entirely,
            // because moving the root would move the spectator.
            if (_modelRoot == transform)
            {
                _modelRoot = null;
                return;
            }
            // Non-humanoid models keep the model root, so only the renderer-bottom correction in
            // PlantFeet applies to them.
            if (!animator.isHuman)
            {
                return;
            }
            _leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
            _rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
            if (_leftFoot == null && _rightFoot == null)
            {
                return;
            }
            // Measured in the pose the model has before the first graph evaluation, relative to
            // this object's height, which PlantFeet treats as ground level.
            _footBoneToSole = LowestFootY() - transform.position.y;
            _footCenterLocal = transform.InverseTransformPoint(FootCenter());
        }

        /// <summary>
        /// Shifts the model root so the feet return to their cached horizontal centre and the sole
        /// rests at this object's height. For example, with a sole offset of 0.1, the lowest foot
        /// at y 0.35 and the object at y 0, the sole sits at 0.25 and the model moves down by 0.25.
        /// </summary>
        private void PlantFeet()
        {
            if (_modelRoot == null)
            {
                return;
            }
            float lowestFootY = LowestFootY();
            if (!float.IsPositiveInfinity(lowestFootY))
            {
                float currentSoleY = lowestFootY - _footBoneToSole;
                Vector3 requiredAnchor = transform.TransformPoint(_footCenterLocal) - FootCenter();
                requiredAnchor.y = transform.position.y - currentSoleY;
                _modelRoot.position += requiredAnchor;
            }

            // Non-skinned renderers that reach below the object's height lift the model. This step
            // only ever raises it, and only by more than 0.0001. Skinned renderers are left out of
            // the check.
            float renderedBottomY = RenderedBottomY();
            float rendererOffset = transform.position.y - renderedBottomY;
            if (!float.IsPositiveInfinity(renderedBottomY) && rendererOffset > 0.0001f)
            {
                _modelRoot.position += Vector3.up * rendererOffset;
            }
        }

        /// <summary>
        /// Callers only reach this when LowestFootY is finite, which means at least one foot bone
        /// exists.
        /// </summary>
        private Vector3 FootCenter()
        {
            if (_leftFoot == null)
            {
                return _rightFoot.position;
            }
            if (_rightFoot == null)
            {
                return _leftFoot.position;
            }
            return (_leftFoot.position + _rightFoot.position) * 0.5f;
        }

        private float LowestFootY()
        {
            // The result stays positive infinity when neither foot bone was found, and PlantFeet
            // uses that as the no-feet signal.
            float lowest = float.PositiveInfinity;
            if (_leftFoot != null)
            {
                lowest = Mathf.Min(lowest, _leftFoot.position.y);
            }
            if (_rightFoot != null)
            {
                lowest = Mathf.Min(lowest, _rightFoot.position.y);
            }
            return lowest;
        }

        private float RenderedBottomY()
        {
            float lowest = float.PositiveInfinity;
            if (_renderers == null)
            {
                return lowest;
            }
            foreach (Renderer renderer in _renderers)
            {
                if (renderer == null || !renderer.enabled || renderer is SkinnedMeshRenderer)
                {
                    continue;
                }
                lowest = Mathf.Min(lowest, renderer.bounds.min.y);
            }
            return lowest;
        }

        private void SynchronizePlayableTimes()
        {
            UpdatePlayableTime(_currentPlayable, _currentClip, _currentStarted, _currentLoops);
            if (_blending)
            {
                UpdatePlayableTime(_incomingPlayable, _incomingClip, _incomingStarted, _incomingLoops);
            }
        }

        private void PlayClip(AnimationClip clip, bool loop, bool randomStart, float normalizedOffset = 0f)
        {
            if (clip == null || !_graph.IsValid())
            {
                return;
            }

            // Any running blend is finished first, so the mixer never has more than two connected
            // inputs.
            if (_blending)
            {
                FinishBlend();
            }

            // Clip lengths are floored at 0.1 s, so a zero-length clip cannot cause a division by
            // zero or instant expiry.
            float length = Mathf.Max(0.1f, clip.length);
            float timeOffset = randomStart
                ? NextFloat() * length
                : Mathf.Clamp01(normalizedOffset) * length;
            AnimationClipPlayable playable = AnimationClipPlayable.Create(_graph, clip);
            playable.SetApplyFootIK(false);
            playable.SetApplyPlayableIK(false);
            playable.SetTime(timeOffset);
            // The first clip gets port 0. After that, the new clip takes whichever port the
            // current clip is not using.
            int port = _currentPort < 0 ? 0 : 1 - _currentPort;
            _graph.Connect(playable, 0, _mixer, port);

            if (_currentPort < 0)
            {
                _currentPlayable = playable;
                _currentClip = clip;
                _currentPort = port;
                _currentStarted = Time.time - timeOffset;
                _currentLoops = loop;
                // The very first clip plays at full weight right away. Later clips start at weight
                // 0 and fade in through UpdateAnimation.
                _mixer.SetInputWeight(port, 1f);
            }
            else
            {
                _incomingPlayable = playable;
                _incomingClip = clip;
                _incomingPort = port;
                _incomingStarted = Time.time - timeOffset;
                _incomingLoops = loop;
                _blendStarted = Time.time;
                _blending = true;
                _mixer.SetInputWeight(port, 0f);
            }

            // For example, a 2 s clip started at 0.3 s ends 1.7 s from now. Looping clips never
            // end on their own.
            _clipEndsAt = loop ? float.PositiveInfinity : Time.time + Mathf.Max(0.1f, length - timeOffset);
        }

        private void FinishBlend()
        {
            if (!_blending)
            {
                return;
            }
            // The old input is disconnected and destroyed, and the incoming clip takes over as the
            // current one at full weight.
            _mixer.SetInputWeight(_incomingPort, 1f);
            _mixer.SetInputWeight(_currentPort, 0f);
            _graph.Disconnect(_mixer, _currentPort);
            if (_currentPlayable.IsValid())
            {
                _graph.DestroyPlayable(_currentPlayable);
            }
            _currentPlayable = _incomingPlayable;
            _currentClip = _incomingClip;
            _currentPort = _incomingPort;
            _currentStarted = _incomingStarted;
            _currentLoops = _incomingLoops;
            _incomingPlayable = default;
            _incomingClip = null;
            _incomingPort = -1;
            _blending = false;
        }

        /// <summary>
        /// Looping clips wrap around, while one-shot clips hold their last frame. For example, with
        /// a 2 s clip at 5 s elapsed, a loop shows 1 s and a one-shot shows 2 s.
        /// </summary>
        private static void UpdatePlayableTime(AnimationClipPlayable playable, AnimationClip clip, float started, bool loop)
        {
            if (!playable.IsValid() || clip == null)
            {
                return;
            }
            float length = Mathf.Max(0.1f, clip.length);
            float time = Mathf.Max(0f, Time.time - started);
            playable.SetTime(loop
                ? Mathf.Repeat(time, length)
                : Mathf.Min(time, length));
        }

        private bool Supports(Team team)
        {
            // Home supporters back TeamA, and Guest supporters back TeamB. Neutral spectators
            // support neither team.
            return (_affiliation == CrowdAffiliation.Home && team == Team.TeamA) ||
                   (_affiliation == CrowdAffiliation.Guest && team == Team.TeamB);
        }

        /// <summary>
        /// Mixes the identity seed with the event seed. The same event then yields different but
        /// repeatable choices for each spectator.
        /// </summary>
        private uint ReactionState(int reactionSeed)
        {
            uint state = _identitySeed;
            unchecked
            {
                state ^= (uint)reactionSeed + 0x9E3779B9u + (state << 6) + (state >> 2);
            }
            // Zero is replaced with 1 because the shift-and-xor generator maps zero to zero
            // forever.
            return state == 0u ? 1u : state;
        }

        private static int NextIndex(int count, ref uint state)
        {
            // The Min keeps the index within count - 1.
            return Mathf.Min(count - 1, Mathf.FloorToInt(NextFloat(ref state) * count));
        }

        private float NextFloat()
        {
            return NextFloat(ref _seed);
        }

        /// <summary>
        /// Advances the state with three shift-and-xor steps. The low 24 bits are then divided by
        /// 2^24, giving a value in [0, 1). For example, 8388608 maps to 0.5.
        /// </summary>
        private static float NextFloat(ref uint state)
        {
            unchecked
            {
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
                return (state & 0x00FFFFFFu) / 16777216f;
            }
        }

        private void Face(Vector3 focus, float yawOffset, float lean)
        {
            Vector3 direction = focus - transform.position;
            // Only horizontal direction counts, so the spectator turns without pitching up or
            // down.
            direction.y = 0f;
            // A focus almost directly above or below the spectator gives no usable direction, so
            // the current rotation is kept.
            if (direction.sqrMagnitude <= 0.0001f)
            {
                return;
            }
            transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up) *
                                 Quaternion.Euler(0f, yawOffset, lean);
        }

        private void OnDestroy()
        {
            if (_graph.IsValid())
            {
                // The graph is created in Init and belongs to this component, so it is destroyed
                // here.
                _graph.Destroy();
            }
        }
    }
}
