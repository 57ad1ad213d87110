/*
 * Six retro button variants; Green comes first and is the default value.
 */
namespace TacticsFootball.Game
{
    public enum RetroButtonVariant
    {
        Green,
        Blue,
        Neutral,
        Danger,
        Gold,
        Selected
    }
}
