namespace TacticsFootball.Core
{
    /// <summary>Why a pass attempt was refused, beyond whether it was refused at all.
    /// Distinct from <see cref="PassOutcome.Rejected"/>: this is about a pass that is
    /// never attempted at all.</summary>
    public enum PassRejection
    {
        /// <summary>No refusal recorded.</summary>
        None,

        /// <summary>No player is selected to pass from.</summary>
        NoSelection,

        /// <summary>The selected player has no ball.</summary>
        SelectedHasNoBall,

        /// <summary>Not enough action points left for a passing action.</summary>
        NotEnoughActionPoints,

        /// <summary>The target is not a teammate of the selected player.</summary>
        NotATeammate,

        /// <summary>The target is the selected player itself.</summary>
        SamePlayer,

        /// <summary>The target lies beyond the passer's passing range.</summary>
        OutOfRange,
    }
}
