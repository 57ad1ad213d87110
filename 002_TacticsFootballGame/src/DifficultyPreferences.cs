using System;
using UnityEngine;
using TacticsFootball.Core;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The computer opponent's difficulty, kept in PlayerPrefs by name so a reordered enum keeps
    /// the choice; Normal until one is saved or when the stored name is unknown.
    /// </summary>
    public static class DifficultyPreferences
    {
        private const string LevelKey = "TacticsFootball.Difficulty.Level";

        public static AiDifficulty Level
        {
            get => Enum.TryParse(PlayerPrefs.GetString(LevelKey, ""), out AiDifficulty level)
                   && Enum.IsDefined(typeof(AiDifficulty), level)
                ? level
                : AiDifficulty.Normal;
            set
            {
                PlayerPrefs.SetString(LevelKey, value.ToString());
                PlayerPrefs.Save();
            }
        }
    }
}
