/*
 * Six kit colour groups; Red comes first and is the default value.
 */
namespace TacticsFootball.Game
{
    public enum KitColorGroup
    {
        Red,
        Blue,
        White,
        Dark,
        Yellow,
        Green
    }
}
