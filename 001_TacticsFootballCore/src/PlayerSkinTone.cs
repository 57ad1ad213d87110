namespace TacticsFootball.Core
{
    /// <summary>A player's skin tone; the value is the name.</summary>
    public enum PlayerSkinTone
    {
        /// <summary>
        /// Fair is first, so it is the default value of 0.
        /// </summary>
        Fair,
        Light,
        Olive,
        Medium,
        Brown,
        Deep,
    }
}
