namespace TacticsFootball.Core
{
    /// <summary>A player's positional role.</summary>
    public enum PlayerRole
    {
        /// <summary>
        /// Goalkeeper is first, so it is the default value of 0.
        /// </summary>
        Goalkeeper,
        Defender,
        Midfielder,
        Forward,
    }
}
