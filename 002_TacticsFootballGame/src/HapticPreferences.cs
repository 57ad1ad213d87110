using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Controller and trackpad vibration switch and strength (1 to 10), kept in PlayerPrefs; on at
    /// full strength by default.
    /// </summary>
    public static class HapticPreferences
    {
        private const string EnabledKey = "TacticsFootball.Haptics.Enabled";
        private const string StrengthKey = "TacticsFootball.Haptics.Strength";
        private const int MaximumLevel = 10;

        public static bool Enabled
        {
            get => PlayerPrefs.GetInt(EnabledKey, 1) != 0;
            set
            {
                PlayerPrefs.SetInt(EnabledKey, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>Stored clamped to 1..10.</summary>
        public static int StrengthLevel
        {
            get => Mathf.Clamp(PlayerPrefs.GetInt(StrengthKey, MaximumLevel), 1, MaximumLevel);
            set
            {
                PlayerPrefs.SetInt(StrengthKey, Mathf.Clamp(value, 1, MaximumLevel));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Scale for motor and trackpad strength: level 5 gives 0.5; switched off gives 0, which
        /// the players of feedback treat as silence.
        /// </summary>
        public static float Multiplier => Enabled ? StrengthLevel / (float)MaximumLevel : 0f;
    }
}
