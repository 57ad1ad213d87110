namespace TacticsFootball.Core
{
    /// <summary>How strong the bot plays.</summary>
    public enum AiDifficulty
    {
        /// <summary>
        /// Easy is first, so it is the default value of 0.
        /// </summary>
        Easy,
        Normal,
    }
}
