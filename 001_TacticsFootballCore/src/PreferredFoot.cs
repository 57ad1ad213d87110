namespace TacticsFootball.Core
{
    /// <summary>Which foot a player kicks with.</summary>
    public enum PreferredFoot
    {
        /// <summary>
        /// Right is first, so it is the default value of 0.
        /// </summary>
        Right,
        Left,
    }
}
