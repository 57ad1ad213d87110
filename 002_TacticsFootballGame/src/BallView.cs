/*
 * Renders and moves the match ball. At start it builds a rounded truncated-icosahedron mesh with
 * two material slots, a comet trail, a flame particle system and a kinematic Rigidbody. After that
 * the ball either sticks to a PlayerView, placed each LateUpdate, or runs a coroutine that scripts
 * a pass, shot, lob, ricochet, header or goalkeeper move and reports through callbacks. Every
 * public Animate method clears the follow state, calls EnsureVisible (which also puts the body
 * back to kinematic) and sets IsAnimating through its coroutine. Goal flights sample a position
 * function, find the goal-line crossing by bisection and then hand the ball to the physics engine
 * until it settles. The static lane bounds are shared by all instances and clamp curves and
 * physics recovery.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TacticsFootball.Core;
using UnityEngine;
using UnityEngine.Rendering;

namespace TacticsFootball.Game
{
    public sealed class BallView : MonoBehaviour
    {
        /// <summary>
        /// BallScale is applied as a uniform local scale to a mesh of radius 0.5, so the world
        /// radius is 0.16. That is VisualRadius and also BallHeight, so adding BallHeight to a
        /// ground point rests the ball's centre one radius above it.
        /// </summary>
        private const float BallScale = 0.32f;
        private const float BallHeight = 0.16f;
        public const float VisualRadius = 0.5f * BallScale;
        /// <summary>
        /// Distance ahead of the follow target's forward axis at which FeetOf places the ball.
        /// </summary>
        private const float OwnerOffset = 0.52f;
        /// <summary>
        /// Peak height of a pass lob in GlideRoutine, multiplied by lobArcScale. Lob shots and lob
        /// catches use the taller ShotLobArcHeight instead.
        /// </summary>
        private const float LobArcHeight = 2f;
        private const float ShotLobArcHeight = 3.6f;
        /// <summary>
        /// Public so callers can time other actions against these fixed coroutine lengths;
        /// EliteVolleyPopRoutine and GoalkeeperPuntDropRoutine run for exactly these durations.
        /// </summary>
        public const float EliteVolleyPrepDuration = 0.68f;
        public const float GoalkeeperPuntDropDuration = 0.64f;
        /// <summary>
        /// Fraction of a woodwork shot's flight at which the ball reaches the impact point.
        /// EvaluateGoalWoodworkPosition switches from the curved approach to the rebound path at
        /// this value, and GoalFlightRoutine fires the woodwork callback once here.
        /// </summary>
        internal const float GoalWoodworkImpactT = 0.78f;
        public const float GoalWoodworkTargetDepth = 0.36f;
        /// <summary>
        /// Handover depth for woodwork goals. Because it exceeds the 0.16 radius used for the
        /// crossing test, the scripted flight keeps running past the goal line until the ball is
        /// 0.35 beyond it, and only then switches to physics.
        /// </summary>
        public const float GoalWoodworkPhysicsDepth = 0.35f;
        public const float GoalWoodworkCenterPull = 0.65f;
        /// <summary>
        /// At handover, the last flight velocity is scaled by this fraction and capped at
        /// GoalWoodworkMaxPhysicsSpeed. Example: a flight speed of 20 becomes 7.6, which is clamped
        /// to 5.
        /// </summary>
        public const float GoalWoodworkPaceRetained = 0.38f;
        public const float GoalWoodworkSpinRetained = 0.55f;
        public const float GoalWoodworkMaxPhysicsSpeed = 5f;
        /// <summary>
        /// Applied on every physics collision with a net guard or net floor collider. Example: an
        /// incoming speed of 10 drops to 1.8, and spin keeps 35 percent.
        /// </summary>
        public const float NetImpactPaceRetained = 0.18f;
        public const float NetImpactSpinRetained = 0.35f;
        /// <summary>
        /// How far the visual-only net drop nudges the ball back toward the pitch centre along x.
        /// </summary>
        private const float NetDropPushback = 0.14f;
        /// <summary>
        /// Margins added to the lane bounds to form the wider box in which a physics-driven ball
        /// may move before RecoverEscapedPhysicsBall pulls it back. The goal-depth margin applies
        /// along x, the touchline margin along z.
        /// </summary>
        private const float GoalPhysicsDepthAllowance = 1.5f;
        private const float GoalPhysicsTouchlineAllowance = 0.35f;
        /// <summary>
        /// Follow state. A non-null _followTarget makes LateUpdate glue the ball to a player, and
        /// the three flags choose which anchor is used. Every Animate and placement method resets
        /// all five fields.
        /// </summary>
        private Transform _followTarget;
        private PlayerView _followOwner;
        private bool _juggling;
        private bool _heldByGoalkeeper;
        private bool _controlledUnderFoot;
        private TrailRenderer _trail;
        private ParticleSystem _shotFlames;
        private Material _passTrailMaterial;
        private Material _fireTrailMaterial;
        private Texture2D _fireTexture;
        private Renderer _ballRenderer;
        /// <summary>
        /// Spin style applied by RotateForTravel. The side bias adds a turn about the vertical
        /// axis, and the roll scale multiplies the forward roll; a negative roll scale reverses it.
        /// </summary>
        private float _spinSideBias;
        private float _spinRollScale = 1f;
        private Rigidbody _body;
        private SphereCollider _collider;
        /// <summary>
        /// Last flight velocity and spin, both per second, recorded by RotateForTravel.
        /// HandoverGoalToPhysics seeds the Rigidbody from these.
        /// </summary>
        private Vector3 _lastFlightVelocity;
        private Vector3 _lastFlightSpin;
        /// <summary>
        /// Velocity stored in FixedUpdate before each physics step, so OnCollisionEnter can read
        /// the pace the ball had before the contact changed it.
        /// </summary>
        private Vector3 _physicsVelocityBeforeStep;
        /// <summary>
        /// Last in-bounds ground position of the physics ball, at BallHeight;
        /// RecoverEscapedPhysicsBall teleports the ball back here.
        /// </summary>
        private Vector3 _lastSafePhysicsPosition;
        /// <summary>
        /// Null whenever no replay is being captured. CaptureReplayPose does nothing while it is
        /// null.
        /// </summary>
        private List<ReplayBallPose> _replayCapture;
        private float _replayCaptureStartTime;
        /// <summary>
        /// Default retention for goal flights without woodwork: the ball keeps its full flight pace
        /// and spin when physics takes over.
        /// </summary>
        private const float NetCatchPaceRetained = 1f;
        private const float NetCatchSpinRetained = 1f;
        /// <summary>
        /// One physics material shared by every ball, created lazily on first use.
        /// </summary>
        private static PhysicsMaterial _ballPhysics;
        /// <summary>
        /// Infinite defaults leave every Clamp against these bounds with no effect until
        /// SetPitchLaneBounds is called.
        /// </summary>
        private static float _laneMinX = float.NegativeInfinity;
        private static float _laneMaxX = float.PositiveInfinity;
        private static float _laneMinZ = float.NegativeInfinity;
        private static float _laneMaxZ = float.PositiveInfinity;
        private static float _physicsMinX = float.NegativeInfinity;
        private static float _physicsMaxX = float.PositiveInfinity;
        private static float _physicsMinZ = float.NegativeInfinity;
        private static float _physicsMaxZ = float.PositiveInfinity;

        /// <summary>
        /// Static, so one call sets the bounds for every ball. The physics box is the lane box
        /// widened by 1.5 along x and 0.35 along z; for example, lane x from -50 to 50 gives
        /// physics x from -51.5 to 51.5.
        /// </summary>
        public static void SetPitchLaneBounds(float minX, float maxX, float minZ, float maxZ)
        {
            _laneMinX = minX;
            _laneMaxX = maxX;
            _laneMinZ = minZ;
            _laneMaxZ = maxZ;
            _physicsMinX = minX - GoalPhysicsDepthAllowance;
            _physicsMaxX = maxX + GoalPhysicsDepthAllowance;
            _physicsMinZ = minZ - GoalPhysicsTouchlineAllowance;
            _physicsMaxZ = maxZ + GoalPhysicsTouchlineAllowance;
        }

        /// <summary>
        /// Selects trail material, width, lifetime and gradient in ConfigureTrail; only Shot also
        /// plays the flame particles.
        /// </summary>
        private enum TrailStyle
        {
            Pass,
            Shot
        }

        /// <summary>
        /// Set by each flight coroutine. While true, LateUpdate does not pull the ball back to its
        /// follow target.
        /// </summary>
        public bool IsAnimating { get; private set; }
        /// <summary>
        /// Arguments are the contact point, the incoming velocity, and the seconds since replay
        /// capture began, or -1 when no capture is running.
        /// </summary>
        public event Action<Vector3, Vector3, float> NetImpact;

        /// <summary>
        /// The order matters. BuildRoundedBall adds the MeshRenderer if it is missing, so the
        /// renderer lookup must come after it. BuildCometTrail must run before anything calls
        /// SetTrailActive.
        /// </summary>
        public void Init()
        {
            transform.localScale = new Vector3(BallScale, BallScale, BallScale);
            BuildRoundedBall();
            _ballRenderer = GetComponent<Renderer>();
            BuildCometTrail();
            BuildPhysicsBody();
        }

        /// <summary>
        /// The body starts kinematic with its collider disabled. Only HandoverGoalToPhysics turns
        /// them on, and StopPhysics turns them off again.
        /// </summary>
        private void BuildPhysicsBody()
        {
            _collider = gameObject.GetComponent<SphereCollider>();
            if (_collider == null) _collider = gameObject.AddComponent<SphereCollider>();
            // Local radius 0.5 matches the mesh radius, so after the 0.32 scale the collider has
            // the same 0.16 world radius as the visible ball.
            _collider.radius = 0.5f;
            _collider.sharedMaterial = BallPhysicsMaterial();
            _collider.enabled = false;

            _body = gameObject.GetComponent<Rigidbody>();
            if (_body == null) _body = gameObject.AddComponent<Rigidbody>();
            _body.mass = 0.43f;
            _body.linearDamping = 0.12f;
            _body.angularDamping = 0.28f;
            // Continuous dynamic detection keeps a fast ball from passing through thin net
            // colliders between physics steps.
            _body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            _body.interpolation = RigidbodyInterpolation.Interpolate;
            _body.isKinematic = true;
        }

        private static PhysicsMaterial BallPhysicsMaterial()
        {
            if (_ballPhysics != null) return _ballPhysics;
            // With the Multiply bounce combine, the ball's bounciness of 0.45 is multiplied by the
            // other surface's bounciness, so a surface with zero bounciness gives no bounce at
            // all.
            _ballPhysics = new PhysicsMaterial("MatchBall")
            {
                bounciness = 0.45f,
                dynamicFriction = 0.42f,
                staticFriction = 0.46f,
                bounceCombine = PhysicsMaterialCombine.Multiply,
                frictionCombine = PhysicsMaterialCombine.Average
            };
            return _ballPhysics;
        }

        private void BuildRoundedBall()
        {
            BuildRoundedBall(gameObject);
        }

        /// <summary>
        /// Builds a truncated icosahedron. Each of the 20 icosahedron faces becomes a hexagon, and
        /// each of the 12 vertices becomes a pentagon. Every polygon is fanned to its centre,
        /// subdivided twice and pushed onto a sphere of radius 0.5. Hexagons go to submesh 0 with
        /// the ivory material, pentagons to submesh 1 with the dark one. Vertices are not shared:
        /// 20×6×16×3 + 12×5×16×3 = 8640 vertices, which is below the 16-bit index limit.
        /// </summary>
        internal static void BuildRoundedBall(GameObject target)
        {
            // phi is the golden ratio. The cyclic permutations of (±1, ±phi, 0) are the 12
            // vertices of a regular icosahedron.
            var phi = (1f + Mathf.Sqrt(5f)) * 0.5f;
            var vertices = new[]
            {
                new Vector3(-1, phi, 0), new Vector3(1, phi, 0), new Vector3(-1, -phi, 0), new Vector3(1, -phi, 0),
                new Vector3(0, -1, phi), new Vector3(0, 1, phi), new Vector3(0, -1, -phi), new Vector3(0, 1, -phi),
                new Vector3(phi, 0, -1), new Vector3(phi, 0, 1), new Vector3(-phi, 0, -1), new Vector3(-phi, 0, 1)
            };
            // Normalising puts every vertex on the unit sphere, so each edge can be cut at thirds
            // evenly.
            for (var i = 0; i < vertices.Length; i++) vertices[i] = vertices[i].normalized;
            var faces = new[,]
            {
                {0,11,5},{0,5,1},{0,1,7},{0,7,10},{0,10,11},
                {1,5,9},{5,11,4},{11,10,2},{10,7,6},{7,1,8},
                {3,9,4},{3,4,2},{3,2,6},{3,6,8},{3,8,9},
                {4,9,5},{2,4,11},{6,2,10},{8,6,7},{9,8,1}
            };
            var meshVertices = new List<Vector3>(300);
            var meshNormals = new List<Vector3>(300);
            var hexagons = new List<int>(360);
            var pentagons = new List<int>(180);
            // Adjacency is gathered from the face edges. Each icosahedron vertex ends up with five
            // neighbours, which supply the five corners of its pentagon.
            var neighbours = new HashSet<int>[vertices.Length];
            for (var i = 0; i < neighbours.Length; i++) neighbours[i] = new HashSet<int>();
            for (var f = 0; f < faces.GetLength(0); f++)
            {
                var a = faces[f, 0]; var b = faces[f, 1]; var c = faces[f, 2];
                neighbours[a].Add(b); neighbours[a].Add(c);
                neighbours[b].Add(a); neighbours[b].Add(c);
                neighbours[c].Add(a); neighbours[c].Add(b);
                // Cutting each edge of a face at one third from both ends gives the six hexagon
                // corners. They are listed in order around the face, so no sorting is needed here.
                AddRoundedPolygon(meshVertices, meshNormals, hexagons, new[]
                {
                    TruncatedVertex(vertices, a, b), TruncatedVertex(vertices, b, a),
                    TruncatedVertex(vertices, b, c), TruncatedVertex(vertices, c, b),
                    TruncatedVertex(vertices, c, a), TruncatedVertex(vertices, a, c)
                });
            }
            // A HashSet gives the neighbours in no particular order, so each pentagon's corners
            // are sorted by angle around the vertex before the polygon is built.
            for (var pentagon = 0; pentagon < vertices.Length; pentagon++)
            {
                var apex = vertices[pentagon];
                // axisA is a tangent direction at the apex. Crossing with up would degenerate near
                // the poles, so apexes with |y| ≥ 0.9 use right instead.
                var axisA = Vector3.Cross(apex, Mathf.Abs(apex.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                var axisB = Vector3.Cross(apex, axisA);
                var ordered = new List<(float angle, Vector3 point)>(5);
                foreach (var neighbour in neighbours[pentagon])
                {
                    var point = TruncatedVertex(vertices, pentagon, neighbour);
                    // Each corner is projected into the apex's tangent plane, and Atan2 against
                    // the tangent axes gives its angle around the apex for the sort.
                    var tangential = (point - apex * Vector3.Dot(point, apex)).normalized;
                    var angle = Mathf.Atan2(Vector3.Dot(tangential, axisB), Vector3.Dot(tangential, axisA));
                    ordered.Add((angle, point));
                }
                ordered.Sort((left, right) => left.angle.CompareTo(right.angle));
                var polygon = new Vector3[ordered.Count];
                for (var i = 0; i < ordered.Count; i++) polygon[i] = ordered[i].point;
                AddRoundedPolygon(meshVertices, meshNormals, pentagons, polygon);
            }
            // Two submeshes let the two patch colours use separate materials through
            // sharedMaterials.
            var mesh = new Mesh { name = "RoundedSoccerBall" };
            mesh.SetVertices(meshVertices);
            mesh.SetNormals(meshNormals);
            mesh.subMeshCount = 2;
            mesh.SetTriangles(hexagons, 0);
            mesh.SetTriangles(pentagons, 1);
            mesh.RecalculateBounds();
            // Reuses an existing MeshFilter or MeshRenderer on the target, so calling this again
            // on the same object replaces the mesh and materials without adding duplicate
            // components.
            var filter = target.GetComponent<MeshFilter>();
            if (filter == null) filter = target.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;
            var meshRenderer = target.GetComponent<MeshRenderer>();
            if (meshRenderer == null) meshRenderer = target.AddComponent<MeshRenderer>();
            var ivory = MaterialFactory.Lit(new Color(0.91f, 0.92f, 0.9f));
            var dark = MaterialFactory.Lit(new Color(0.018f, 0.02f, 0.022f));
            SetBallMaterialSurface(ivory, 0.18f);
            SetBallMaterialSurface(dark, 0.12f);
            meshRenderer.sharedMaterials = new[] { ivory, dark };
            meshRenderer.shadowCastingMode = ShadowCastingMode.On;
            meshRenderer.receiveShadows = true;
        }

        /// <summary>
        /// Returns the point one third of the way from `from` toward `to`, rescaled to radius 0.5.
        /// Swapping the arguments gives the other third-point of the same edge, near `to`.
        /// </summary>
        private static Vector3 TruncatedVertex(Vector3[] vertices, int from, int to)
        {
            return ((vertices[from] * 2f + vertices[to]) / 3f).normalized * 0.5f;
        }

        /// <summary>
        /// Fans the polygon around its average point. If the cross product of the first two edges
        /// points inward, meaning its dot with the centre is negative, the corner array is reversed
        /// in place so every triangle winds outward. The centre is then pushed onto the sphere.
        /// </summary>
        private static void AddRoundedPolygon(List<Vector3> vertices, List<Vector3> normals, List<int> triangles, Vector3[] polygon)
        {
            var center = Vector3.zero; foreach (var value in polygon) center += value; center /= polygon.Length;
            if (Vector3.Dot(Vector3.Cross(polygon[1] - polygon[0], polygon[2] - polygon[0]), center) < 0f) Array.Reverse(polygon);
            center = center.normalized * 0.5f;
            for (var index = 0; index < polygon.Length; index++)
                AddRoundedTriangle(vertices, normals, triangles, center, polygon[index], polygon[(index + 1) % polygon.Length], 2);
        }

        /// <summary>
        /// Recursive four-way split: each level replaces one triangle with four, using midpoints
        /// projected onto the sphere. Depth 2 gives 16 triangles per fan triangle. At the leaves
        /// the vertices are projected again and the normals point straight out from the centre, so
        /// shading is smooth across the patches.
        /// </summary>
        private static void AddRoundedTriangle(List<Vector3> vertices, List<Vector3> normals, List<int> triangles,
            Vector3 a, Vector3 b, Vector3 c, int depth)
        {
            if (depth > 0)
            {
                var ab = ProjectToBall((a + b) * 0.5f);
                var bc = ProjectToBall((b + c) * 0.5f);
                var ca = ProjectToBall((c + a) * 0.5f);
                AddRoundedTriangle(vertices, normals, triangles, a, ab, ca, depth - 1);
                AddRoundedTriangle(vertices, normals, triangles, ab, b, bc, depth - 1);
                AddRoundedTriangle(vertices, normals, triangles, ca, bc, c, depth - 1);
                AddRoundedTriangle(vertices, normals, triangles, ab, bc, ca, depth - 1);
                return;
            }
            a = ProjectToBall(a); b = ProjectToBall(b); c = ProjectToBall(c);
            var base0 = vertices.Count;
            vertices.Add(a); vertices.Add(b); vertices.Add(c);
            normals.Add(a.normalized); normals.Add(b.normalized); normals.Add(c.normalized);
            triangles.Add(base0); triangles.Add(base0 + 1); triangles.Add(base0 + 2);
        }

        private static Vector3 ProjectToBall(Vector3 point)
        {
            return point.normalized * 0.5f;
        }

        /// <summary>
        /// Sets whichever smoothness property the shader exposes and zeroes metallic, so both
        /// common lit shader property names are covered.
        /// </summary>
        private static void SetBallMaterialSurface(Material material, float smoothness)
        {
            if (material.HasProperty("_Smoothness")) material.SetFloat("_Smoothness", smoothness);
            if (material.HasProperty("_Glossiness")) material.SetFloat("_Glossiness", smoothness);
            if (material.HasProperty("_Metallic")) material.SetFloat("_Metallic", 0f);
        }

        /// <summary>
        /// The trail starts not emitting. The textures are set to Clamp only when the Resources
        /// load succeeds. BuildShotFlames must run after _fireTrailMaterial exists, because it
        /// assigns that material to the particle renderer.
        /// </summary>
        private void BuildCometTrail()
        {
            _trail = gameObject.AddComponent<TrailRenderer>();
            _trail.emitting = false;
            _trail.time = 0.35f;
            _trail.minVertexDistance = 0.08f;
            _trail.startWidth = 0.3f;
            _trail.endWidth = 0.02f;
            _trail.numCapVertices = 4;
            _trail.shadowCastingMode = ShadowCastingMode.Off;
            _trail.receiveShadows = false;
            var passMask = Resources.Load<Texture2D>("Textures/VFX/PassLightning");
            _fireTexture = Resources.Load<Texture2D>("Textures/VFX/FireballFlame");
            _passTrailMaterial = MaterialFactory.TexturedAdditive(passMask, Color.white);
            _fireTrailMaterial = MaterialFactory.TexturedAdditive(_fireTexture, Color.white);
            if (passMask != null) passMask.wrapMode = TextureWrapMode.Clamp;
            if (_fireTexture != null) _fireTexture.wrapMode = TextureWrapMode.Clamp;
            _trail.sharedMaterial = _passTrailMaterial;
            _trail.textureMode = LineTextureMode.Stretch;
            BuildShotFlames();
            ConfigureTrail(TrailStyle.Pass);
        }

        /// <summary>
        /// Flame particles live on a child object but simulate in world space, so they stay behind
        /// as the ball moves. The final Stop with clear makes sure nothing plays until a shot trail
        /// turns on.
        /// </summary>
        private void BuildShotFlames()
        {
            var flameObject = new GameObject("ShotFlames");
            flameObject.transform.SetParent(transform, false);
            _shotFlames = flameObject.AddComponent<ParticleSystem>();
            var main = _shotFlames.main;
            main.loop = true;
            main.playOnAwake = false;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.1f, 0.2f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.01f, 0.07f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.07f);
            main.startRotation = new ParticleSystem.MinMaxCurve(-0.18f, 0.18f);
            main.maxParticles = 32;
            var emission = _shotFlames.emission;
            emission.rateOverTime = 22f;
            var shape = _shotFlames.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.035f;
            var color = _shotFlames.colorOverLifetime;
            color.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(1f, 0.96f, 0.52f), 0f),
                    new GradientColorKey(new Color(1f, 0.36f, 0.025f), 0.46f),
                    new GradientColorKey(new Color(0.52f, 0.025f, 0.008f), 1f)
                },
                new[] { new GradientAlphaKey(0.92f, 0f), new GradientAlphaKey(0.68f, 0.42f), new GradientAlphaKey(0f, 1f) });
            color.color = gradient;
            var sizeOverLifetime = _shotFlames.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Particle size grows from 58 percent to full size a quarter of the way through its
            // life, then shrinks to 8 percent.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(new Keyframe(0f, 0.58f), new Keyframe(0.24f, 1f), new Keyframe(1f, 0.08f)));
            var noise = _shotFlames.noise;
            noise.enabled = true;
            noise.strength = 0.045f;
            noise.frequency = 3.2f;
            noise.scrollSpeed = 0.7f;
            var renderer = flameObject.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.sharedMaterial = _fireTrailMaterial;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            _shotFlames.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        /// <summary>
        /// Called every time a trail is activated, so each flight switches the shared TrailRenderer
        /// between the fiery short shot look and the thin, longer-lived blue pass look.
        /// </summary>
        private void ConfigureTrail(TrailStyle style)
        {
            var gradient = new Gradient();
            if (style == TrailStyle.Shot)
            {
                _trail.sharedMaterial = _fireTrailMaterial;
                _trail.time = 0.27f;
                _trail.minVertexDistance = 0.065f;
                _trail.startWidth = 0.15f;
                _trail.endWidth = 0.006f;
                _trail.widthCurve = new AnimationCurve(new Keyframe(0f, 0.88f), new Keyframe(0.16f, 1f),
                    new Keyframe(0.38f, 0.62f), new Keyframe(0.58f, 0.76f), new Keyframe(1f, 0.01f));
                gradient.SetKeys(
                    new[]
                    {
                        new GradientColorKey(new Color(1f, 1f, 0.76f), 0f),
                        new GradientColorKey(new Color(1f, 0.68f, 0.08f), 0.18f),
                        new GradientColorKey(new Color(1f, 0.2f, 0.015f), 0.58f),
                        new GradientColorKey(new Color(0.38f, 0.012f, 0.005f), 1f)
                    },
                    new[]
                    {
                        new GradientAlphaKey(0.78f, 0f), new GradientAlphaKey(0.58f, 0.34f),
                        new GradientAlphaKey(0.18f, 0.74f), new GradientAlphaKey(0f, 1f)
                    });
            }
            else
            {
                _trail.sharedMaterial = _passTrailMaterial;
                _trail.time = 0.36f;
                _trail.minVertexDistance = 0.045f;
                _trail.startWidth = 0.075f;
                _trail.endWidth = 0.004f;
                _trail.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                gradient.SetKeys(
                    new[]
                    {
                        new GradientColorKey(new Color(0.88f, 0.96f, 1f), 0f),
                        new GradientColorKey(new Color(0.42f, 0.72f, 1f), 1f)
                    },
                    new[] { new GradientAlphaKey(0.62f, 0f), new GradientAlphaKey(0.24f, 0.55f), new GradientAlphaKey(0f, 1f) });
            }
            _trail.colorGradient = gradient;
        }

        /// <summary>
        /// Clear runs before emitting starts, so the new trail does not draw a streak from where
        /// the previous flight ended. Flames play only for an active shot trail. Any other call
        /// stops their emission but lets live particles fade.
        /// </summary>
        private void SetTrailActive(bool active, TrailStyle style)
        {
            if (_trail == null) return;
            if (active)
            {
                ConfigureTrail(style);
                _trail.Clear();
            }
            _trail.emitting = active;
            if (_shotFlames != null)
            {
                if (active && style == TrailStyle.Shot) _shotFlames.Play(true);
                else _shotFlames.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        /// <summary>
        /// Runs after Update, so the ball reads the owner's final pose for that frame. Juggling
        /// applies only while the owner is neither animating nor kicking. Otherwise the ball falls
        /// through to the normal anchor placement.
        /// </summary>
        private void LateUpdate()
        {
            if (_followTarget == null || IsAnimating) return;
            var ownerReady = _followOwner == null || (!_followOwner.IsAnimating && !_followOwner.IsKicking);
            if (_juggling && ownerReady)
            {
                // The juggle position is 0.48 ahead of the owner plus a small forward bob that
                // peaks mid-hop, a sideways sway of up to 0.13 times the rhythm's lateral value,
                // and a height of BallHeight plus the rhythm's lift. The rotation is a constant
                // 260 degrees per second.
                var hop = JuggleRhythm.HopProgress(Time.time);
                var lateral = _followTarget.right * (JuggleRhythm.Lateral(Time.time) * 0.13f);
                var rest = _followTarget.position + _followTarget.forward * (0.48f + Mathf.Sin(hop * Mathf.PI) * 0.045f) + lateral;
                rest.y = BallHeight + JuggleRhythm.BallLift(Time.time);
                transform.position = rest;
                EnsureVisible();
                transform.Rotate(Vector3.up + Vector3.right, 260f * Time.deltaTime);
                return;
            }
            // Anchor priority: the goalkeeper hold point, then the dominant-foot point, then
            // FeetOf. Both flag branches also need a non-null owner, or they fall through to
            // FeetOf.
            transform.position = _heldByGoalkeeper && _followOwner != null ? _followOwner.GoalkeeperBallHoldPosition
                : _controlledUnderFoot && _followOwner != null ? _followOwner.DominantFootBallPosition
                : FeetOf(_followTarget);
        }

        /// <summary>
        /// Sets the position right away, so the ball does not sit at its old spot for a frame
        /// before LateUpdate runs. The owner must be non-null because its transform is read. Spin
        /// style is left unchanged.
        /// </summary>
        public void FollowOwner(PlayerView owner, bool juggle = false, bool heldByGoalkeeper = false, bool controlledUnderFoot = false)
        {
            _followTarget = owner.transform;
            _followOwner = owner;
            _juggling = juggle;
            _heldByGoalkeeper = heldByGoalkeeper;
            _controlledUnderFoot = controlledUnderFoot;
            EnsureVisible();
            transform.position = heldByGoalkeeper ? owner.GoalkeeperBallHoldPosition : controlledUnderFoot ? owner.DominantFootBallPosition : FeetOf(owner.transform);
        }

        /// <summary>
        /// Unlike SetWorldPosition, this also resets the spin style and treats its argument as a
        /// ground point, lifting it by BallHeight.
        /// </summary>
        public void PlaceAt(Vector3 groundPosition)
        {
            ResetSpinStyle();
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            transform.position = groundPosition + Vector3.up * BallHeight;
        }

        public void SetWorldPosition(Vector3 worldPosition)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            transform.position = worldPosition;
        }

        public void SetReplayPose(Vector3 worldPosition, Quaternion worldRotation)
        {
            SetWorldPosition(worldPosition);
            transform.rotation = worldRotation;
        }

        /// <summary>
        /// Rolls the ball by the distance from its current position before moving it. Follow state
        /// is left untouched, so while a follow target is set and no animation runs, LateUpdate
        /// moves the ball back to the owner.
        /// </summary>
        public void SetFlightPosition(Vector3 worldPosition, float curveDirection = 0f, float spinMultiplier = 0.82f)
        {
            RotateForTravel(transform.position, worldPosition, curveDirection, spinMultiplier);
            transform.position = worldPosition;
        }

        /// <summary>
        /// Resets spin and uses the shot trail with no curve. The target is a ground point lifted
        /// by BallHeight.
        /// </summary>
        public void AnimateTo(Vector3 groundPosition, float duration, Action onComplete)
        {
            ResetSpinStyle();
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
        _controlledUnderFoot = false;
        EnsureVisible();
            StartCoroutine(GlideRoutine(groundPosition + Vector3.up * BallHeight, duration, false, TrailStyle.Shot, onComplete));
        }

        /// <summary>
        /// The target is used as given in world space, not lifted. Spin style is not reset, so a
        /// SetSpinStyle call made just before still affects the roll.
        /// </summary>
        public void AnimateShotTo(Vector3 worldTarget, float duration, float curveDirection, float curveAmount, Action onComplete)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(GlideRoutine(worldTarget, duration, false, TrailStyle.Shot, onComplete, curveDirection, curveAmount));
        }

        /// <summary>
        /// start is captured before the coroutine begins, and the position function closes over it,
        /// so every sample measures the curve from the launch point.
        /// </summary>
        public void AnimateGoalShotTo(Vector3 worldTarget, float duration, float curveDirection, float curveAmount,
            float goalLineX, Action onGoalCrossed, Action onSettled)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            var start = transform.position;
            StartCoroutine(GoalFlightRoutine(duration, goalLineX, t => EvaluateShotPosition(start, worldTarget, t, curveDirection, curveAmount), curveDirection, 0.82f, onGoalCrossed, onSettled));
        }

        /// <summary>
        /// Same goal flight, but with the woodwork path, a woodwork callback at
        /// GoalWoodworkImpactT, and the woodwork handover depth and pace, spin and speed limits.
        /// </summary>
        public void AnimateGoalWoodworkShotTo(Vector3 impact, Vector3 worldTarget, float duration,
            float curveDirection, float curveAmount, float goalLineX, ShotGoalKind goalKind,
            Action onWoodworkHit, Action onGoalCrossed, Action onSettled)
        {
            _followTarget = null; _followOwner = null; _juggling = false; _heldByGoalkeeper = false; _controlledUnderFoot = false;
            EnsureVisible();
            var start = transform.position;
            StartCoroutine(GoalFlightRoutine(duration, goalLineX,
                t => EvaluateGoalWoodworkPosition(start, impact, worldTarget, t, curveDirection, curveAmount, goalKind),
                curveDirection, 0.82f, onGoalCrossed, onSettled, onWoodworkHit, GoalWoodworkImpactT,
                GoalWoodworkPhysicsDepth, GoalWoodworkPaceRetained, GoalWoodworkSpinRetained,
                GoalWoodworkMaxPhysicsSpeed));
        }

        /// <summary>
        /// The ball homes in on the keeper's moving save contact point. The fallback is used only
        /// when keeper is null.
        /// </summary>
        public void AnimateShotToGoalkeeperHand(PlayerView keeper, Vector3 fallbackTarget, float duration,
            float curveDirection, float curveAmount, Action onComplete)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(GoalkeeperSaveFlightRoutine(keeper, fallbackTarget, duration, curveDirection, curveAmount, onComplete));
        }

        public void AnimateShotToPlayerHead(PlayerView keeper, Vector3 fallbackHead, float duration,
            float curveDirection, float curveAmount, Action onHeadContact, Action onComplete)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(ShotHeadDeflectionRoutine(keeper, fallbackHead, duration, curveDirection,
                curveAmount, onHeadContact, onComplete));
        }

        /// <summary>
        /// Tracks a moving head. The contact point is smoothed toward the live head position each
        /// frame, and the ball closes a growing share of the remaining gap, so it arrives exactly
        /// at the end while following late movement.
        /// </summary>
        private IEnumerator ShotHeadDeflectionRoutine(PlayerView keeper, Vector3 fallbackHead,
            float duration, float curveDirection, float curveAmount, Action onHeadContact, Action onComplete)
        {
            IsAnimating = true;
            var start = transform.position;
            var contact = keeper != null ? keeper.HeadContactPosition : fallbackHead;
            var contactVelocity = Vector3.zero;
            SetTrailActive(true, TrailStyle.Shot);
            var elapsed = 0f;
            while (elapsed < duration)
            {
                // Clamping the step keeps elapsed from overshooting, so the last frame lands on
                // duration exactly and t reaches 1.
                var delta = Mathf.Min(Time.deltaTime, duration - elapsed);
                elapsed += delta;
                var t = Mathf.Clamp01(elapsed / duration);
                var desiredContact = keeper != null ? keeper.HeadContactPosition : fallbackHead;
                // The smoothing time shrinks from 0.075 to 0.018 over the flight, so the contact
                // follows the head more tightly as the ball gets close.
                var smoothTime = Mathf.Lerp(0.075f, 0.018f, t);
                contact = Vector3.SmoothDamp(contact, desiredContact, ref contactVelocity, smoothTime,
                    Mathf.Infinity, delta);
                // remainingTime is the time left before this step. Moving the fraction
                // delta/remaining of the gap arrives on time. Example: duration 1 with 0.25 steps
                // gives blends of 0.25, 0.33, 0.5 and then 1 on the last frame.
                var remainingTime = Mathf.Max(delta, duration - elapsed + delta);
                var flightBlend = Mathf.Clamp01(delta / remainingTime);
                var target = contact;
                if (curveAmount > 0f)
                {
                    var liveCurve = EvaluateShotPosition(start, contact, t, curveDirection, curveAmount);
                    // Adds only the sideways part of the curve, which is the curved point minus
                    // the straight-line point. The swerve stays even though the end point keeps
                    // moving.
                    target += liveCurve - Vector3.Lerp(start, contact, t);
                }
                var next = Vector3.Lerp(transform.position, target, flightBlend);
                RotateForTravel(transform.position, next, curveDirection, 0.82f);
                transform.position = next;
                yield return null;
            }
            // Snaps to the exact head position, then calls the contact callback before the
            // completion callback, after IsAnimating is already false.
            transform.position = keeper != null ? keeper.HeadContactPosition : fallbackHead;
            SetTrailActive(false, TrailStyle.Shot);
            IsAnimating = false;
            onHeadContact?.Invoke();
            onComplete?.Invoke();
        }

        /// <summary>
        /// Same homing algorithm as the header routine, aimed at the keeper's save contact point,
        /// with a single completion callback.
        /// </summary>
        private IEnumerator GoalkeeperSaveFlightRoutine(PlayerView keeper, Vector3 fallbackTarget,
            float duration, float curveDirection, float curveAmount, Action onComplete)
        {
            IsAnimating = true;
            var start = transform.position;
            var contact = keeper != null ? keeper.GoalkeeperSaveContactPosition : fallbackTarget;
            var contactVelocity = Vector3.zero;
            SetTrailActive(true, TrailStyle.Shot);
            var elapsed = 0f;
            while (elapsed < duration)
            {
                var delta = Mathf.Min(Time.deltaTime, duration - elapsed);
                elapsed += delta;
                var t = Mathf.Clamp01(elapsed / duration);
                // Commit to the keeper's previewed spot but continue following
                // his hands during the final reach, so the ball never crosses
                // them and lands where they have already moved it to.
                var desiredContact = keeper != null ? keeper.GoalkeeperSaveContactPosition : fallbackTarget;
                var smoothTime = Mathf.Lerp(0.075f, 0.018f, t);
                contact = Vector3.SmoothDamp(
                    contact, desiredContact, ref contactVelocity, smoothTime, Mathf.Infinity, delta);
                var remainingTime = Mathf.Max(delta, duration - elapsed + delta);
                var flightBlend = Mathf.Clamp01(delta / remainingTime);
                var target = contact;
                if (curveAmount > 0f)
                {
                    // Preserve the intended swerve while the terminal target
                    // drifts: add the live curve's autonomous lateral offset.
                    var liveCurve = EvaluateShotPosition(start, contact, t, curveDirection, curveAmount);
                    target += liveCurve - Vector3.Lerp(start, contact, t);
                }
                var next = Vector3.Lerp(transform.position, target, flightBlend);
                RotateForTravel(transform.position, next, curveDirection, 0.82f);
                transform.position = next;
                yield return null;
            }
            // Final snap to the live contact point, so the keeper's hands and the ball match on
            // the frame the callback runs.
            transform.position = keeper != null ? keeper.GoalkeeperSaveContactPosition : fallbackTarget;
            SetTrailActive(false, TrailStyle.Shot);
            IsAnimating = false;
            onComplete?.Invoke();
        }

        public void AnimateGoalkeeperPuntDrop(PlayerView keeper, Action onReady)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(GoalkeeperPuntDropRoutine(keeper, onReady));
        }

        public void AnimateGoalkeeperGroundPassSetup(PlayerView keeper, float duration, Action onReady)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(GoalkeeperGroundPassSetupRoutine(keeper, duration, onReady));
        }

        /// <summary>
        /// Eases the ball with a smoothstep from its start to the keeper's dominant-foot point,
        /// which is read again each frame. With a null keeper, the desired point is the start, so
        /// the ball stays where it is.
        /// </summary>
        private IEnumerator GoalkeeperGroundPassSetupRoutine(PlayerView keeper, float duration, Action onReady)
        {
            IsAnimating = true;
            var start = transform.position;
            var elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
                var desired = keeper != null ? keeper.DominantFootBallPosition : start;
                var next = Vector3.Lerp(start, desired, t);
                RotateForTravel(transform.position, next, 0f, 0.34f);
                transform.position = next;
                yield return null;
            }
            if (keeper != null) transform.position = keeper.DominantFootBallPosition;
            IsAnimating = false;
            onReady?.Invoke();
        }

        /// <summary>
        /// Horizontal motion follows a smoothstep, while height follows t squared, so the ball
        /// drops slowly at first and then faster, like a fall. Example: t = 0.5 gives half the
        /// horizontal travel but only a quarter of the height change. keeper must be non-null.
        /// </summary>
        public static Vector3 EvaluateGoalkeeperPuntDropPosition(PlayerView keeper, Vector3 start, float t)
        {
            t = Mathf.Clamp01(t);
            var contact = keeper.GoalkeeperPuntContactPosition;
            var position = Vector3.Lerp(start, contact, Mathf.SmoothStep(0f, 1f, t));
            position.y = Mathf.Lerp(start.y, contact.y, t * t);
            return position;
        }

        /// <summary>
        /// There is no final snap, because the last frame's t is at least 1 and is clamped, which
        /// already evaluates exactly to the contact point.
        /// </summary>
        private IEnumerator GoalkeeperPuntDropRoutine(PlayerView keeper, Action onReady)
        {
            IsAnimating = true;
            var start = transform.position;
            var elapsed = 0f;
            while (elapsed < GoalkeeperPuntDropDuration)
            {
                elapsed += Time.deltaTime;
                var next = EvaluateGoalkeeperPuntDropPosition(
                    keeper, start, elapsed / GoalkeeperPuntDropDuration);
                RotateForTravel(transform.position, next, 0f, 0.34f);
                transform.position = next;
                yield return null;
            }
            IsAnimating = false;
            onReady?.Invoke();
        }

        public void AnimateEliteVolleyPop(PlayerView owner, bool weakFootLeft, Action onReady)
        {
            _followTarget = null; _followOwner = null; _juggling = false; _heldByGoalkeeper = false; _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(EliteVolleyPopRoutine(owner.transform, weakFootLeft, onReady));
        }

        /// <summary>
        /// The contact point is 0.55 ahead of the owner at a fixed height of 0.72, offset 0.11
        /// sideways away from the weak-foot side. A sine arc adds up to 0.58 of lift at mid-pop and
        /// a 0.06 sideways hop, and both are zero at t = 0 and t = 1, so the pop ends at the
        /// contact point.
        /// </summary>
        public static Vector3 EvaluateEliteVolleyPopPosition(Transform owner, Vector3 start, bool weakFootLeft, float t)
        {
            t = Mathf.Clamp01(t);
            var side = weakFootLeft ? -1f : 1f;
            var contact = owner.position + owner.forward * 0.55f + owner.right * (-side * 0.11f);
            contact.y = 0.72f;
            var eased = Mathf.SmoothStep(0f, 1f, t);
            var arc = Mathf.Sin(t * Mathf.PI) * 0.58f;
            var hop = owner.right * (side * Mathf.Sin(t * Mathf.PI) * 0.06f);
            return Vector3.Lerp(start, contact, eased) + Vector3.up * arc + hop;
        }

        private IEnumerator EliteVolleyPopRoutine(Transform owner, bool weakFootLeft, Action onReady)
        {
            IsAnimating = true;
            var start = transform.position;
            var elapsed = 0f;
            while (elapsed < EliteVolleyPrepDuration)
            {
                elapsed += Time.deltaTime;
                var next = EvaluateEliteVolleyPopPosition(
                    owner, start, weakFootLeft, elapsed / EliteVolleyPrepDuration);
                RotateForTravel(transform.position, next, 0f, 0.48f);
                transform.position = next;
                yield return null;
            }
            IsAnimating = false;
            onReady?.Invoke();
        }

        /// <summary>
        /// The ball arcs to the landing point and then rolls to final, using the timing in
        /// EvaluateLobPosition.
        /// </summary>
        public void AnimateLobTo(Vector3 landing, Vector3 final, float duration, Action onComplete)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(LobShotRoutine(landing, final, duration, onComplete));
        }

        public void AnimateGoalLobTo(Vector3 landing, Vector3 final, float duration, float goalLineX,
            Action onGoalCrossed, Action onSettled)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            var start = transform.position;
            // The lob path is sampled through GoalFlightRoutine with no curve and a lower spin
            // multiplier. Handover happens at the line crossing, because the default depth equals
            // the ball radius.
            StartCoroutine(GoalFlightRoutine(duration, goalLineX,
                t => EvaluateLobPosition(start, landing, final, t), 0f, 0.75f, onGoalCrossed, onSettled));
        }

        public void AnimateLobToGoalkeeperHand(PlayerView keeper, Vector3 fallbackFinal, float duration, Action onComplete)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(LobCatchRoutine(keeper, fallbackFinal, duration, onComplete));
        }

        /// <summary>
        /// The first 78 percent of t is the arc from start to landing, peaking 3.6 above the
        /// straight line at flightT = 0.5, which is t = 0.39. The last 22 percent eases from
        /// landing to final with a small fading hop. Example: t = 0.89 gives settleT = 0.5, halfway
        /// along, 0.0275 up.
        /// </summary>
        public static Vector3 EvaluateLobPosition(Vector3 start, Vector3 landing, Vector3 final, float t)
        {
            if (t <= 0.78f)
            {
                var flightT = Mathf.Clamp01(t / 0.78f);
                var flight = Vector3.Lerp(start, landing, flightT);
                flight.y += Mathf.Sin(flightT * Mathf.PI) * ShotLobArcHeight;
                return flight;
            }

            var settleT = Mathf.InverseLerp(0.78f, 1f, t);
            var settle = Vector3.Lerp(landing, final, Mathf.SmoothStep(0f, 1f, settleT));
            settle.y += Mathf.Sin(settleT * Mathf.PI) * 0.055f * (1f - settleT);
            return settle;
        }

        private IEnumerator LobShotRoutine(Vector3 landing, Vector3 final, float duration, Action onComplete)
        {
            IsAnimating = true;
            var start = transform.position;
            SetTrailActive(true, TrailStyle.Shot);
            var elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / duration);
                var position = EvaluateLobPosition(start, landing, final, t);
                RotateForTravel(transform.position, position, 0f, 0.75f);
                transform.position = position;
                yield return null;
            }
            transform.position = final;
            SetTrailActive(false, TrailStyle.Shot);
            IsAnimating = false;
            onComplete?.Invoke();
        }

        /// <summary>
        /// The end point is read again each frame from the keeper's save contact, so the lob
        /// follows a moving keeper. The arc height is added on top of the straight-line blend.
        /// </summary>
        private IEnumerator LobCatchRoutine(PlayerView keeper, Vector3 fallbackFinal, float duration, Action onComplete)
        {
            IsAnimating = true;
            var start = transform.position;
            SetTrailActive(true, TrailStyle.Shot);
            var elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / duration);
                var final = keeper != null ? keeper.GoalkeeperSaveContactPosition : fallbackFinal;
                var next = Vector3.Lerp(start, final, t);
                next.y += Mathf.Sin(t * Mathf.PI) * ShotLobArcHeight;
                RotateForTravel(transform.position, next, 0f, 0.75f);
                transform.position = next;
                yield return null;
            }
            transform.position = keeper != null ? keeper.GoalkeeperSaveContactPosition : fallbackFinal;
            SetTrailActive(false, TrailStyle.Shot);
            IsAnimating = false;
            onComplete?.Invoke();
        }

        /// <summary>
        /// The sideways offset is curveAmount times sin(πt): zero at both ends and largest at
        /// mid-flight. Only the sign of curveDirection matters here. The bend side is chosen by
        /// matching the perpendicular to an into-pitch vector. Example: start (0,0,0), target
        /// (10,0,0), direction +1, amount 2 gives (5,0,2) at t = 0.5. Only z is clamped, since a
        /// goal target can lie beyond the lane in x.
        /// </summary>
        public static Vector3 EvaluateShotPosition(Vector3 start, Vector3 target, float t, float curveDirection, float curveAmount)
        {
            var flat = Vector3.Lerp(start, target, t);
            if (Mathf.Abs(curveDirection) < 0.0001f || curveAmount <= 0f) return flat;
            var along = target - start;
            along.y = 0f;
            if (along.sqrMagnitude < 0.0001f) return flat;
            along.Normalize();
            var horizontalPerpendicular = Vector3.Cross(Vector3.up, along);
            // The into-pitch direction, in terms of the pitch's current grid axes.
            var intoPitch = new Vector3(
                Mathf.Abs(along.z) * IntoPitchX(target),
                0f,
                Mathf.Abs(along.x) * curveDirection);
            // For a shot running along x, the sign comes from curveDirection through the z term.
            // For a shot running along z, it comes from IntoPitchX, based on which half of the
            // pitch holds the target.
            var sign = Vector3.Dot(horizontalPerpendicular, intoPitch) >= 0f ? 1f : -1f;
            var lateral = horizontalPerpendicular * (sign * curveAmount * Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI));
            flat += lateral;
            flat.z = Mathf.Clamp(flat.z, _laneMinZ, _laneMaxZ);
            return flat;
        }

        /// <summary>
        /// Up to GoalWoodworkImpactT, the shot curve is run toward the impact point with time
        /// rescaled, so t = 0.78 lands exactly on the impact. After that, a quadratic Bézier runs
        /// from impact to target. Its control point sits 15 percent of the way in x, 45 percent in
        /// y, and at the target's z. A crossbar hit adds a small upward bump of up to 0.06.
        /// </summary>
        public static Vector3 EvaluateGoalWoodworkPosition(Vector3 start, Vector3 impact,
            Vector3 target, float t, float curveDirection, float curveAmount, ShotGoalKind goalKind)
        {
            var time = Mathf.Clamp01(t);
            // Keep the deterministic curve continuous through the terminal strike.
            if (time <= GoalWoodworkImpactT)
            {
                return EvaluateShotPosition(start, impact, time / GoalWoodworkImpactT,
                    curveDirection, curveAmount);
            }
            var after = Mathf.InverseLerp(GoalWoodworkImpactT, 1f, time);
            var center = new Vector3(
                Mathf.Lerp(impact.x, target.x, 0.15f),
                Mathf.Lerp(impact.y, target.y, 0.45f),
                target.z);
            var oneMinus = 1f - after;
            var position = oneMinus * oneMinus * impact
                           + 2f * oneMinus * after * center
                           + after * after * target;
            if (goalKind == ShotGoalKind.Crossbar) position.y += Mathf.Sin(after * Mathf.PI) * 0.06f;
            return position;
        }

        /// <summary>
        /// Acts only while physics drives the ball, and only on colliders with these two object
        /// names. Both names damp pace and spin. Only the net guard deforms the net and raises
        /// NetImpact. That path uses the velocity stored before the step, because the contact
        /// response has already changed the body's velocity by the time this runs.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            if (_body == null || _body.isKinematic || collision?.collider == null) return;
            var colliderName = collision.collider.gameObject.name;
            if (colliderName != "NetCollisionGuard" && colliderName != "GoalNetFloorCollision") return;
            if (colliderName == "NetCollisionGuard")
            {
                var point = collision.contactCount > 0 ? collision.GetContact(0).point : transform.position;
                var incoming = _physicsVelocityBeforeStep.sqrMagnitude > 0.0001f ? _physicsVelocityBeforeStep : _body.linearVelocity;
                var deformer = collision.collider.GetComponentInParent<GoalNetDeformer>();
                deformer?.ApplyImpact(point, incoming, 1f);
                var netTime = _replayCapture != null ? Mathf.Max(0f, Time.time - _replayCaptureStartTime) : -1f;
                NetImpact?.Invoke(point, incoming, netTime);
            }
            _body.linearVelocity *= NetImpactPaceRetained;
            _body.angularVelocity *= NetImpactSpinRetained;
        }

        /// <summary>
        /// Returns the x sign of the into-pitch vector: +1 for targets on the low-x half of the
        /// pitch, otherwise -1.
        /// </summary>
        private static float IntoPitchX(Vector3 target)
        {
            // Lane bounds uninitialised: keep the fixed convention. Otherwise
            // the sign depends on which half of the pitch the target lies in.
            if (float.IsInfinity(_laneMinX) || float.IsInfinity(_laneMaxX)) return 1f;
            var centre = (_laneMinX + _laneMaxX) * 0.5f;
            return target.x < centre ? 1f : -1f;
        }

        /// <summary>
        /// Unlike the shot curve, curveDirection both signs and scales the offset, and both x and z
        /// are clamped to the lane. Example: a pass along +x with direction 1 and amount 1 sits at
        /// z = -1 at t = 0.5.
        /// </summary>
        public static Vector3 EvaluatePassPosition(Vector3 start, Vector3 target, float t, float curveDirection, float curveAmount)
        {
            var flat = Vector3.Lerp(start, target, t);
            if (Mathf.Abs(curveDirection) < 0.0001f || curveAmount <= 0f) return flat;
            var along = target - start;
            along.y = 0f;
            if (along.sqrMagnitude < 0.0001f) return flat;
            // Perpendicular to the pass path on the ground plane.
            var lateral = Vector3.Cross(Vector3.up, along.normalized);
            flat += lateral * (Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI) * curveDirection * curveAmount);
            flat.x = Mathf.Clamp(flat.x, _laneMinX, _laneMaxX);
            flat.z = Mathf.Clamp(flat.z, _laneMinZ, _laneMaxZ);
            return flat;
        }

        public void AnimateRicochetTo(Vector3 groundPosition, float duration, Action onComplete)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(RicochetRoutine(groundPosition + Vector3.up * BallHeight, duration, onComplete));
        }

        /// <summary>
        /// Horizontal motion eases out. Height adds |sin(2.2πt)| humps whose zeros fall near t =
        /// 0.45 and 0.91, scaled by a bounce of at least 0.22, or 45 percent of the start height,
        /// and fading with (1 - t). Example: starting 1 high gives humps of up to 0.45.
        /// </summary>
        public static Vector3 EvaluateRicochetPosition(Vector3 start, Vector3 target, float t)
        {
            var clamped = Mathf.Clamp01(t);
            var eased = 1f - (1f - clamped) * (1f - clamped);
            var position = Vector3.Lerp(start, target, eased);
            var bounce = Mathf.Max(0.22f, start.y * 0.45f);
            position.y = Mathf.Lerp(start.y, target.y, eased)
                         + Mathf.Abs(Mathf.Sin(clamped * Mathf.PI * 2.2f)) * bounce * (1f - clamped);
            return position;
        }

        /// <summary>
        /// Uses the pass trail, which is shown here regardless of distance, and snaps exactly to
        /// the target before the callback.
        /// </summary>
        private IEnumerator RicochetRoutine(Vector3 target, float duration, Action onComplete)
        {
            IsAnimating = true;
            var start = transform.position;
            SetTrailActive(true, TrailStyle.Pass);
            var elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var position = EvaluateRicochetPosition(start, target, elapsed / duration);
                RotateForTravel(transform.position, position, 0f, 0.7f);
                transform.position = position;
                yield return null;
            }
            transform.position = target;
            SetTrailActive(false, TrailStyle.Pass);
            IsAnimating = false;
            onComplete?.Invoke();
        }

        public void AnimateHeadBounceTo(PlayerView receiver, Vector3 fallbackHead, Vector3 groundPosition, float flightDuration, Action onHeadContact, Action onComplete)
        {
            ResetSpinStyle();
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(HeadBounceRoutine(receiver, fallbackHead, groundPosition + Vector3.up * BallHeight, flightDuration, onHeadContact, onComplete));
        }

        /// <summary>
        /// Two phases. First the ball arcs 2 high to the receiver's live head point. Then it eases
        /// over a fixed 0.52 seconds to the ground target, with a 0.9 arc and small fading hops.
        /// The contact callback fires between the phases, and the trail stays on throughout.
        /// </summary>
        private IEnumerator HeadBounceRoutine(PlayerView receiver, Vector3 fallbackHead, Vector3 target, float flightDuration, Action onHeadContact, Action onComplete)
        {
            IsAnimating = true;
            var start = transform.position;
            SetTrailActive(true, TrailStyle.Pass);
            var head = receiver != null ? receiver.HeadContactPosition : fallbackHead;
            var elapsed = 0f;
            while (elapsed < flightDuration)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / flightDuration);
                head = receiver != null ? receiver.HeadContactPosition : fallbackHead;
                var flight = Vector3.Lerp(start, head, t);
                flight.y += Mathf.Sin(t * Mathf.PI) * 2f;
                RotateForTravel(transform.position, flight, 0f, 0.62f);
                transform.position = flight;
                yield return null;
            }
            transform.position = head;
            onHeadContact?.Invoke();
            var bounceElapsed = 0f;
            const float bounceDuration = 0.52f;
            while (bounceElapsed < bounceDuration)
            {
                bounceElapsed += Time.deltaTime;
                var t = Mathf.Clamp01(bounceElapsed / bounceDuration);
                var position = Vector3.Lerp(head, target, Mathf.SmoothStep(0f, 1f, t));
                position.y += Mathf.Sin(t * Mathf.PI) * 0.9f + Mathf.Abs(Mathf.Sin(t * Mathf.PI * 2.6f)) * 0.18f * (1f - t);
                RotateForTravel(transform.position, position, 0f, 0.7f);
                transform.position = position;
                yield return null;
            }
            transform.position = target;
            SetTrailActive(false, TrailStyle.Pass);
            IsAnimating = false;
            onComplete?.Invoke();
        }

        /// <summary>
        /// Does not reset spin style. The target is lifted by BallHeight, and arcScale multiplies
        /// the 2-unit lob height.
        /// </summary>
        public void AnimatePassTo(Vector3 groundPosition, float duration, bool lob, Action onComplete, float curveDirection = 0f, float curveAmount = 0f, float arcScale = 1f)
        {
            _followTarget = null;
            _followOwner = null;
            _juggling = false;
            _heldByGoalkeeper = false;
            _controlledUnderFoot = false;
            EnsureVisible();
            StartCoroutine(GlideRoutine(groundPosition + Vector3.up * BallHeight, duration, lob, TrailStyle.Pass, onComplete, curveDirection, curveAmount, dynamicTarget: null, lobArcScale: arcScale));
        }

        /// <summary>
        /// Samples the position function each frame. The optional impact callback fires once when t
        /// reaches its threshold. When the ball first passes the goal line by its radius, bisection
        /// finds the exact crossing, the ball is placed there, a replay pose is forced and
        /// onGoalCrossed fires. Physics then takes over at once, or after the ball reaches
        /// physicsHandoverDepth. If time runs out first, the end point is used, any missed
        /// callbacks fire, and physics takes over anyway.
        /// </summary>
        private IEnumerator GoalFlightRoutine(float duration, float goalLineX,
            Func<float, Vector3> evaluatePosition, float curveDirection, float spinMultiplier,
            Action onGoalCrossed, Action onSettled, Action onDeterministicImpact = null,
            float deterministicImpactT = -1f, float physicsHandoverDepth = 0.16f,
            float physicsPaceRetained = NetCatchPaceRetained,
            float physicsSpinRetained = NetCatchSpinRetained, float physicsMaxSpeed = -1f)
        {
            IsAnimating = true;
            SetTrailActive(true, TrailStyle.Shot);
            var elapsed = 0f;
            // previousT is the last sampled t, which forms the lower bracket for the bisection
            // searches.
            var previousT = 0f;
            var impactPlayed = false;
            var goalCrossed = false;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / duration);
                var position = evaluatePosition(t);
                if (!impactPlayed && deterministicImpactT >= 0f && t >= deterministicImpactT)
                {
                    impactPlayed = true;
                    onDeterministicImpact?.Invoke();
                }
                if (!goalCrossed && HasReachedGoalDepth(position, goalLineX, BallScale * 0.5f))
                {
                    // Interpolate the break of the visible plane between the
                    // previous and current sampled positions.
                    var crossingT = FindGoalDepthCrossing(evaluatePosition, previousT, t, goalLineX, BallScale * 0.5f);
                    position = evaluatePosition(crossingT);
                    RotateForTravel(transform.position, position, curveDirection, spinMultiplier);
                    transform.position = position;
                    CaptureReplayPose(true);
                    goalCrossed = true;
                    onGoalCrossed?.Invoke();
                    // The default depth of 0.16 equals the radius, so plain goal shots and lobs
                    // hand over right at the crossing. The woodwork depth of 0.35 makes the flight
                    // continue.
                    if (physicsHandoverDepth <= BallScale * 0.5f + 0.0001f)
                    {
                        SetTrailActive(false, TrailStyle.Shot);
                        HandoverGoalToPhysics(onSettled, physicsPaceRetained, physicsSpinRetained, physicsMaxSpeed);
                        yield break;
                    }
                    // The next handover search is bracketed from the crossing onward rather than
                    // from the previous frame.
                    previousT = crossingT;
                    yield return null;
                    continue;
                }
                if (goalCrossed && HasReachedGoalDepth(position, goalLineX, physicsHandoverDepth))
                {
                    var crossingT = FindGoalDepthCrossing(evaluatePosition, previousT, t, goalLineX, physicsHandoverDepth);
                    position = evaluatePosition(crossingT);
                    RotateForTravel(transform.position, position, curveDirection, spinMultiplier);
                    transform.position = position;
                    SetTrailActive(false, TrailStyle.Shot);
                    HandoverGoalToPhysics(onSettled, physicsPaceRetained, physicsSpinRetained, physicsMaxSpeed);
                    yield break;
                }
                RotateForTravel(transform.position, position, curveDirection, spinMultiplier);
                transform.position = position;
                previousT = t;
                yield return null;
            }
            var terminalPosition = evaluatePosition(1f);
            if (!impactPlayed && deterministicImpactT >= 0f) onDeterministicImpact?.Invoke();
            if (!goalCrossed && HasReachedGoalDepth(terminalPosition, goalLineX, BallScale * 0.5f))
            {
                goalCrossed = true;
                onGoalCrossed?.Invoke();
            }
            RotateForTravel(transform.position, terminalPosition, curveDirection, spinMultiplier);
            transform.position = terminalPosition;
            SetTrailActive(false, TrailStyle.Shot);
            HandoverGoalToPhysics(onSettled, physicsPaceRetained, physicsSpinRetained, physicsMaxSpeed);
        }

        /// <summary>
        /// Fourteen halvings shrink the bracket by a factor of 16384. Returning `after` keeps the
        /// side already past the depth, so the chosen point is never short of the plane. Example: a
        /// bracket 0.02 wide ends about 0.0000012 wide.
        /// </summary>
        private float FindGoalDepthCrossing(Func<float, Vector3> evaluatePosition, float before, float after,
            float goalLineX, float depth)
        {
            for (var iteration = 0; iteration < 14; iteration++)
            {
                var middle = (before + after) * 0.5f;
                if (HasReachedGoalDepth(evaluatePosition(middle), goalLineX, depth)) after = middle;
                else before = middle;
            }
            return after;
        }

        /// <summary>
        /// The goal's direction comes from which side of the pitch centre goalLineX lies on. With
        /// the default infinite bounds, the centre is NaN, the comparison is false, and every goal
        /// is treated as lying on the +x side.
        /// </summary>
        private bool HasReachedGoalDepth(Vector3 position, float goalLineX, float depth)
        {
            var pitchCenterX = (_laneMinX + _laneMaxX) * 0.5f;
            return goalLineX < pitchCenterX
                ? position.x <= goalLineX - depth
                : position.x >= goalLineX + depth;
        }

        /// <summary>
        /// Seeds the body from RotateForTravel's last velocity and spin, scaled by the retained
        /// fractions clamped to 0 through 1. The velocity is also capped when maxSpeed is positive.
        /// The current x and z become the first safe recovery point. IsAnimating stays true until
        /// SettleRoutine or NetDropRoutine finishes, and then onSettled runs.
        /// </summary>
        private void HandoverGoalToPhysics(Action onSettled, float paceRetained, float spinRetained,
            float maxSpeed)
        {
            CaptureReplayPose(true);
            if (_body == null)
            {
                // No body available — fall back to the visual-only drop.
                StartCoroutine(NetDropRoutine(NetDropGround(transform.position), onSettled));
                return;
            }
            if (_collider != null) _collider.enabled = true;
            _lastSafePhysicsPosition = new Vector3(transform.position.x, BallHeight, transform.position.z);
            _body.isKinematic = false;
            var handoverVelocity = _lastFlightVelocity * Mathf.Clamp01(paceRetained);
            if (maxSpeed > 0f) handoverVelocity = Vector3.ClampMagnitude(handoverVelocity, maxSpeed);
            _body.linearVelocity = handoverVelocity;
            _physicsVelocityBeforeStep = handoverVelocity;
            _body.angularVelocity = _lastFlightSpin * Mathf.Clamp01(spinRetained);
            StartCoroutine(SettleRoutine(onSettled));
        }

        /// <summary>
        /// Starts a new pose list, with a capacity of 192 as a sizing hint, and records a forced
        /// pose at time 0. A capture already running is discarded.
        /// </summary>
        public void BeginReplayCapture()
        {
            _replayCapture = new List<ReplayBallPose>(192);
            _replayCaptureStartTime = Time.time;
            CaptureReplayPose(true);
        }

        /// <summary>
        /// Forces one last pose so the end state is always included. The duration is the last
        /// pose's time. Capture stops afterwards. With no capture running, the result is an empty
        /// array with a duration of 0.
        /// </summary>
        public ReplayBallPose[] CompleteReplayCapture(out float duration)
        {
            CaptureReplayPose(true);
            var poses = _replayCapture?.ToArray() ?? Array.Empty<ReplayBallPose>();
            duration = poses.Length > 0 ? poses[poses.Length - 1].Time : 0f;
            _replayCapture = null;
            return poses;
        }

        public void CancelReplayCapture()
        {
            _replayCapture = null;
        }

        /// <summary>
        /// Recovery and capture run every frame. Capture records only when the pose has changed,
        /// unless forced elsewhere.
        /// </summary>
        private void Update()
        {
            RecoverEscapedPhysicsBall();
            CaptureReplayPose();
        }

        /// <summary>
        /// FixedUpdate runs before each physics step, so this holds the pre-contact velocity that
        /// OnCollisionEnter reads afterwards.
        /// </summary>
        private void FixedUpdate()
        {
            if (_body != null && !_body.isKinematic)
                _physicsVelocityBeforeStep = _body.linearVelocity;
        }

        /// <summary>
        /// While physics drives the ball, a finite state inside the widened physics box and not
        /// below -0.02 updates the safe point. Anything else teleports the ball back to the safe
        /// point at BallHeight, keeps a quarter of its horizontal velocity (zero if the state is
        /// not finite) and halves its spin. Example: (8, -3, 2) becomes (2, 0, 0.5).
        /// </summary>
        private void RecoverEscapedPhysicsBall()
        {
            if (_body == null || _body.isKinematic) return;
            var position = _body.position;
            var stateFinite = IsFinite(position) && IsFinite(_body.linearVelocity) && IsFinite(_body.angularVelocity);
            var insideSafePhysicsArea = stateFinite
                                        && position.x >= _physicsMinX && position.x <= _physicsMaxX
                                        && position.z >= _physicsMinZ && position.z <= _physicsMaxZ;
            if (stateFinite && insideSafePhysicsArea && position.y >= -0.02f)
            {
                _lastSafePhysicsPosition = new Vector3(position.x, BallHeight, position.z);
                return;
            }

            var recoveryPosition = _lastSafePhysicsPosition;
            recoveryPosition.y = BallHeight;
            var reboundVelocity = stateFinite
                ? new Vector3(_body.linearVelocity.x, 0f, _body.linearVelocity.z) * 0.25f
                : Vector3.zero;
            _body.position = recoveryPosition;
            _body.linearVelocity = reboundVelocity;
            _body.angularVelocity *= 0.5f;
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        private static bool IsFinite(Vector3 value)
        {
            return IsFinite(value.x) && IsFinite(value.y) && IsFinite(value.z);
        }

        /// <summary>
        /// Unless forced, a pose is skipped when the ball moved less than 0.001 and turned less
        /// than 0.05 degrees since the last pose. Times are measured from the capture start and are
        /// never negative.
        /// </summary>
        private void CaptureReplayPose(bool force = false)
        {
            if (_replayCapture == null) return;
            if (!force && _replayCapture.Count > 0)
            {
                var previous = _replayCapture[_replayCapture.Count - 1];
                var unchangedPosition = (previous.Position - transform.position).sqrMagnitude < 0.000001f;
                var unchangedRotation = Quaternion.Angle(previous.Rotation, transform.rotation) < 0.05f;
                if (unchangedPosition && unchangedRotation) return;
            }
            _replayCapture.Add(new ReplayBallPose
            {
                Time = Mathf.Max(0f, Time.time - _replayCaptureStartTime),
                Position = transform.position,
                Rotation = transform.rotation
            });
        }

        /// <summary>
        /// Ends once linear speed stays under 0.35 and angular speed under 1.2 for more than 0.25
        /// seconds in a row, or after 2.6 seconds at most. Then the body returns to kinematic,
        /// IsAnimating clears and the callback runs. It relies on _body being non-null, which
        /// HandoverGoalToPhysics has already checked.
        /// </summary>
        private IEnumerator SettleRoutine(Action onComplete)
        {
            const float maxSettleTime = 2.6f;
            const float settledSpeed = 0.35f;
            const float requiredStillTime = 0.25f;
            var elapsed = 0f;
            var still = 0f;
            while (elapsed < maxSettleTime)
            {
                elapsed += Time.deltaTime;
                RecoverEscapedPhysicsBall();
                var slow = _body.linearVelocity.magnitude < settledSpeed
                    && _body.angularVelocity.magnitude < 1.2f;
                still = slow ? still + Time.deltaTime : 0f;
                if (still > requiredStillTime) break;
                yield return null;
            }
            StopPhysics();
            IsAnimating = false;
            onComplete?.Invoke();
        }

        /// <summary>
        /// Drops the net position to BallHeight and, once bounds are set, shifts x by 0.14 toward
        /// the pitch centre. A ball beyond the low-x goal moves toward +x.
        /// </summary>
        private static Vector3 NetDropGround(Vector3 inNet)
        {
            var ground = inNet;
            ground.y = BallHeight;
            if (!float.IsInfinity(_laneMinX) && !float.IsInfinity(_laneMaxX))
            {
                var centre = (_laneMinX + _laneMaxX) * 0.5f;
                ground.x += inNet.x < centre ? NetDropPushback : -NetDropPushback;
            }
            return ground;
        }

        /// <summary>
        /// Horizontal motion eases out toward the ground point, while height follows
        /// NetDropHeightProfile scaled by the drop height above the ground.
        /// </summary>
        private static Vector3 EvaluateNetDropPosition(Vector3 start, Vector3 ground, float t)
        {
            var clamped = Mathf.Clamp01(t);
            var eased = 1f - (1f - clamped) * (1f - clamped);
            var position = Vector3.Lerp(start, ground, eased);
            var dropHeight = Mathf.Max(0f, start.y - ground.y);
            position.y = ground.y + dropHeight * NetDropHeightProfile(clamped);
            return position;
        }

        /// <summary>
        /// The ball falls along 1 - (t/0.52)², reaching the ground at 0.52. It then rebounds in a
        /// sine hump peaking at 0.2 until 0.82, and finishes with a 0.06 hump. Example: a 2-unit
        /// drop gives a 0.4 rebound and a 0.12 final hop.
        /// </summary>
        private static float NetDropHeightProfile(float t)
        {
            if (t < 0.52f)
            {
                var downward = t / 0.52f;
                return 1f - downward * downward;
            }
            if (t < 0.82f)
            {
                var rebound = Mathf.InverseLerp(0.52f, 0.82f, t);
                return 0.2f * Mathf.Sin(rebound * Mathf.PI);
            }
            var settle = Mathf.InverseLerp(0.82f, 1f, t);
            return 0.06f * Mathf.Sin(settle * Mathf.PI);
        }

        private IEnumerator NetDropRoutine(Vector3 ground, Action onComplete)
        {
            IsAnimating = true;
            var start = transform.position;
            // A shallow strike needs only a short settle; higher drops keep
            // the longer readable arc.
            var dropHeight = Mathf.Max(0f, start.y - ground.y);
            // Example: a drop of 1.15 sits halfway between 0.1 and 2.2, giving 0.6 seconds. Drops
            // outside that range clamp to 0.42 or 0.78 seconds.
            var duration = Mathf.Lerp(0.42f, 0.78f,
                Mathf.InverseLerp(0.1f, 2.2f, dropHeight));
            var elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var next = EvaluateNetDropPosition(start, ground, elapsed / duration);
                RotateForTravel(transform.position, next, 0f, 0.55f);
                transform.position = next;
                yield return null;
            }
            transform.position = ground;
            IsAnimating = false;
            onComplete?.Invoke();
        }

        /// <summary>
        /// Also stops physics, so any placement or animation call made while the ball is settling
        /// in the net freezes the body first. The renderer is looked up again if it was not cached.
        /// </summary>
        private void EnsureVisible()
        {
            StopPhysics();
            if (_ballRenderer == null) _ballRenderer = GetComponent<Renderer>();
            if (_ballRenderer != null && !_ballRenderer.enabled) _ballRenderer.enabled = true;
        }

        /// <summary>
        /// Does nothing if the body is already kinematic. Velocities are zeroed before the body is
        /// switched to kinematic, and the collider is disabled so the still ball no longer
        /// collides.
        /// </summary>
        private void StopPhysics()
        {
            if (_body == null || _body.isKinematic) return;
            _body.linearVelocity = Vector3.zero;
            _body.angularVelocity = Vector3.zero;
            _physicsVelocityBeforeStep = Vector3.zero;
            _body.isKinematic = true;
            if (_collider != null) _collider.enabled = false;
        }

        /// <summary>
        /// A shot trail always shows, while a pass trail shows only if the horizontal move exceeds
        /// 0.35. Curved flights use the shot or pass curve depending on the trail style. A lob adds
        /// a sine arc of 2 × lobArcScale, so a scale of 0.5 peaks 1 unit up at mid-flight. The
        /// target function, when given, is read every frame and again for the final snap.
        /// </summary>
        private IEnumerator GlideRoutine(Vector3 target, float duration, bool lob, TrailStyle trailStyle,
            Action onComplete, float shotCurveDirection = 0f, float shotCurveAmount = 0f,
            Func<Vector3> dynamicTarget = null, float lobArcScale = 1f)
        {
            IsAnimating = true;
            var start = transform.position;
            var horizontalDelta = target - start;
            horizontalDelta.y = 0f;
            var shouldShowTrail = trailStyle == TrailStyle.Shot || horizontalDelta.magnitude > 0.35f;
            SetTrailActive(shouldShowTrail, trailStyle);
            var elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / duration);
                var currentTarget = dynamicTarget != null ? dynamicTarget() : target;
                var position = shotCurveAmount > 0f
                    ? (trailStyle == TrailStyle.Shot
                        ? EvaluateShotPosition(start, currentTarget, t, shotCurveDirection, shotCurveAmount)
                        : EvaluatePassPosition(start, currentTarget, t, shotCurveDirection, shotCurveAmount))
                    : Vector3.Lerp(start, currentTarget, t);
                if (lob) position.y += Mathf.Sin(t * Mathf.PI) * LobArcHeight * lobArcScale;
                RotateForTravel(transform.position, position, shotCurveDirection,
                    trailStyle == TrailStyle.Shot ? 0.82f : 0.62f);
                transform.position = position;
                yield return null;
            }
            transform.position = dynamicTarget != null ? dynamicTarget() : target;
            SetTrailActive(false, trailStyle);
            IsAnimating = false;
            onComplete?.Invoke();
        }

        /// <summary>
        /// Side bias is clamped to between -1 and 1, and roll scale to between -1.6 and 1.6. Both
        /// persist until the next set or ResetSpinStyle, across later flights.
        /// </summary>
        public void SetSpinStyle(float sideBias, float rollScale)
        {
            _spinSideBias = Mathf.Clamp(sideBias, -1f, 1f);
            _spinRollScale = Mathf.Clamp(rollScale, -1.6f, 1.6f);
        }

        public void ResetSpinStyle()
        {
            SetSpinStyle(0f, 1f);
        }

        /// <summary>
        /// Rolls the ball about the horizontal axis perpendicular to its ground-plane travel. The
        /// roll is distance ÷ radius radians, converted to degrees and scaled. Example: moving 0.16
        /// with a multiplier of 0.82 turns it about 47 degrees. Side spin adds a turn about the
        /// vertical axis proportional to that angle. The per-frame velocity and spin are stored for
        /// physics handover.
        /// </summary>
        private void RotateForTravel(Vector3 from, Vector3 to, float curveDirection, float spinMultiplier)
        {
            var delta = to - from;
            delta.y = 0f;
            var distance = delta.magnitude;
            // A pass can consume several animation ticks without changing the
            // ball's discrete grid cell. That idle position must never wipe out
            // the authored ball spin for the whole remaining travel.
            if (distance < 0.0001f) return;
            var axis = Vector3.Cross(Vector3.up, delta / distance);
            var angle = (distance / VisualRadius) * 57.29578f * spinMultiplier * _spinRollScale;
            transform.Rotate(axis, angle, Space.World);
            var curveTurn = curveDirection * 0.18f + _spinSideBias * 0.26f;
            if (Mathf.Abs(curveTurn) > 0.005f)
                transform.Rotate(Vector3.up, curveTurn * Mathf.Abs(angle), Space.World);
            var deltaTime = Mathf.Max(Time.deltaTime, 0.0001f);
            // The stored velocity includes vertical motion even though the roll ignores it.
            // deltaTime is floored at 0.0001 so a zero-length frame cannot divide by zero.
            _lastFlightVelocity = (to - from) / deltaTime;
            var spinRadians = axis * (angle * Mathf.Deg2Rad)
                                       + Vector3.up * (curveTurn * Mathf.Abs(angle) * Mathf.Deg2Rad);
            _lastFlightSpin = spinRadians / deltaTime;
        }

        /// <summary>
        /// The ball sits OwnerOffset ahead of the target on the ground plane, at BallHeight,
        /// whatever the target's own height.
        /// </summary>
        private static Vector3 FeetOf(Transform target)
        {
            var position = target.position + target.forward * OwnerOffset;
            position.y = BallHeight;
            return position;
        }
    }
}
