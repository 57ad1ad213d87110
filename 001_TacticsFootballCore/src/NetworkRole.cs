namespace TacticsFootball.Core
{
    /// <summary>Which side of the connection a peer is on.</summary>
    public enum NetworkRole
    {
        /// <summary>Runs the match locally and is authoritative.</summary>
        Host,

        /// <summary>Mirrors the host and submits its commands to the host.</summary>
        Guest,
    }
}
