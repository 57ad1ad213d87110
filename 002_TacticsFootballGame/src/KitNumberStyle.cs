/*
 * Three kit number styles; Standard comes first and is the default value.
 */
namespace TacticsFootball.Game
{
    public enum KitNumberStyle
    {
        Standard,
        Norway2026,
        Argentina2006
    }
}
