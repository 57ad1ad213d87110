using System;
using System.IO;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The player's career totals, one JsonUtility file under Application.persistentDataPath. The
    /// player is always TeamA in a local match, so TeamA's figures are the player's.
    /// </summary>
    public static class CareerStatisticsStore
    {
        private const string FileName = "career-statistics.json";

        private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        /// <summary>
        /// The stored totals; empty totals when nothing is stored yet or the file cannot be read.
        /// </summary>
        public static CareerStatisticsData Load()
        {
            try
            {
                if (!File.Exists(FilePath)) return new CareerStatisticsData();
                return JsonUtility.FromJson<CareerStatisticsData>(File.ReadAllText(FilePath)) ?? new CareerStatisticsData();
            }
            catch (Exception exception) when (exception is IOException || exception is ArgumentException)
            {
                Debug.LogWarning("Nie udało się odczytać statystyk kariery: " + exception.Message);
                return new CareerStatisticsData();
            }
        }

        /// <summary>
        /// Adds one finished match to the stored totals, saves them and returns the new totals.
        /// Goals are counted from the statistics' goal list, so they match the goals shown after
        /// the match.
        /// </summary>
        public static CareerStatisticsData CommitMatch(MatchStatistics statistics, NationalTeam playerTeam, NationalTeam computerTeam)
        {
            CareerStatisticsData career = Load();
            int goalsFor = 0;
            int goalsAgainst = 0;
            foreach (GoalRecord goal in statistics.Goals)
            {
                if (goal.Team == Team.TeamA) goalsFor++;
                else goalsAgainst++;
            }

            career.MatchesPlayed++;
            career.GoalsFor += goalsFor;
            career.GoalsAgainst += goalsAgainst;
            career.ShotsOnTarget += statistics.TeamA.ShotsOnTarget;
            career.CompletedPasses += statistics.TeamA.CompletedPasses;
            career.TacklesWon += statistics.TeamA.TacklesWon;
            CareerStatisticsData.TeamRecord record = career.For(playerTeam);
            record.Played++;
            if (goalsFor > goalsAgainst)
            {
                career.Wins++;
                record.Won++;
                if (goalsFor - goalsAgainst > career.BiggestWinFor - career.BiggestWinAgainst)
                {
                    career.BiggestWinFor = goalsFor;
                    career.BiggestWinAgainst = goalsAgainst;
                    career.BiggestWinOpponent = computerTeam;
                }
            }
            else if (goalsFor < goalsAgainst)
            {
                career.Losses++;
            }

            try
            {
                File.WriteAllText(FilePath, JsonUtility.ToJson(career));
            }
            catch (IOException exception)
            {
                // The totals of this match are still shown; only keeping them failed.
                Debug.LogWarning("Nie udało się zapisać statystyk kariery: " + exception.Message);
            }
            return career;
        }
    }
}
