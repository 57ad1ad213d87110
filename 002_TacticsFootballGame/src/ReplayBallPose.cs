/*
 * A value type holding a ball position and rotation tagged with a time value.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    public struct ReplayBallPose
    {
        public float Time;
        public Vector3 Position;
        public Quaternion Rotation;
    }
}
