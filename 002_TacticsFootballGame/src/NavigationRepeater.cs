using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Press-to-start then repeat, with direction discretised per repeat.
    ///
    /// The stick reports a continuous vector, but the board only has four
    /// directions. Applying the raw vector to every frame would let a slightly
    /// off-axis push drift the cursor diagonally (and acting on the drifted tile);
    /// discretising makes a held stick skip diagonals.
    /// Fresh presses need a firmer push than a held direction needs to keep repeating.
    /// </summary>
    public sealed class NavigationRepeater
    {
        /// <summary>
        /// Seconds before a held direction starts repeating, then one step every RepeatInterval,
        /// e.g. holding for 0.66 s gives steps at 0, 0.4 and 0.53 s.
        /// </summary>
        private const float StartDelay = 0.4f;
        private const float RepeatInterval = 0.13f;
        private const float StartThreshold = 0.55f;
        private const float HoldThreshold = 0.35f;

        private Vector2Int _held;
        private float _nextRepeatTime;

        public void Reset()
        {
            _held = Vector2Int.zero;
            _nextRepeatTime = 0f;
        }

        /// <param name="raw">Navigate value: up positive, right positive.</param>
        /// <returns>A board step (x/y ∈ {-1, 0, 1}) to apply this frame, or zero.</returns>
        public Vector2Int Poll(Vector2 raw)
        {
            Vector2Int direction = Discretize(raw);
            if (direction == Vector2Int.zero)
            {
                _held = Vector2Int.zero;
                return Vector2Int.zero;
            }

            if (direction != _held)
            {
                _held = direction;
                // Unscaled time keeps repeating at the same rate while the game is paused or
                // slowed.
                _nextRepeatTime = Time.unscaledTime + StartDelay;
                return direction;
            }

            if (Time.unscaledTime < _nextRepeatTime)
                return Vector2Int.zero;

            _nextRepeatTime = Time.unscaledTime + RepeatInterval;
            return direction;
        }

        private Vector2Int Discretize(Vector2 raw)
        {
            float x = raw.x;
            float y = raw.y;
            // A held stick keeps its direction down to 0.35, but a new push must reach 0.55.
            // Moving from one direction to another while held uses the lower threshold.
            float threshold = _held == Vector2Int.zero ? StartThreshold : HoldThreshold;
            if (Mathf.Abs(x) < threshold && Mathf.Abs(y) < threshold)
                return Vector2Int.zero;

            // Ties go to the horizontal axis, e.g. (0.6, 0.6) steps right.
            if (Mathf.Abs(x) >= Mathf.Abs(y))
                return new Vector2Int(x > 0f ? 1 : -1, 0);
            return new Vector2Int(0, y > 0f ? 1 : -1);
        }
    }
}
