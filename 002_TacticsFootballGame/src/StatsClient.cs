/*
 * Turns a finished match's state and statistics into a report and exchanges data with a remote
 * statistics service over HTTP. Each network method is an iterator meant to run as a Unity
 * coroutine. It builds a request, yields until the send completes, then calls the success or the
 * failure callback, if supplied. Failure receives a user-facing message. Read methods parse JSON
 * bodies with JsonUtility into response wrapper types. Match ids address the report and replay
 * endpoints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using TacticsFootball.Core;

namespace TacticsFootball.Game
{
    public static class StatsClient
    {
        /// <summary>
        /// Every request URL below is this root plus an endpoint path.
        /// </summary>
        public static string BaseUrl => "https://stats.lobby-host.example/tf-lobby/v1";

        /// <summary>
        /// Scores and round count come from the match state; everything else comes from the
        /// statistics. Team enums are stored both as integer and as name. Duration is rounded to
        /// whole seconds and floored at zero, and host possession is clamped to 0–100. A fresh id
        /// is generated per call, so building twice for one match gives two ids.
        /// </summary>
        public static MatchReport BuildReport(MatchState state, MatchStatistics statistics, string hostName, string guestName, NationalTeam hostTeam, NationalTeam guestTeam)
        {
            return new MatchReport
            {
                matchId = NewMatchId(),
                hostName = hostName,
                guestName = guestName,
                hostTeam = (int)hostTeam,
                guestTeam = (int)guestTeam,
                hostTeamName = hostTeam.ToString(),
                guestTeamName = guestTeam.ToString(),
                hostScore = state.ScoreA,
                guestScore = state.ScoreB,
                durationSeconds = Mathf.Max(0, Mathf.RoundToInt(statistics.DurationSeconds)),
                rounds = state.RoundNumber,
                hostPossession = Mathf.Clamp(statistics.PossessionPercent(Team.TeamA), 0, 100),
                host = MatchReportTeam.From(statistics.TeamA),
                guest = MatchReportTeam.From(statistics.TeamB),
                goals = BuildGoalList(statistics)
            };
        }

        /// <summary>
        /// Maps each goal in order to a report entry. The team becomes 0 for TeamA and 1 for any
        /// other value, and null names become empty strings. The minute is rounded elapsed minutes
        /// floored at 1: 30 s gives 0.5, which rounds to 0 and becomes 1. 150 s gives 2.5, which
        /// rounds to the even value 2.
        /// </summary>
        public static MatchReportGoal[] BuildGoalList(MatchStatistics statistics)
        {
            var goals = new List<MatchReportGoal>(statistics.Goals.Count);
            foreach (var goal in statistics.Goals)
            {
                goals.Add(new MatchReportGoal
                {
                    team = goal.Team == Team.TeamA ? 0 : 1,
                    scorer = goal.Scorer ?? string.Empty,
                    assistant = goal.Assistant ?? string.Empty,
                    minute = Mathf.Max(1, Mathf.RoundToInt(goal.TimeSeconds / 60f))
                });
            }

            return goals.ToArray();
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens or braces.
        /// </summary>
        public static string NewMatchId() => Guid.NewGuid().ToString("N");
        /// <summary>
        /// Posts the report as JSON with the 8-second timeout set by JsonRequest. Any non-success
        /// result, whether a connection failure or an HTTP error status, goes to failure via
        /// FriendlyError.
        /// </summary>
        public static IEnumerator Submit(MatchReport report, Action success, Action<string> failure)
        {
            // The using declaration disposes the request when the coroutine ends, after the
            // callback has run.
            using var request = JsonRequest($"{BaseUrl}/matches", "POST", report);
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success) failure?.Invoke(FriendlyError(request));
            else success?.Invoke();
        }

        /// <summary>
        /// Uploads the replay text as raw UTF-8 with a 12-second timeout, longer than the JSON
        /// calls. The match id goes into the path unescaped.
        /// </summary>
        public static IEnumerator SubmitReplay(string matchId, string payload, Action success, Action<string> failure)
        {
            var body = Encoding.UTF8.GetBytes(payload);
            using var request = new UnityWebRequest($"{BaseUrl}/matches/{matchId}/replay", "POST")
            {
                uploadHandler = new UploadHandlerRaw(body),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 12
            };
            request.SetRequestHeader("Content-Type", "text/plain; charset=utf-8");
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success) failure?.Invoke(FriendlyError(request));
            else success?.Invoke();
        }

        /// <summary>
        /// A 404 gets its own no-replays message, and other errors use FriendlyError. A body that
        /// TryDeserializeAll rejects reports a read failure instead of reaching success.
        /// </summary>
        public static IEnumerator FetchReplay(string matchId, Action<List<GoalClip>> success, Action<string> failure)
        {
            using var request = UnityWebRequest.Get($"{BaseUrl}/matches/{matchId}/replay");
            request.timeout = 12;
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success) { failure?.Invoke(request.responseCode == 404 ? "Ten mecz nie ma zapisanych powtórek." : FriendlyError(request)); yield break; }
            if (!GoalClip.TryDeserializeAll(request.downloadHandler.text, out var clips)) { failure?.Invoke("Nie udało się odczytać powtórki."); yield break; }
            success?.Invoke(clips);
        }

        /// <summary>
        /// The limit is passed into the query string unchecked.
        /// </summary>
        public static IEnumerator ListPlayers(int limit, Action<StatsPlayerRow[]> success, Action<string> failure)
        {
            using var request = UnityWebRequest.Get($"{BaseUrl}/stats/players?limit={limit}");
            request.timeout = 8;
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success) { failure?.Invoke(FriendlyError(request)); yield break; }
            // JsonUtility needs an object at the top level, so the rows are read through a wrapper
            // type's array field.
            var response = JsonUtility.FromJson<StatsPlayersResponse>(request.downloadHandler.text);
            // A null response or missing array becomes an empty array, so success never receives
            // null.
            success?.Invoke(response?.players ?? Array.Empty<StatsPlayerRow>());
        }

        /// <summary>
        /// Same pattern as ListPlayers, reading the eloPlayers field of the ranking response.
        /// </summary>
        public static IEnumerator ListEloPlayers(int limit, Action<StatsEloPlayerRow[]> success, Action<string> failure)
        {
            using var request = UnityWebRequest.Get($"{BaseUrl}/elo-ranking?limit={limit}");
            request.timeout = 8;
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success) { failure?.Invoke(FriendlyError(request)); yield break; }
            var response = JsonUtility.FromJson<StatsEloPlayersResponse>(request.downloadHandler.text);
            success?.Invoke(response?.eloPlayers ?? Array.Empty<StatsEloPlayerRow>());
        }

        public static IEnumerator ListScorers(int limit, Action<StatsScorerRow[]> success, Action<string> failure)
        {
            using var request = UnityWebRequest.Get($"{BaseUrl}/stats/scorers?limit={limit}");
            request.timeout = 8;
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success) { failure?.Invoke(FriendlyError(request)); yield break; }
            var response = JsonUtility.FromJson<StatsScorersResponse>(request.downloadHandler.text);
            success?.Invoke(response?.scorers ?? Array.Empty<StatsScorerRow>());
        }

        /// <summary>
        /// Unlike the other list calls, records take no limit.
        /// </summary>
        public static IEnumerator ListRecords(Action<StatsRecordRow[]> success, Action<string> failure)
        {
            using var request = UnityWebRequest.Get($"{BaseUrl}/stats/records");
            request.timeout = 8;
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success) { failure?.Invoke(FriendlyError(request)); yield break; }
            var response = JsonUtility.FromJson<StatsRecordsResponse>(request.downloadHandler.text);
            success?.Invoke(response?.records ?? Array.Empty<StatsRecordRow>());
        }

        public static IEnumerator ListMatches(int limit, Action<StatsMatchRow[]> success, Action<string> failure)
        {
            using var request = UnityWebRequest.Get($"{BaseUrl}/stats/matches?limit={limit}");
            request.timeout = 8;
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success) { failure?.Invoke(FriendlyError(request)); yield break; }
            var response = JsonUtility.FromJson<StatsMatchesResponse>(request.downloadHandler.text);
            success?.Invoke(response?.matches ?? Array.Empty<StatsMatchRow>());
        }

        /// <summary>
        /// The id is URL-escaped because it travels as a query value; a null id is sent as empty.
        /// </summary>
        public static IEnumerator FetchMatch(string matchId, Action<MatchReport> success, Action<string> failure)
        {
            string encodedId = UnityWebRequest.EscapeURL(matchId ?? string.Empty);
            using var request = UnityWebRequest.Get($"{BaseUrl}/stats/match?id={encodedId}");
            request.timeout = 8;
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                failure?.Invoke(request.responseCode == 404 ? "Nie znaleziono raportu tego meczu." : FriendlyError(request));
                yield break;
            }

            var report = JsonUtility.FromJson<MatchReport>(request.downloadHandler.text);
            // JsonUtility leaves absent fields at their defaults, so a body without a matchId is
            // treated as unreadable rather than as a report.
            if (report == null || string.IsNullOrEmpty(report.matchId))
            {
                failure?.Invoke("Nie udało się odczytać statystyk meczu.");
                yield break;
            }

            success?.Invoke(report);
        }

        /// <summary>
        /// The returned request is not yet sent; the caller sends and disposes it. Only fields
        /// JsonUtility serializes reach the body.
        /// </summary>
        static UnityWebRequest JsonRequest(string url, string method, object value)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonUtility.ToJson(value));
            var request = new UnityWebRequest(url, method)
            {
                uploadHandler = new UploadHandlerRaw(body),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 8
            };
            request.SetRequestHeader("Content-Type", "application/json");
            return request;
        }

        /// <summary>
        /// responseCode stays 0 when no HTTP response arrived. A positive code such as 500 yields a
        /// message quoting it, while 0 yields the could-not-connect message.
        /// </summary>
        static string FriendlyError(UnityWebRequest request) => request.responseCode > 0 ? $"Serwer statystyk odpowiedział błędem {request.responseCode}." : "Nie udało się połączyć z serwerem statystyk.";
    }
}
