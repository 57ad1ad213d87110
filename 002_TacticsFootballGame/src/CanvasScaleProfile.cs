/*
 * Two canvas scale profiles, one for the match and one for the main menu.
 */
namespace TacticsFootball.Game
{
    public enum CanvasScaleProfile
    {
        Match,
        MainMenu
    }
}
