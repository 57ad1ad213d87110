namespace TacticsFootball.Core
{
    /// <summary>The defender's position relative to the ball carrier's facing when a
    /// block is attempted — front, a 45 degree diagonal, side, or behind.</summary>
    public enum BlockApproach
    {
        /// <summary>
        /// Front is first, so it is the default value of 0.
        /// </summary>
        Front,
        Diagonal,
        Side,
        Behind,
    }
}
