/*
 * Holds one crowd spectator's animation and appearance settings in serialized fields, so they are
 * saved with the component instead of being read from a live CrowdSpectatorMotion. Capture copies
 * the values in from a motion object, and the internal properties hand them out read-only.
 * SetAppearance then recolours the figure with shared body and scarf materials.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    public sealed class BakedCrowdSpectator : MonoBehaviour
    {
        [SerializeField] Animator _animator;
        [SerializeField] Vector3 _fallbackFocus;
        [SerializeField] CrowdAffiliation _affiliation;
        [SerializeField] bool _casual;
        [SerializeField] uint _appearanceSeed;
        [SerializeField] bool _female;
        [SerializeField] float _phase;
        [SerializeField] float _speed;
        [SerializeField] float _poseRate;
        [SerializeField] uint _identitySeed;
        [SerializeField] float _targetHeight;
        [SerializeField] bool _frontRow;
        [SerializeField] bool _hasScarf;
        [SerializeField] float _scarfLift;
        [SerializeField] float _scarfAngle;
        [SerializeField] float _scarfHeadClearance;

        internal Animator Animator => _animator;
        internal Vector3 FallbackFocus => _fallbackFocus;
        internal CrowdAffiliation Affiliation => _affiliation;
        internal bool Casual => _casual;
        internal uint AppearanceSeed => _appearanceSeed;
        internal bool Female => _female;
        internal float Phase => _phase;
        internal float Speed => _speed;
        internal float PoseRate => _poseRate;
        internal uint IdentitySeed => _identitySeed;
        internal float TargetHeight => _targetHeight;
        internal bool FrontRow => _frontRow;
        internal bool HasScarf => _hasScarf;
        internal float ScarfLift => _scarfLift;
        internal float ScarfAngle => _scarfAngle;
        internal float ScarfHeadClearance => _scarfHeadClearance;

        /// <summary>
        /// Overwrites all sixteen fields, the animator reference included, so a second call fully
        /// replaces the earlier snapshot.
        /// </summary>
        internal void Capture(CrowdSpectatorMotion motion)
        {
            _animator = motion.Animator;
            _fallbackFocus = motion.FallbackFocus;
            _affiliation = motion.Affiliation;
            _casual = motion.Casual;
            _appearanceSeed = motion.AppearanceSeed;
            _female = motion.Female;
            _phase = motion.Phase;
            _speed = motion.Speed;
            _poseRate = motion.PoseRate;
            _identitySeed = motion.IdentitySeed;
            _targetHeight = motion.TargetHeight;
            _frontRow = motion.FrontRow;
            _hasScarf = motion.HasScarf;
            _scarfLift = motion.ScarfLift;
            _scarfAngle = motion.ScarfAngle;
            _scarfHeadClearance = motion.ScarfHeadClearance;
        }

        internal void SetAppearance(Material body, Material scarf)
        {
            // If either the animator or the body material is null, only this body pass is skipped
            // and the scarf step below still runs.
            if (_animator != null && body != null)
            {
                // Passing true also reaches inactive child renderers, so hidden parts get the body
                // material too.
                foreach (Renderer renderer in _animator.GetComponentsInChildren<Renderer>(true))
                {
                    // The scarf is skipped by its object name at any depth, so it keeps its own
                    // material.
                    if (renderer == null || renderer.transform.name == "TeamScarf") continue;
                    // The array is edited and assigned back; a renderer with three material slots
                    // gets the body material in all three.
                    Material[] materials = renderer.sharedMaterials;
                    for (int i = 0; i < materials.Length; i++) materials[i] = body;
                    renderer.sharedMaterials = materials;
                }
            }

            // Find with a plain name only looks at direct children of this object.
            Transform scarfTransform = transform.Find("TeamScarf");
            MeshRenderer scarfRenderer =
                scarfTransform != null ? scarfTransform.GetComponent<MeshRenderer>() : null;
            // When there is no scarf renderer or no scarf material, the current material stays.
            if (scarfRenderer != null && scarf != null)
                scarfRenderer.sharedMaterial = scarf;
        }
    }
}
