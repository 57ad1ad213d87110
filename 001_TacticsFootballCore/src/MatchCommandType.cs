namespace TacticsFootball.Core
{
    /// <summary>The set of player-issued commands a match command can carry.</summary>
    public enum MatchCommandType
    {
        /// <summary>Selects a player under the actor's control.</summary>
        SelectPlayer,

        /// <summary>Deselects whoever is currently selected.</summary>
        Deselect,

        /// <summary>Moves the selected player toward the target.</summary>
        Move,

        /// <summary>Passes the selected player's ball to the target.</summary>
        Pass,

        /// <summary>Tackles the player occupying the target.</summary>
        Tackle,

        /// <summary>Shoots the selected player's ball at the target.</summary>
        Shoot,

        /// <summary>Ends the actor's current activation.</summary>
        EndActivation,

        /// <summary>Shoots the selected player's ball at the target as a lob.</summary>
        Lob,

        /// <summary>Undoes the most recent move step of the actor's selected player's
        /// current activation.</summary>
        UndoMove,
    }
}
