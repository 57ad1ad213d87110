/*
 * Fourteen national teams. RelaySession.Create sends the chosen one cast to int, so reordering the
 * members changes the value sent.
 */
namespace TacticsFootball.Game
{
    public enum NationalTeam
    {
        Italy,
        England,
        Norway,
        Spain,
        Poland,
        Argentina,
        France,
        Morocco,
        Belgium,
        Switzerland,
        Brazil,
        Portugal,
        Netherlands,
        Mexico
    }
}
