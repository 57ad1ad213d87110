namespace TacticsFootball.Core
{
    /// <summary>Which kind of decision the AI answered, so an observer can name the
    /// decision without having to sniff the returned command.</summary>
    public enum AiDecision
    {
        /// <summary>Starting an activation — choosing which player to activate.</summary>
        Activation,
        /// <summary>A decision inside an activation that neither passes nor shoots.</summary>
        Move,
        /// <summary>Passing the ball.</summary>
        Pass,
        /// <summary>Shooting the ball.</summary>
        Shot,
    }
}
