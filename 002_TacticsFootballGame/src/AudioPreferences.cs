using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Music volume level (1 to 10) and the commentary bar switch, kept in PlayerPrefs. The
    /// default is level 10 with commentary on, so music plays at the mix the menu and match set.
    /// </summary>
    public static class AudioPreferences
    {
        private const string MusicLevelKey = "TacticsFootball.Audio.MusicLevel";
        private const string CommentaryKey = "TacticsFootball.Audio.Commentary";
        private const int MaximumLevel = 10;

        /// <summary>Stored clamped to 1..10.</summary>
        public static int MusicLevel
        {
            get => Mathf.Clamp(PlayerPrefs.GetInt(MusicLevelKey, MaximumLevel), 1, MaximumLevel);
            set
            {
                PlayerPrefs.SetInt(MusicLevelKey, Mathf.Clamp(value, 1, MaximumLevel));
                PlayerPrefs.Save();
            }
        }

        /// <summary>Linear share of the full music volume: level 4 gives 0.4.</summary>
        public static float MusicMultiplier => MusicLevel / (float)MaximumLevel;

        public static bool CommentaryEnabled
        {
            get => PlayerPrefs.GetInt(CommentaryKey, 1) != 0;
            set
            {
                PlayerPrefs.SetInt(CommentaryKey, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }
}
