namespace TacticsFootball.Core
{
    /// <summary>How a goal went in: directly, off the post, or off the crossbar.</summary>
    public enum ShotGoalKind { Direct, Post, Crossbar }

    /// <summary>How a shot missed (including Post/Crossbar), kept distinct from
    /// <see cref="PassOutcome.Failed"/>.</summary>
    public enum ShotMissKind { None, Post, Crossbar, High, Wide }

    /// <summary>The resolved outcome of a shot — distinct from passing's
    /// <c>PassOutcome</c>.</summary>
    public enum ShotOutcome
    {
        /// <summary>
        /// OffTarget is first, so an unset outcome reads as OffTarget, not Rejected.
        /// </summary>
        OffTarget,
        BlockedLoose,
        BlockedDefender,
        Caught,
        Deflected,
        Goal,
        /// <summary>The shot was rejected.</summary>
        Rejected,
    }

    /// <summary>Why a shot attempt was refused.</summary>
    public enum ShotRejection
    {
        /// <summary>
        /// None is first, so an unset rejection reads as no refusal.
        /// </summary>
        None,
        NoSelection,
        SelectedHasNoBall,
        NotEnoughActionPoints,
        /// <summary>
        /// The refusals below None name one failed precondition each; the last four carry their own
        /// summaries.
        /// </summary>
        OutsideOpponentHalf,
        InvalidGoalTarget,
        /// <summary>The shot is a lob and the selected player's skill is too low for it.</summary>
        LobSkillTooLow,
        /// <summary>The keeper stands too close to the goal line.</summary>
        KeeperTooCloseToGoalLine,
        /// <summary>The shooter stands too far from the keeper.</summary>
        ShooterTooFarFromKeeper,
        /// <summary>The keeper is not ahead of the shooter.</summary>
        KeeperNotAheadOfShooter,
    }
}
