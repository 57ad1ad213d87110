/*
 * Holds a striped scarf above a humanoid crowd member's head with both hands, posing it by hand
 * each frame rather than simulating it. Create or BindExisting looks up the head, chest and arm
 * bones, resets each arm to its skinned bind pose and records that as its rest pose. Create also
 * adds a child renderer for a mesh from BuildMesh and enlarges the avatar's skinned bounds.
 * ApplyPose places and scales the scarf from the current shoulder, head and chest positions, then
 * calls Solve on each arm so its hand meets one end of the stripes. It overwrites arm bone
 * transforms and builds on whatever pose the bones hold when it runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TacticsFootball.Game
{
    /// <summary>Manual, animation-sensitive scarf holder. No simulated cloth or skinned mesh is added.</summary>
    internal sealed class CrowdScarf
    {
        /// <summary>
        /// Straight-arm solver for one side: it stretches the upper and lower arm by a common
        /// factor and swings both onto the line from shoulder to grip, with no bend at the elbow.
        /// </summary>
        private sealed class Arm
        {
            private readonly Transform _upper, _lower, _hand;
            private readonly float _upperLength, _lowerLength, _palmLength;
            private readonly Quaternion _palmFrame, _restUpperRotation;
            /// <summary>
            /// Every transform below the upper arm, in hierarchy order; Solve resets each to the
            /// rest values stored at the same index in the three arrays that follow.
            /// </summary>
            private readonly Transform[] _stretchBones;
            private readonly Vector3[] _restPositions;
            private readonly Quaternion[] _restRotations;
            /// <summary>
            /// True only for the lower arm and hand, whose local offsets are scaled to stretch the
            /// arm; fingers and other children keep their rest offsets.
            /// </summary>
            private readonly bool[] _stretchTranslations;
            public Vector3 Shoulder => _upper.position;
            public float PalmLength => _palmLength;
            /// <summary>
            /// Rest shoulder-to-wrist length; Solve divides by it, and Create keeps it above zero
            /// by rejecting segments shorter than 0.0001.
            /// </summary>
            public float Reach => _upperLength + _lowerLength;
            /// <summary>
            /// Runs after RestoreArmBindPose, so the lengths and every stored local position and
            /// rotation describe the bind pose rather than the animated pose of the moment.
            /// </summary>
            private Arm(Transform upper, Transform lower, Transform hand, Transform anchor)
            {
                _upper = upper; _lower = lower; _hand = hand;
                _upperLength = Vector3.Distance(upper.position, lower.position);
                _lowerLength = Vector3.Distance(lower.position, hand.position);
                // Palm taken as 18% of the forearm, e.g. a 0.25 forearm gives 0.045.
                _palmLength = _lowerLength * 0.18f;
                Vector3 localForearm = hand.InverseTransformDirection(hand.position - lower.position);
                Vector3 localAnchorForward = hand.InverseTransformDirection(anchor.forward);
                _palmFrame = Quaternion.LookRotation(localForearm, localAnchorForward);
                _restUpperRotation = upper.localRotation;

                var bones = new List<Transform>();
                foreach (var bone in upper.GetComponentsInChildren<Transform>(true))
                    if (bone != upper) bones.Add(bone);
                _stretchBones = bones.ToArray();
                _restPositions = new Vector3[_stretchBones.Length];
                _restRotations = new Quaternion[_stretchBones.Length];
                _stretchTranslations = new bool[_stretchBones.Length];
                for (var i = 0; i < _stretchBones.Length; i++)
                {
                    _restPositions[i] = _stretchBones[i].localPosition;
                    _restRotations[i] = _stretchBones[i].localRotation;
                    _stretchTranslations[i] = _stretchBones[i] == lower || _stretchBones[i] == hand;
                }
            }
            /// <summary>
            /// Returns null when any of the three bones is missing or either segment is shorter
            /// than 0.0001. The bind pose is restored before construction, so the recorded rest
            /// pose is the mesh's bind pose.
            /// </summary>
            public static Arm Create(Animator animator, Transform anchor, HumanBodyBones upperId, HumanBodyBones lowerId, HumanBodyBones handId)
            {
                var upper = animator.GetBoneTransform(upperId);
                var lower = animator.GetBoneTransform(lowerId);
                var hand = animator.GetBoneTransform(handId);
                if (upper == null || lower == null || hand == null || Vector3.Distance(upper.position, lower.position) < 0.0001f
                                                                    || Vector3.Distance(lower.position, hand.position) < 0.0001f)
                    return null;
                RestoreArmBindPose(animator, upper);
                return new Arm(upper, lower, hand, anchor);
            }

            /// <summary>
            /// Rebuilds the arm chain's bind pose from the skinned meshes' bind-pose matrices: each
            /// maps mesh space into a bone's space, so the parent's matrix times the inverse of the
            /// child's gives the child relative to its parent. When several renderers list the same
            /// bone, the last one read wins.
            /// </summary>
            private static void RestoreArmBindPose(Animator animator, Transform upper)
            {
                var poses = new Dictionary<Transform, Matrix4x4>();
                foreach (var renderer in animator.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    var bones = renderer.bones;
                    var bindPoses = renderer.sharedMesh.bindposes;
                    for (var i = 0; i < bones.Length && i < bindPoses.Length; i++)
                        if (bones[i] != null) poses[bones[i]] = bindPoses[i];
                }
                foreach (var bone in upper.GetComponentsInChildren<Transform>(true))
                {
                    // Bones without a parent, or without a bind pose for themselves or their
                    // parent, keep their current local transform.
                    if (bone.parent == null || !poses.TryGetValue(bone, out var local) || !poses.TryGetValue(bone.parent, out var parent))
                        continue;
                    var bind = parent * local.inverse;
                    // The upper arm keeps its local position so the shoulder stays where the rig
                    // has it; only its rotation is reset. Scale in the matrices is ignored.
                    if (bone != upper) bone.localPosition = bind.GetColumn(3);
                    bone.localRotation = bind.rotation;
                }
            }
            /// <summary>
            /// Reaches the grip in three steps: reset to rest, stretch, aim. The wrist is pulled
            /// back from the grip by the palm length, and the stretch factor is shoulder-to-wrist
            /// distance over Reach: a grip 1.0 away with a 0.05 palm and a Reach of 0.5 gives 0.95
            /// / 0.5 = 1.9, so the lower arm and hand offsets are scaled by 1.9.
            /// </summary>
            public void Solve(Vector3 grip)
            {
                var upperDirection = (grip - Shoulder).normalized;
                var wrist = grip - upperDirection * PalmLength;
                var reach = Vector3.Distance(Shoulder, wrist) / Reach;
                // Resetting first makes each call independent of the last; without it the scaling
                // and rotations would pile up frame after frame.
                _upper.localRotation = _restUpperRotation;
                for (var i = 0; i < _stretchBones.Length; i++)
                {
                    _stretchBones[i].localPosition = _restPositions[i] * (_stretchTranslations[i] ? reach : 1f);
                    _stretchBones[i].localRotation = _restRotations[i];
                }
                // Order matters: rotating the upper arm moves the elbow, so the forearm's
                // direction is measured only afterwards. Both segments end along the same
                // direction, giving a straight arm.
                _upper.rotation = Quaternion.FromToRotation(_lower.position - Shoulder, upperDirection) * _upper.rotation;
                _lower.rotation = Quaternion.FromToRotation(_hand.position - _lower.position, upperDirection) * _lower.rotation;
            }
        }
        private readonly Transform _anchor, _head, _chest, _scarf;
        /// <summary>
        /// Anchor's forward captured in chest space, so ApplyPose can follow the chest's current
        /// facing.
        /// </summary>
        private readonly Vector3 _chestForward;
        private readonly Vector3 _pitchOffset;
        private readonly MeshRenderer _renderer;
        private readonly Arm _left, _right;
        /// <summary>
        /// _lift is already a distance; _headClearance is headTop minus the head bone's height;
        /// _angle is a roll in degrees about the scarf's facing axis.
        /// </summary>
        private readonly float _height, _lift, _headClearance, _angle;

        /// <summary>
        /// True only while some camera renders the scarf's own renderer.
        /// </summary>
        public bool IsVisible => _renderer != null && _renderer.isVisible;

        public void SetMaterial(Material material)
        {
            if (_renderer != null && material != null) _renderer.sharedMaterial = material;
        }

        private CrowdScarf(Transform anchor, Transform head, Transform chest, Transform scarf, MeshRenderer renderer, Arm left, Arm right,
                           float height, float lift, float angle, float headClearance, Vector3 pitchCenter)
        {
            _anchor = anchor; _head = head; _chest = chest;
            _chestForward = chest.InverseTransformDirection(anchor.forward);
            // Level offset towards the pitch, constant across the whole width of the scarf.
            var toPitch = Vector3.ProjectOnPlane(pitchCenter - anchor.position, Vector3.up).normalized;
            // 3.5% of height toward the pitch in the horizontal plane, e.g. 0.063 for height 1.8;
            // if the pitch centre lies straight above or below the anchor, the normalized
            // direction and so the offset are zero.
            _pitchOffset = toPitch * (height * 0.035f);
            _scarf = scarf; _renderer = renderer; _left = left; _right = right; _height = height;
            // Mathf.Lerp clamps lift to 0..1, so the extra raise is 1.8% to 3.8% of height.
            _lift = Mathf.Lerp(0.018f, 0.038f, lift) * height;
            _headClearance = headClearance; _angle = angle;
        }

        /// <summary>
        /// Returns null, creating nothing, for a missing or non-human avatar, a missing mesh or
        /// material, or a missing head, chest or arm. Bind poses of an arm that was found may
        /// already have been restored by then. The chest falls back from upper chest to chest to
        /// spine.
        /// </summary>
        public static CrowdScarf Create(Animator animator, Transform anchor, Mesh mesh, Material material,
                                        float height, float lift, float angle, float headTop, Vector3 pitchCenter)
        {
            if (animator == null || animator.avatar == null || !animator.avatar.isValid || !animator.isHuman
                || mesh == null || material == null) return null;
            var head = animator.GetBoneTransform(HumanBodyBones.Head);
            var chest = animator.GetBoneTransform(HumanBodyBones.UpperChest)
                        ?? animator.GetBoneTransform(HumanBodyBones.Chest)
                        ?? animator.GetBoneTransform(HumanBodyBones.Spine);
            var left = Arm.Create(animator, anchor, HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand);
            var right = Arm.Create(animator, anchor, HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand);
            if (head == null || chest == null || left == null || right == null) return null;

            // Measured once here; BindExisting receives this value from its caller instead.
            var headClearance = headTop - head.position.y;
            // Expected centre of the raised scarf: the head top plus 20% of height.
            var loopCenter = head.position + anchor.up * (headClearance + height * 0.20f);
            // Grow the bounds of every skinned renderer of the avatar so the raised scarf loop is never culled with them.
            foreach (var skinned in animator.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                var bounds = skinned.localBounds;
                var rootBone = skinned.rootBone != null ? skinned.rootBone : skinned.transform;
                // Four corners, 0.65 height to each side and 0.35 height to front and back of that
                // centre, are turned into root-bone space and added, e.g. 1.17 and 0.63 for height
                // 1.8.
                for (var side = -1; side <= 1; side += 2)
                    for (var push = -1; push <= 1; push += 2)
                        bounds.Encapsulate(rootBone.InverseTransformPoint(loopCenter + anchor.right * (side * height * 0.65f)
                                                                               + anchor.forward * (push * height * 0.35f)));
                skinned.localBounds = bounds;
            }

            // BindExisting finds the scarf again by this name.
            var child = new GameObject("TeamScarf");
            child.transform.SetParent(anchor, false);
            child.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = child.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            return new CrowdScarf(anchor, head, chest, child.transform, renderer, left, right, height, lift, angle, headClearance,
                                  pitchCenter);
        }

        /// <summary>Rebinds to a scarf child that was created earlier under the anchor.</summary>
        public static CrowdScarf BindExisting(Animator animator, Transform anchor, float height, float lift, float angle,
                                               float headClearance, Vector3 pitchCenter)
        {
            if (animator == null || anchor == null) return null;
            // Searches only direct children of the anchor; unlike Create it leaves skinned bounds
            // and the scarf's material as they are.
            var child = anchor.Find("TeamScarf");
            var renderer = child != null ? child.GetComponent<MeshRenderer>() : null;
            var head = animator.GetBoneTransform(HumanBodyBones.Head);
            var chest = animator.GetBoneTransform(HumanBodyBones.UpperChest)
                        ?? animator.GetBoneTransform(HumanBodyBones.Chest)
                        ?? animator.GetBoneTransform(HumanBodyBones.Spine);
            var left = Arm.Create(animator, anchor, HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand);
            var right = Arm.Create(animator, anchor, HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand);
            return child == null || renderer == null || head == null || chest == null || left == null || right == null ? null
                : new CrowdScarf(anchor, head, chest, child, renderer, left, right, height, lift, angle, headClearance, pitchCenter);
        }
        /// <summary>
        /// Rebuilds position, rotation and scale from scratch on every call. Length is the larger
        /// of 0.6 height and shoulder width plus 0.6 of the shorter arm's reach: height 1.8,
        /// shoulders 0.35 apart and reach 0.55 give max(1.08, 0.68) = 1.08.
        /// </summary>
        public void ApplyPose()
        {
            var up = _anchor.up;
            var forward = Vector3.ProjectOnPlane(_chest.TransformDirection(_chestForward), up).normalized;
            var reach = Mathf.Min(_left.Reach, _right.Reach);
            var shoulders = (_left.Shoulder + _right.Shoulder) * 0.5f;
            var length = Mathf.Max(_height * 0.6f, Vector3.Distance(_left.Shoulder, _right.Shoulder) + reach * 0.6f);
            var side = Vector3.ProjectOnPlane(_right.Shoulder - _left.Shoulder, up).normalized;
            if (side.sqrMagnitude < 0.001f) return; // no horizontal argument for which way mirrored in-row avatars face

            // Cross(side, up) is horizontal and perpendicular to the shoulder line, so the scarf's
            // x axis runs along the shoulders before the _angle roll about its facing axis.
            var scarfRotation = Quaternion.LookRotation(Vector3.Cross(side, up), up) * Quaternion.Euler(0, 0, _angle);
            var across = scarfRotation * Vector3.right;
            // Start point between the shoulders, pushed 10% of reach toward the chest's facing.
            var notch = shoulders + forward * (reach * 0.10f);
            var thickness = _height * 0.065f;
            var scarfPoint = notch;
            // Head bone height above the notch plus the stored clearance gives the head top
            // relative to the notch.
            var headClear = Vector3.Dot(_head.position - notch, up) + _headClearance;
            // Zero when the scarf is level and growing with the roll: at 30 degrees and length
            // 1.08, 0.5 × 1.08 / 1.52 ≈ 0.36 of extra raise.
            var profile = Mathf.Abs(Vector3.Dot(across, up)) * length / 1.52f;
            scarfPoint += up * (headClear + thickness * 0.5f + profile + _lift);
            // Grips sit at the two ends of the stripe block, half the length each way along the
            // scarf's x axis, measured from the point before the pitch offset is added.
            var leftGripOffset = -across * (length * 0.5f);
            var rightGripOffset = -leftGripOffset;
            _scarf.SetPositionAndRotation(scarfPoint + _pitchOffset, scarfRotation);
            // The stripes span 1.0 on x (-0.5 to 0.5, fringes beyond), so scaling x by length
            // makes their width match it.
            _scarf.localScale = new Vector3(length, thickness, _height * 0.009f);
            _left.Solve(scarfPoint + leftGripOffset);
            _right.Solve(scarfPoint + rightGripOffset);
        }

        /// <summary>
        /// Builds a unit scarf from separate boxes: 12 alternating stripes filling -0.5..0.5 on
        /// each axis, and four fringe boxes at each end, 0.05 wide and 0.17 tall, starting at y =
        /// -0.46, -0.21, 0.04 and 0.29. Colour comes only from UV, u 0.25 for colour 0 and 0.75 for
        /// colour 1, so the material's texture decides both colours. Every quad has its own four
        /// vertices, 98 quads in all, so RecalculateNormals gives flat faces.
        /// </summary>
        public static Mesh BuildMesh()
        {
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();

            void AddBox(Vector3 min, Vector3 max, int color, bool capLeft, bool capRight)
            {
                var p000 = new Vector3(min.x, min.y, min.z);
                var p100 = new Vector3(max.x, min.y, min.z);
                var p110 = new Vector3(max.x, max.y, min.z);
                var p010 = new Vector3(min.x, max.y, min.z);
                var p001 = new Vector3(min.x, min.y, max.z);
                var p101 = new Vector3(max.x, min.y, max.z);
                var p111 = new Vector3(max.x, max.y, max.z);
                var p011 = new Vector3(min.x, max.y, max.z);
                Quad(p000, p010, p110, p100, color);
                Quad(p001, p101, p111, p011, color);
                Quad(p010, p011, p111, p110, color);
                Quad(p000, p100, p101, p001, color);
                // Caps only on the outer ends; faces where neighbouring stripes touch are left
                // out.
                if (capLeft) Quad(p000, p001, p011, p010, color);
                if (capRight) Quad(p100, p110, p111, p101, color);
            }

            void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, int color)
            {
                var start = vertices.Count;
                vertices.Add(a); vertices.Add(b); vertices.Add(c); vertices.Add(d);
                var uv = new Vector2(color == 0 ? 0.25f : 0.75f, 0.5f);
                for (var i = 0; i < 4; i++) uvs.Add(uv);
                triangles.Add(start); triangles.Add(start + 1); triangles.Add(start + 2);
                triangles.Add(start); triangles.Add(start + 2); triangles.Add(start + 3);
            }

            const int stripes = 12;
            for (var i = 0; i < stripes; i++)
            {
                // Stripe i spans 1/12 in x, e.g. stripe 0 from -0.5 to about -0.417.
                var u0 = -0.5f + i / (float)stripes;
                var u1 = -0.5f + (i + 1) / (float)stripes;
                AddBox(new Vector3(u0, -0.5f, -0.5f), new Vector3(u1, 0.5f, 0.5f), i % 2, i == 0, i == stripes - 1);
            }
            for (var side = 0; side < 2; side++)
            {
                // Left fringes span -0.55..-0.5 and right ones 0.5..0.55, just past the stripes.
                var x = side == 0 ? -0.55f : 0.5f;
                for (var stack = 0; stack < 4; stack++)
                {
                    var y = -0.46f + stack * 0.25f;
                    AddBox(new Vector3(x, y, -0.3f), new Vector3(x + 0.05f, y + 0.17f, 0.3f),
                           stack % 2, true, true);
                }
            }

            var mesh = new Mesh { name = "CrowdScarf_StripesAndFringes" };
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
