using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The one source every consumer of the juggler's footwork reads: the
    /// figure's two-leg hop, the held ball's lift, its lateral sway and the
    /// active foot. Because all are functions of the same phase, they can
    /// only move together.
    /// </summary>
    public static class JuggleRhythm
    {
        public static float HopDuration => 0.68295497f;

        /// <summary>
        /// 0 at the start of each hop, rising toward 1 at its end. Mathf.Repeat also keeps negative
        /// times in that range.
        /// </summary>
        public static float HopProgress(float time) =>
            Mathf.Repeat(time, HopDuration) / HopDuration;

        // Eased up to the apex and back, centred on mid-hop: from 0.1 at the
        // ends of the hop to 0.76 at its apex.
        public static float BallLift(float time)
        {
            float u = HopProgress(time);
            // 4u(1−u) peaks at 1 when u = 0.5, so the lift runs 0.1 → 0.76 → 0.1.
            return 0.1f + 0.66f * (4f * u * (1f - u));
        }

        // Swings smoothly from one side to the other over each hop, alternating
        // the side every hop.
        public static float Lateral(float time)
        {
            float u = HopProgress(time);
            // Hop index parity: even hops swing from -1 to +1, odd hops from +1 back to -1, so the
            // sway is continuous across hop boundaries.
            float side = (Mathf.FloorToInt(time / HopDuration) & 1) == 0 ? -1f : 1f;
            float eased = u * u * (3f - 2f * u);
            return Mathf.Lerp(side, -side, eased);
        }

        // Highest at the ends of the hop, zero at mid-hop.
        public static float LegLift(float time)
        {
            float u = Mathf.Abs(HopProgress(time) * 2f - 1f);
            return u * u * u;
        }

        public static int ActiveFoot(float time)
        {
            float u = HopProgress(time);
            // Switches at mid-hop and again at each new hop, e.g. at u 0.2 of hop 3 the foot is 1,
            // and at u 0.7 of hop 3 it is 0.
            return (Mathf.FloorToInt(time / HopDuration) + (u >= 0.5f ? 1 : 0)) & 1;
        }
    }
}
