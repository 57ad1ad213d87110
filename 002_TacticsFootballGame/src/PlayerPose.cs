/*
 * A value type that pairs a player id with a world position and rotation.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    public struct PlayerPose
    {
        public int Id;
        public Vector3 Position;
        public Quaternion Rotation;
    }
}
