/*
 * Three stand sections (left, center and right); Left is the default value.
 */
namespace TacticsFootball.Game
{
    internal enum StandSection
    {
        Left,
        Center,
        Right
    }
}
