namespace TacticsFootball.Core
{
    /// <summary>The resolved outcome of a pass.</summary>
    public enum PassOutcome
    {
        /// <summary>The pass arrived at the target.</summary>
        Completed,

        /// <summary>The pass missed.</summary>
        Failed,

        /// <summary>An opponent in the pass path intercepted the ball.</summary>
        Intercepted,

        /// <summary>An opponent in the pass path deflected the ball.</summary>
        Deflected,

        /// <summary>The pass was rejected.</summary>
        Rejected,
    }
}
