using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Finished local matches kept under Application.persistentDataPath/MatchHistory: each match's
    /// MatchReport as &lt;matchId&gt;.json, its goal clips as &lt;matchId&gt;.goals (the recorder's
    /// TFGOALS1 text), and an index of list rows, newest first, in the shape the stats server
    /// gives for its match list, so the screen shows both lists alike.
    /// </summary>
    public static class LocalMatchHistoryStore
    {
        private const string FolderName = "MatchHistory";
        private const string IndexFileName = "matches.json";
        /// <summary>The oldest matches beyond this many are deleted with their clips.</summary>
        private const int MaxMatches = 50;

        private static string Folder => Path.Combine(Application.persistentDataPath, FolderName);

        /// <summary>
        /// Stores the report and, when the recorder caught any goal, the clips; then puts the
        /// match at the top of the list.
        /// </summary>
        public static void Save(MatchReport report, GoalClipRecorder recorder)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(ReportPath(report.matchId), JsonUtility.ToJson(report));
                if (recorder != null && recorder.Clips.Count > 0)
                    File.WriteAllText(ClipsPath(report.matchId), recorder.Serialize());

                var rows = new List<StatsMatchRow>(List());
                rows.Insert(0, RowFor(report, DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
                while (rows.Count > MaxMatches)
                {
                    StatsMatchRow oldest = rows[rows.Count - 1];
                    rows.RemoveAt(rows.Count - 1);
                    File.Delete(ReportPath(oldest.matchId));
                    File.Delete(ClipsPath(oldest.matchId));
                }
                File.WriteAllText(Path.Combine(Folder, IndexFileName),
                    JsonUtility.ToJson(new StatsMatchesResponse { matches = rows.ToArray() }));
            }
            catch (IOException exception)
            {
                Debug.LogWarning("Nie udało się zapisać meczu w historii: " + exception.Message);
            }
        }

        /// <summary>The stored matches, newest first; empty when none are stored.</summary>
        public static StatsMatchRow[] List()
        {
            StatsMatchesResponse index = Read<StatsMatchesResponse>(Path.Combine(Folder, IndexFileName));
            return index?.matches ?? Array.Empty<StatsMatchRow>();
        }

        /// <summary>The stored report of one match, or null when it is not stored.</summary>
        public static MatchReport Load(string matchId)
        {
            MatchReport report = Read<MatchReport>(ReportPath(matchId));
            return report == null || string.IsNullOrEmpty(report.matchId) ? null : report;
        }

        /// <summary>The match's goal clips; empty when it has none or they cannot be read.</summary>
        public static List<GoalClip> LoadClips(string matchId)
        {
            string path = ClipsPath(matchId);
            if (!File.Exists(path)) return new List<GoalClip>();
            return GoalClip.TryDeserializeAll(File.ReadAllText(path), out List<GoalClip> clips) ? clips : new List<GoalClip>();
        }

        /// <summary>
        /// A list row made from a report; scorers reads "Scorer 12', Scorer 40'" in goal order, as
        /// the stats server writes it.
        /// </summary>
        private static StatsMatchRow RowFor(MatchReport report, long playedAt)
        {
            var scorers = new StringBuilder();
            foreach (MatchReportGoal goal in report.goals)
            {
                if (scorers.Length > 0) scorers.Append(", ");
                scorers.Append(goal.scorer).Append(' ').Append(goal.minute).Append('\'');
            }
            return new StatsMatchRow
            {
                matchId = report.matchId,
                playedAt = playedAt,
                hostScore = report.hostScore,
                guestScore = report.guestScore,
                hostTeam = report.hostTeam,
                guestTeam = report.guestTeam,
                durationSeconds = report.durationSeconds,
                hostName = report.hostName,
                guestName = report.guestName,
                hostTeamName = report.hostTeamName,
                guestTeamName = report.guestTeamName,
                scorers = scorers.ToString()
            };
        }

        private static T Read<T>(string path) where T : class
        {
            try
            {
                return File.Exists(path) ? JsonUtility.FromJson<T>(File.ReadAllText(path)) : null;
            }
            catch (Exception exception) when (exception is IOException || exception is ArgumentException)
            {
                Debug.LogWarning("Nie udało się odczytać historii meczów: " + exception.Message);
                return null;
            }
        }

        private static string ReportPath(string matchId) => Path.Combine(Folder, matchId + ".json");

        private static string ClipsPath(string matchId) => Path.Combine(Folder, matchId + ".goals");
    }
}
