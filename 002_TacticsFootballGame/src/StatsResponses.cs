/*
 * Defines serializable data shapes for match results and statistics listings, with public fields
 * so Unity's serializer can read and write them. MatchReportTeam.From turns one team's
 * TeamMatchStatistics into whole numbers and non-null player names. A MatchReport holds two of
 * these team blocks, for host and guest, along with scores, names and goals. The row classes
 * describe entries of scorer, record and match lists, and the internal response classes each wrap
 * one array of rows, starting empty.
 */
using System;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    [Serializable]
    public sealed class MatchReportTeam
    {
        public int shotsOnTarget;
        public int shotsOffTarget;
        public int passesShort;
        public int passesLong;
        public int passesCompleted;
        public int passesFailed;
        public int tacklesAttempted;
        public int tacklesWon;
        public int interceptions;
        public int longestShotMeters;
        public string longestShotPlayer = string.Empty;
        public int strongestShotKmh;
        public string strongestShotPlayer = string.Empty;
        public int longestPassMeters;
        public string longestPassPlayer = string.Empty;
        public int longestGoalMeters;
        public string longestGoalPlayer = string.Empty;
        public int strongestGoalKmh;
        public string strongestGoalPlayer = string.Empty;
        public int fastestGoalSeconds;
        public string fastestGoalPlayer = string.Empty;

        /// <summary>
        /// Counts are copied as they are, and record values go through Round or RoundSeconds. A
        /// null player name becomes an empty string, so each name field ends up non-null.
        /// </summary>
        public static MatchReportTeam From(TeamMatchStatistics stats)
        {
            return new MatchReportTeam
            {
                longestShotMeters = Round(stats.LongestShot.Value),
                longestShotPlayer = stats.LongestShot.Player ?? string.Empty,
                strongestShotKmh = Round(stats.StrongestShot.Value),
                strongestShotPlayer = stats.StrongestShot.Player ?? string.Empty,
                longestPassMeters = Round(stats.LongestPass.Value),
                longestPassPlayer = stats.LongestPass.Player ?? string.Empty,
                longestGoalMeters = Round(stats.LongestGoal.Value),
                longestGoalPlayer = stats.LongestGoal.Player ?? string.Empty,
                strongestGoalKmh = Round(stats.StrongestGoal.Value),
                strongestGoalPlayer = stats.StrongestGoal.Player ?? string.Empty,
                fastestGoalSeconds = RoundSeconds(stats.FastestGoal.Value),
                fastestGoalPlayer = stats.FastestGoal.Player ?? string.Empty,
                shotsOnTarget = stats.ShotsOnTarget,
                shotsOffTarget = stats.ShotsOffTarget,
                passesShort = stats.ShortPasses,
                passesLong = stats.LongPasses,
                passesCompleted = stats.CompletedPasses,
                passesFailed = stats.FailedPasses,
                tacklesAttempted = stats.TacklesAttempted,
                tacklesWon = stats.TacklesWon,
                interceptions = stats.Interceptions,
            };
        }

        /// <summary>
        /// A value of zero or below gives 0, and a negative input is not rounded toward a negative
        /// number. Positive values go to Mathf.RoundToInt, so 24.6 gives 25 and 0.3 gives 0.
        /// </summary>
        static int Round(float value)
        {
            return value <= 0f ? 0 : Mathf.RoundToInt(value);
        }

        /// <summary>
        /// Positive durations are rounded but never drop below 1, so 0.3 gives 1 instead of 0. This
        /// leaves 0 only for zero or negative input, which Round treats the same way.
        /// </summary>
        static int RoundSeconds(float value)
        {
            return value <= 0f ? 0 : Mathf.Max(1, Mathf.RoundToInt(value));
        }
    }

    [Serializable]
    public sealed class MatchReport
    {
        public int hostTeam;
        public int guestTeam;
        public int hostScore;
        public int guestScore;
        public int durationSeconds;
        public int rounds;
        public int hostPossession;
        public MatchReportTeam host = new MatchReportTeam();
        public MatchReportTeam guest = new MatchReportTeam();
        /// <summary>
        /// Starts as an empty array, so a report that gets no goals can still be looped over
        /// without a null check.
        /// </summary>
        public MatchReportGoal[] goals = Array.Empty<MatchReportGoal>();
        public string matchId = string.Empty;
        public string hostName = string.Empty;
        public string guestName = string.Empty;
        public string hostTeamName = string.Empty;
        public string guestTeamName = string.Empty;
        public string version = "1";
    }

    [Serializable]
    public sealed class StatsScorerRow
    {
        public int team;
        public int goals;
        public int assists;
        public int matches;
        public string name = string.Empty;
        public string teamName = string.Empty;
    }

    [Serializable]
    public sealed class StatsRecordRow
    {
        public string category = string.Empty;
        public int team;
        public string name = string.Empty;
        public string player = string.Empty;
        public string teamName = string.Empty;
        public int value;
        public string unit = string.Empty;
        public string matchId = string.Empty;
        public long playedAt;
        public int hostScore;
        public int guestScore;
        public int hostTeam;
        public int guestTeam;
        public string hostName = string.Empty;
        public string guestName = string.Empty;
        public string hostTeamName = string.Empty;
        public string guestTeamName = string.Empty;

        /// <summary>
        /// Reads playedAt as Unix seconds and shows it in the local time zone as day.month.year
        /// hours:minutes.
        /// </summary>
        public string PlayedAtText
        {
            get
            {
                // A zero or negative timestamp counts as unset and gives empty text instead of a
                // date.
                if (playedAt <= 0L) return string.Empty;
                var date = DateTimeOffset.FromUnixTimeSeconds(playedAt).ToLocalTime();
                return date.ToString("dd.MM.yyyy HH:mm");
            }
        }

        /// <summary>
        /// Builds the holder label from the trimmed name and player fields, and a null field counts
        /// as empty.
        /// </summary>
        public string HolderText
        {
            get
            {
                var owner = (name ?? string.Empty).Trim();
                var playerName = (player ?? string.Empty).Trim();
                // With no owner name the result is empty, even when a player name is present.
                if (owner.Length == 0) return string.Empty;
                // The player is left out when it matches the owner regardless of case: name "X"
                // with player "x" gives "X". Name "X" with player "Y" gives "X (Y)".
                if (playerName.Length == 0 || string.Equals(playerName, owner, StringComparison.OrdinalIgnoreCase)) return owner;
                return owner + " (" + playerName + ")";
            }
        }
    }

    [Serializable]
    public sealed class StatsMatchRow
    {
        public string matchId = string.Empty;
        public long playedAt;
        public int hostScore;
        public int guestScore;
        public int hostTeam;
        public int guestTeam;
        public int durationSeconds;
        public string hostName = string.Empty;
        public string guestName = string.Empty;
        public string hostTeamName = string.Empty;
        public string guestTeamName = string.Empty;
        public string scorers = string.Empty;

        /// <summary>
        /// Shows the timestamp in local time as day.month hours:minutes, without the year. Unlike
        /// the record row, it has no check for a zero or negative playedAt.
        /// </summary>
        public string PlayedAtText
        {
            get
            {
                var date = DateTimeOffset.FromUnixTimeSeconds(playedAt).ToLocalTime();
                return date.ToString("dd.MM HH:mm");
            }
        }
    }

    /// <summary>
    /// Each response class holds one array field, and its name must match the key in the serialized
    /// data for the rows to be filled. The arrays start empty rather than null.
    /// </summary>
    [Serializable]
    internal sealed class StatsPlayersResponse
    {
        public StatsPlayerRow[] players = Array.Empty<StatsPlayerRow>();
    }

    [Serializable]
    internal sealed class StatsEloPlayersResponse
    {
        public StatsEloPlayerRow[] eloPlayers = Array.Empty<StatsEloPlayerRow>();
    }

    [Serializable]
    internal sealed class StatsScorersResponse
    {
        public StatsScorerRow[] scorers = Array.Empty<StatsScorerRow>();
    }

    [Serializable]
    internal sealed class StatsRecordsResponse
    {
        public StatsRecordRow[] records = Array.Empty<StatsRecordRow>();
    }

    [Serializable]
    internal sealed class StatsMatchesResponse
    {
        public StatsMatchRow[] matches = Array.Empty<StatsMatchRow>();
    }
}
