namespace TacticsFootball.Core
{
    /// <summary>Attempt-level outcome of a tackle. <see cref="CleanWin"/>: the defender
    /// becomes the carrier. <see cref="BallLoose"/>: the defender wins the engagement but
    /// the ball stays loose.</summary>
    public enum TackleOutcome { CleanWin, BallLoose, AttackerKeeps, DefenderBeaten, Rejected }

    /// <summary>Why a tackle attempt was refused before any roll.</summary>
    public enum TackleRejection { None, NoSelection, NotEnoughActionPoints, AlreadyTackled, Weakened, NoAdjacentBallCarrier }

    /// <summary>The tackled cell's relation to the selected unit's facing: front, side,
    /// diagonal, or behind.</summary>
    public enum TackleApproach { Front, Side, Diagonal, Behind, None }
}
