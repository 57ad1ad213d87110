namespace TacticsFootball.Core
{
    /// <summary>The side a team plays in a match.</summary>
    public enum Team
    {
        /// <summary>
        /// TeamA is first, so it is the default value of 0.
        /// </summary>
        TeamA,
        TeamB,
    }
}
