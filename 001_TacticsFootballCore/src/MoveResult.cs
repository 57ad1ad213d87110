namespace TacticsFootball.Core
{
    /// <summary>The result of a move attempt.</summary>
    public enum MoveResult
    {
        /// <summary>The move was accepted.</summary>
        Success,

        /// <summary>Nothing is selected, so there is no body to move.</summary>
        NoPlayerSelected,

        /// <summary>The destination is outside the selected player's movement range.</summary>
        TargetUnreachable,

        /// <summary>Not enough action points remain for the move.</summary>
        NotEnoughActionPoints,

        /// <summary>The move step is already spent for this activation.</summary>
        MoveAlreadyUsed,
    }
}
