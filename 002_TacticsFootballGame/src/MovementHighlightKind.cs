/*
 * Four movement highlight kinds: move, opponent, loose ball and tackle.
 */
namespace TacticsFootball.Game
{
    internal enum MovementHighlightKind
    {
        Move,
        Opponent,
        LooseBall,
        Tackle
    }
}
