namespace TacticsFootball.Core
{
    /// <summary>Reasons an external match command was refused. <see cref="None"/> marks
    /// a command that was never checked or never refused.</summary>
    public enum CommandRejection
    {
        /// <summary>No refusal; also the default for an unchecked or valid attempt.</summary>
        None,

        /// <summary>
        /// The refusal values after None name one failed check each; their order carries no meaning
        /// in the shown code.
        /// </summary>
        MatchOver,
        NotYourTurn,
        NotYourPlayer,
        NoSuchPlayer,
        PlayerAlreadyActivated,
        ActivationCommitted,
        NoSelection,
        IllegalMove,
        MoveAlreadyUsed,
        NotEnoughActionPoints,
        IllegalPass,
        IllegalTackle,
        IllegalShot,
        CannotUndoMove,
    }
}
