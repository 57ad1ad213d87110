// Stand-in for the game's global statistics service (not any real server's code): written from the
// game's client, StatsClient.cs, StatsResponses.cs, MatchLeagues.cs (StatsPlayerRow,
// StatsEloPlayerRow), and EloRating in MatchModes.cs. Reports are kept in memory; every list is
// computed from the stored reports on each request.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace TacticsFootball.Servers
{
    /// <summary>
    /// Match reports, goal replays and the tables made from them, under <c>/tf-lobby/v1</c>.
    /// </summary>
    public sealed class Stats
    {
        const string Base = "/tf-lobby/v1";
        const int DefaultRating = 1000;
        const double KFactor = 32.0;
        const double BaseStrength = 80.0;

        /// <summary>
        /// Team strengths by NationalTeam value (the enum's order), as the game's
        /// NationalTeams.TeamStrengths holds them; EloRating scales ratings by strength / 80.
        /// </summary>
        static readonly double[] TeamStrengths =
        {
            85.2, 83.7, 81.5, 84.3, 79.8, 86.1, 82.9, 78.4, 83.1, 76.9, 87.3, 85.6, 80.2, 75.3
        };

        readonly object _gate = new object();
        readonly List<StoredMatch> _matches = new List<StoredMatch>();
        readonly Dictionary<string, StoredMatch> _byId = new Dictionary<string, StoredMatch>();

        public void Map(WebApplication app)
        {
            app.MapPost(Base + "/matches", SubmitMatch);
            app.MapPost(Base + "/matches/{id}/replay", SubmitReplay);
            app.MapGet(Base + "/matches/{id}/replay", GetReplay);
            app.MapGet(Base + "/stats/players", context => ServerApp.WriteJson(context, 200,
                new JsonObject { ["players"] = Players(ServerApp.Limit(context, 50, 500)) }));
            app.MapGet(Base + "/elo-ranking", context => ServerApp.WriteJson(context, 200,
                new JsonObject { ["eloPlayers"] = EloPlayers(ServerApp.Limit(context, 50, 500)) }));
            app.MapGet(Base + "/stats/scorers", context => ServerApp.WriteJson(context, 200,
                new JsonObject { ["scorers"] = Scorers(ServerApp.Limit(context, 50, 500)) }));
            app.MapGet(Base + "/stats/records", context => ServerApp.WriteJson(context, 200,
                new JsonObject { ["records"] = Records() }));
            app.MapGet(Base + "/stats/matches", context => ServerApp.WriteJson(context, 200,
                new JsonObject { ["matches"] = Matches(ServerApp.Limit(context, 20, 500)) }));
            app.MapGet(Base + "/stats/match", GetMatch);
        }

        async Task SubmitMatch(HttpContext context)
        {
            var report = await ServerApp.ReadJson(context) as JsonObject;
            string id = ServerApp.Str(report, "matchId");
            if (report == null || id.Length == 0)
            {
                await ServerApp.WriteJson(context, 400, Error("bad_report", "Raport meczu bez matchId albo nieczytelny."));
                return;
            }
            lock (_gate)
            {
                // A report sent twice (a retried upload) is stored once.
                if (!_byId.ContainsKey(id))
                {
                    var match = new StoredMatch
                    {
                        Report = report,
                        PlayedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        Order = _matches.Count
                    };
                    _matches.Add(match);
                    _byId[id] = match;
                }
            }
            await ServerApp.WriteJson(context, 201, new JsonObject { ["matchId"] = id });
        }

        async Task SubmitReplay(HttpContext context)
        {
            string id = (string)context.Request.RouteValues["id"];
            string payload = await ServerApp.ReadText(context);
            if (!payload.StartsWith("TFGOALS1\n", StringComparison.Ordinal))
            {
                await ServerApp.WriteJson(context, 400, Error("bad_replay", "Powtórka nie jest w formacie TFGOALS1."));
                return;
            }
            bool stored;
            lock (_gate)
            {
                StoredMatch match;
                stored = _byId.TryGetValue(id, out match);
                if (stored) match.Replay = payload;
            }
            if (!stored)
            {
                await ServerApp.WriteJson(context, 404, Error("match_not_found", "Nie ma meczu o tym id."));
                return;
            }
            await ServerApp.WriteJson(context, 201, new JsonObject { ["matchId"] = id });
        }

        async Task GetReplay(HttpContext context)
        {
            string id = (string)context.Request.RouteValues["id"];
            string replay = null;
            lock (_gate)
            {
                StoredMatch match;
                if (_byId.TryGetValue(id, out match)) replay = match.Replay;
            }
            if (replay == null)
            {
                await ServerApp.WriteJson(context, 404, Error("replay_not_found", "Ten mecz nie ma zapisanych powtórek."));
                return;
            }
            await ServerApp.WriteText(context, 200, "text/plain; charset=utf-8", replay);
        }

        async Task GetMatch(HttpContext context)
        {
            string id = context.Request.Query["id"].ToString();
            JsonNode report = null;
            lock (_gate)
            {
                StoredMatch match;
                if (_byId.TryGetValue(id, out match)) report = match.Report.DeepClone();
            }
            if (report == null)
            {
                await ServerApp.WriteJson(context, 404, Error("match_not_found", "Nie znaleziono raportu tego meczu."));
                return;
            }
            await ServerApp.WriteJson(context, 200, report);
        }

        /// <summary>
        /// The stored matches oldest first (the order they were played in).
        /// </summary>
        List<StoredMatch> Snapshot()
        {
            lock (_gate)
            {
                return _matches.ToList();
            }
        }

        /// <summary>
        /// League table per player name: 3 points a win, 1 a draw; ordered by points, goal
        /// difference, goals scored, then name.
        /// </summary>
        JsonArray Players(int limit)
        {
            var table = new Dictionary<string, PlayerTotals>(StringComparer.OrdinalIgnoreCase);
            foreach (var match in Snapshot())
            {
                var r = match.Report;
                AddResult(table, Name(r, "hostName"), ServerApp.Int(r, "hostScore"), ServerApp.Int(r, "guestScore"), true, match);
                AddResult(table, Name(r, "guestName"), ServerApp.Int(r, "guestScore"), ServerApp.Int(r, "hostScore"), false, match);
            }
            var rows = new JsonArray();
            foreach (var p in table.Values
                .OrderByDescending(p => p.Points)
                .ThenByDescending(p => p.GoalsFor - p.GoalsAgainst)
                .ThenByDescending(p => p.GoalsFor)
                .ThenBy(p => p.Name, StringComparer.Ordinal)
                .Take(limit))
            {
                rows.Add(new JsonObject
                {
                    ["name"] = p.Name,
                    ["played"] = p.Played,
                    ["won"] = p.Won,
                    ["lost"] = p.Lost,
                    ["goalsFor"] = p.GoalsFor,
                    ["goalsAgainst"] = p.GoalsAgainst,
                    ["points"] = p.Points
                });
            }
            return rows;
        }

        static void AddResult(Dictionary<string, PlayerTotals> table, string name, int scored, int conceded, bool home, StoredMatch match)
        {
            if (name.Length == 0) return;
            PlayerTotals p;
            if (!table.TryGetValue(name, out p))
            {
                p = new PlayerTotals { Name = name };
                table[name] = p;
            }
            p.Played++;
            if (home) p.HomeMatches++;
            else p.AwayMatches++;
            if (scored > conceded)
            {
                p.Won++;
                p.Points += 3;
            }
            else if (scored < conceded)
            {
                p.Lost++;
            }
            else
            {
                p.Points += 1;
            }
            p.GoalsFor += scored;
            p.GoalsAgainst += conceded;
        }

        /// <summary>
        /// Elo ranking replayed over every stored match in order, each player starting at 1000,
        /// with the game's EloRating formula. ratingChange is the player's change in his last
        /// match; positionChange and new compare with the ranking before the latest stored match
        /// (positive = moved up); the averages are over the player's position and rating after each
        /// of his matches.
        /// </summary>
        JsonArray EloPlayers(int limit)
        {
            var players = new Dictionary<string, PlayerTotals>(StringComparer.OrdinalIgnoreCase);
            var matches = Snapshot();
            // Matches without two distinct names are not rated.
            matches.RemoveAll(m => Name(m.Report, "hostName").Length == 0 || Name(m.Report, "guestName").Length == 0
                || string.Equals(Name(m.Report, "hostName"), Name(m.Report, "guestName"), StringComparison.OrdinalIgnoreCase));
            var previousPositions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < matches.Count; i++)
            {
                var r = matches[i].Report;
                string hostName = Name(r, "hostName");
                string guestName = Name(r, "guestName");
                if (i == matches.Count - 1) previousPositions = Positions(players.Values);
                int hostScore = ServerApp.Int(r, "hostScore");
                int guestScore = ServerApp.Int(r, "guestScore");
                AddResult(players, hostName, hostScore, guestScore, true, matches[i]);
                AddResult(players, guestName, guestScore, hostScore, false, matches[i]);
                var host = players[hostName];
                var guest = players[guestName];
                int hostRating = host.Rating;
                int guestRating = guest.Rating;
                var change = ChangeForMatch(hostRating, guestRating, ServerApp.Int(r, "hostTeam"), ServerApp.Int(r, "guestTeam"), hostScore, guestScore);
                host.RatingChange = change.Item1;
                guest.RatingChange = change.Item2;
                host.Rating = hostRating + change.Item1;
                guest.Rating = guestRating + change.Item2;
                var positions = Positions(players.Values);
                foreach (var p in new[] { host, guest })
                {
                    p.PositionSum += positions[p.Name];
                    p.RatingSum += p.Rating;
                }
            }
            var current = Positions(players.Values);
            var rows = new JsonArray();
            foreach (var p in Ranked(players.Values).Take(limit))
            {
                int before;
                bool isNew = !previousPositions.TryGetValue(p.Name, out before);
                int position = current[p.Name];
                rows.Add(new JsonObject
                {
                    ["name"] = p.Name,
                    ["rating"] = p.Rating,
                    ["position"] = position,
                    ["averagePosition"] = Math.Round(p.PositionSum / (double)p.Played, 2),
                    ["averageRating"] = Math.Round(p.RatingSum / (double)p.Played, 2),
                    ["ratingChange"] = p.RatingChange,
                    ["positionChange"] = isNew ? 0 : before - position,
                    ["new"] = isNew,
                    ["matches"] = p.Played,
                    ["homeMatches"] = p.HomeMatches,
                    ["awayMatches"] = p.AwayMatches,
                    ["wonMatches"] = p.Won,
                    ["lostMatches"] = p.Lost,
                    ["goalsFor"] = p.GoalsFor,
                    ["goalsAgainst"] = p.GoalsAgainst
                });
            }
            return rows;
        }

        static IEnumerable<PlayerTotals> Ranked(IEnumerable<PlayerTotals> players)
        {
            return players.OrderByDescending(p => p.Rating).ThenBy(p => p.Name, StringComparer.Ordinal);
        }

        static Dictionary<string, int> Positions(IEnumerable<PlayerTotals> players)
        {
            var positions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            int position = 0;
            foreach (var p in Ranked(players)) positions[p.Name] = ++position;
            return positions;
        }

        /// <summary>
        /// The game's EloRating.ChangeForMatch: ratings scaled by team strength / 80, logistic
        /// expectation on a 400-point scale, K = 32, win 1 / draw 0.5 / loss 0, rounded away from
        /// zero.
        /// </summary>
        public static Tuple<int, int> ChangeForMatch(int hostRating, int guestRating, int hostTeam, int guestTeam, int hostScore, int guestScore)
        {
            double hostEffective = EffectiveRating(hostRating, hostTeam);
            double guestEffective = EffectiveRating(guestRating, guestTeam);
            double hostExpected = 1.0 / (1.0 + Math.Pow(10.0, (guestEffective - hostEffective) / 400.0));
            double guestExpected = 1.0 / (1.0 + Math.Pow(10.0, (hostEffective - guestEffective) / 400.0));
            double hostActual = hostScore > guestScore ? 1.0 : hostScore == guestScore ? 0.5 : 0.0;
            double guestActual = 1.0 - hostActual;
            return Tuple.Create(
                (int)Math.Round(KFactor * (hostActual - hostExpected), MidpointRounding.AwayFromZero),
                (int)Math.Round(KFactor * (guestActual - guestExpected), MidpointRounding.AwayFromZero));
        }

        static double EffectiveRating(int rating, int team)
        {
            return team >= 0 && team < TeamStrengths.Length ? rating * (TeamStrengths[team] / BaseStrength) : rating;
        }

        /// <summary>
        /// Goals and assists per footballer and national team; matches counts the stored matches
        /// that national team played. Ordered by goals, assists, then name.
        /// </summary>
        JsonArray Scorers(int limit)
        {
            var rows = new Dictionary<string, ScorerTotals>();
            var teamMatches = new Dictionary<int, int>();
            foreach (var match in Snapshot())
            {
                var r = match.Report;
                int hostTeam = ServerApp.Int(r, "hostTeam");
                int guestTeam = ServerApp.Int(r, "guestTeam");
                teamMatches[hostTeam] = teamMatches.GetValueOrDefault(hostTeam) + 1;
                if (guestTeam != hostTeam) teamMatches[guestTeam] = teamMatches.GetValueOrDefault(guestTeam) + 1;
                foreach (var goal in Goals(r))
                {
                    bool home = ServerApp.Int(goal, "team") == 0;
                    int team = home ? hostTeam : guestTeam;
                    string teamName = ServerApp.Str(r, home ? "hostTeamName" : "guestTeamName");
                    var scorer = Scorer(rows, Name(goal, "scorer"), team, teamName);
                    if (scorer != null) scorer.Goals++;
                    var assistant = Scorer(rows, Name(goal, "assistant"), team, teamName);
                    if (assistant != null) assistant.Assists++;
                }
            }
            var result = new JsonArray();
            foreach (var s in rows.Values
                .OrderByDescending(s => s.Goals)
                .ThenByDescending(s => s.Assists)
                .ThenBy(s => s.Name, StringComparer.Ordinal)
                .Take(limit))
            {
                result.Add(new JsonObject
                {
                    ["team"] = s.Team,
                    ["goals"] = s.Goals,
                    ["assists"] = s.Assists,
                    ["matches"] = teamMatches.GetValueOrDefault(s.Team),
                    ["name"] = s.Name,
                    ["teamName"] = s.TeamName
                });
            }
            return result;
        }

        static ScorerTotals Scorer(Dictionary<string, ScorerTotals> rows, string name, int team, string teamName)
        {
            if (name.Length == 0) return null;
            string key = team + "|" + name;
            ScorerTotals row;
            if (!rows.TryGetValue(key, out row))
            {
                row = new ScorerTotals { Name = name, Team = team, TeamName = teamName };
                rows[key] = row;
            }
            return row;
        }

        /// <summary>
        /// Best single-match figures over all stored matches (the earliest holder keeps a tie).
        /// Categories: longestShot, strongestShot, longestPass, longestGoal, strongestGoal (highest
        /// value), fastestGoal (lowest positive), biggestWin (goal margin). name is the player's
        /// nickname of that side, player the footballer's name.
        /// </summary>
        JsonArray Records()
        {
            var matches = Snapshot();
            var records = new JsonArray();
            AddTeamRecord(records, matches, "longestShot", "longestShotMeters", "longestShotPlayer", "m", false);
            AddTeamRecord(records, matches, "strongestShot", "strongestShotKmh", "strongestShotPlayer", "km/h", false);
            AddTeamRecord(records, matches, "longestPass", "longestPassMeters", "longestPassPlayer", "m", false);
            AddTeamRecord(records, matches, "longestGoal", "longestGoalMeters", "longestGoalPlayer", "m", false);
            AddTeamRecord(records, matches, "strongestGoal", "strongestGoalKmh", "strongestGoalPlayer", "km/h", false);
            AddTeamRecord(records, matches, "fastestGoal", "fastestGoalSeconds", "fastestGoalPlayer", "s", true);
            StoredMatch widest = null;
            int margin = 0;
            foreach (var match in matches)
            {
                int diff = Math.Abs(ServerApp.Int(match.Report, "hostScore") - ServerApp.Int(match.Report, "guestScore"));
                if (diff > margin)
                {
                    margin = diff;
                    widest = match;
                }
            }
            if (widest != null)
            {
                bool home = ServerApp.Int(widest.Report, "hostScore") > ServerApp.Int(widest.Report, "guestScore");
                records.Add(RecordRow("biggestWin", widest, home, margin, string.Empty, string.Empty));
            }
            return records;
        }

        void AddTeamRecord(JsonArray records, List<StoredMatch> matches, string category, string valueKey, string playerKey, string unit, bool lowest)
        {
            StoredMatch best = null;
            bool bestHome = false;
            int bestValue = 0;
            foreach (var match in matches)
            {
                foreach (bool home in new[] { true, false })
                {
                    int value = ServerApp.Int(match.Report[home ? "host" : "guest"], valueKey);
                    if (value <= 0) continue;
                    if (best == null || (lowest ? value < bestValue : value > bestValue))
                    {
                        best = match;
                        bestHome = home;
                        bestValue = value;
                    }
                }
            }
            if (best == null) return;
            string player = ServerApp.Str(best.Report[bestHome ? "host" : "guest"], playerKey);
            records.Add(RecordRow(category, best, bestHome, bestValue, player, unit));
        }

        static JsonObject RecordRow(string category, StoredMatch match, bool home, int value, string player, string unit)
        {
            var r = match.Report;
            return new JsonObject
            {
                ["category"] = category,
                ["team"] = ServerApp.Int(r, home ? "hostTeam" : "guestTeam"),
                ["name"] = ServerApp.Str(r, home ? "hostName" : "guestName"),
                ["player"] = player,
                ["teamName"] = ServerApp.Str(r, home ? "hostTeamName" : "guestTeamName"),
                ["value"] = value,
                ["unit"] = unit,
                ["matchId"] = ServerApp.Str(r, "matchId"),
                ["playedAt"] = match.PlayedAt,
                ["hostScore"] = ServerApp.Int(r, "hostScore"),
                ["guestScore"] = ServerApp.Int(r, "guestScore"),
                ["hostTeam"] = ServerApp.Int(r, "hostTeam"),
                ["guestTeam"] = ServerApp.Int(r, "guestTeam"),
                ["hostName"] = ServerApp.Str(r, "hostName"),
                ["guestName"] = ServerApp.Str(r, "guestName"),
                ["hostTeamName"] = ServerApp.Str(r, "hostTeamName"),
                ["guestTeamName"] = ServerApp.Str(r, "guestTeamName")
            };
        }

        /// <summary>
        /// Newest first; scorers is the goals in order as "Scorer 12'" joined by ", ".
        /// </summary>
        JsonArray Matches(int limit)
        {
            var rows = new JsonArray();
            foreach (var match in Snapshot().OrderByDescending(m => m.PlayedAt).ThenByDescending(m => m.Order).Take(limit))
            {
                var r = match.Report;
                var scorers = new StringBuilder();
                foreach (var goal in Goals(r))
                {
                    if (scorers.Length > 0) scorers.Append(", ");
                    scorers.Append(Name(goal, "scorer")).Append(' ').Append(ServerApp.Int(goal, "minute")).Append('\'');
                }
                rows.Add(new JsonObject
                {
                    ["matchId"] = ServerApp.Str(r, "matchId"),
                    ["playedAt"] = match.PlayedAt,
                    ["hostScore"] = ServerApp.Int(r, "hostScore"),
                    ["guestScore"] = ServerApp.Int(r, "guestScore"),
                    ["hostTeam"] = ServerApp.Int(r, "hostTeam"),
                    ["guestTeam"] = ServerApp.Int(r, "guestTeam"),
                    ["durationSeconds"] = ServerApp.Int(r, "durationSeconds"),
                    ["hostName"] = ServerApp.Str(r, "hostName"),
                    ["guestName"] = ServerApp.Str(r, "guestName"),
                    ["hostTeamName"] = ServerApp.Str(r, "hostTeamName"),
                    ["guestTeamName"] = ServerApp.Str(r, "guestTeamName"),
                    ["scorers"] = scorers.ToString()
                });
            }
            return rows;
        }

        static IEnumerable<JsonNode> Goals(JsonObject report)
        {
            var goals = report["goals"] as JsonArray;
            return goals == null ? Enumerable.Empty<JsonNode>() : goals.Where(g => g is JsonObject);
        }

        static string Name(JsonNode node, string key)
        {
            return ServerApp.Str(node, key).Trim();
        }

        static JsonObject Error(string code, string message)
        {
            return new JsonObject { ["error"] = code, ["message"] = message };
        }

        /// <summary>
        /// One stored report with the server's receive time (unix seconds) and its goal replays.
        /// </summary>
        sealed class StoredMatch
        {
            public JsonObject Report;
            public long PlayedAt;
            public int Order;
            public string Replay;
        }

        sealed class PlayerTotals
        {
            public string Name;
            public int Played, Won, Lost, GoalsFor, GoalsAgainst, Points, HomeMatches, AwayMatches;
            public int Rating = DefaultRating;
            public int RatingChange;
            public long PositionSum, RatingSum;
        }

        sealed class ScorerTotals
        {
            public string Name, TeamName;
            public int Team, Goals, Assists;
        }
    }
}
