/*
 * Six goalkeeper idle animation choices; None comes first and is the default value.
 */
namespace TacticsFootball.Game
{
    public enum GoalkeeperIdleAnimation
    {
        None,
        HappyIdle,
        DefendingIdle,
        DefendingIdle2,
        ReadyPose,
        HoldingBall
    }
}
