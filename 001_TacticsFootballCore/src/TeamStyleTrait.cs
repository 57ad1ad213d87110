namespace TacticsFootball.Core
{
    /// <summary>The label naming a <see cref="TeamStyle"/>'s leaning: one pole of one
    /// axis, or <see cref="Balanced"/> when every axis sits near centre.</summary>
    public enum TeamStyleTrait
    {
        /// <summary>
        /// Balanced is first, so it is the enum's default value of 0.
        /// </summary>
        Balanced,
        Possession,
        Direct,
        Cautious,
        Adventurous,
        Passive,
        Pressing,
        Narrow,
        Wide,
    }
}
