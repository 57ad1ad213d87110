/*
 * Enumerates sixteen commentary moments covering goals, shots, dribbles, passes, tackles,
 * defending, touches and kick-off; Goal is the default value.
 */
namespace TacticsFootball.Game
{
    public enum CommentaryMoment
    {
        Goal,
        ShotMissed,
        ShotStopped,
        Dribble,
        BoxEntry,
        WingRun,
        PassKey,
        PassLost,
        TackleWon,
        TackleBeaten,
        Recovery,
        KeeperCalm,
        Pressing,
        DefensiveShape,
        BadTouch,
        KickOff
    }
}
