/*
 * Tests that a finished match report survives a round trip through the local match history on disk
 * and through the stats server. The first test saves a report with a recorder holding one goal
 * clip, then reads back the list row, the full report and the clip. The second test starts the
 * server app in-process, points the stats URL at it, submits the report and its replay, and then
 * reads every list back. Coroutines are driven by pumping frames by hand until a callback fires or
 * 10 seconds pass. Both tests build their data with the shared Report and RecorderWithOneGoal
 * helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using TacticsFootball.Core;
using TacticsFootball.Game;
using TacticsFootball.Servers;
using UnityEngine;
using Xunit;

namespace TacticsFootball.Tests.Game
{
    /// <summary>
    /// The local match history on disk, and StatsClient's coroutines against the replacement stats
    /// server started in-process.
    /// </summary>
    public sealed class StatsTests
    {
        [Fact]
        public void SavedLocalMatchReadsBackWithItsGoalClips()
        {
            MatchReport report = Report();
            LocalMatchHistoryStore.Save(report, RecorderWithOneGoal());

            // The history may already hold other saved matches, so the row is picked by this
            // report's fresh id. Its scorers text lists each goal as name and minute, in the order
            // of the report's goals array.
            StatsMatchRow row = Assert.Single(LocalMatchHistoryStore.List(), r => r.matchId == report.matchId);
            Assert.Equal((2, 1, "Lewandowski 12', Zieliński 30', Kane 44'"), (row.hostScore, row.guestScore, row.scorers));
            MatchReport read = LocalMatchHistoryStore.Load(report.matchId);
            // Comparing the JsonUtility output checks every serialized field without depending on
            // how MatchReport defines equality.
            Assert.Equal(JsonUtility.ToJson(report), JsonUtility.ToJson(read));
            GoalClip clip = Assert.Single(LocalMatchHistoryStore.LoadClips(report.matchId));
            Assert.Equal(("Lewandowski", "Zieliński", 12, Team.TeamA), (clip.Scorer, clip.Assistant, clip.Minute, clip.ScoringTeam));
            // The clip keeps the single command that the recorder saw before the goal.
            Assert.Equal(MatchCommand.Select(Team.TeamA, 3), Assert.Single(clip.Commands));
            // A newly generated id was never saved, so loading it yields null rather than
            // throwing.
            Assert.Null(LocalMatchHistoryStore.Load(StatsClient.NewMatchId()));
        }

        [Fact]
        public async Task ReportSentToTheStatsServerComesBackInItsLists()
        {
            // Port 0 lets the system choose a free port, and app.Urls then reports the address the
            // server actually bound.
            WebApplication app = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--TF_UPNP_SSDP=off" });
            await app.StartAsync();
            try
            {
                // The variable pairs the stats host with the started server's address, in the form
                // host=address.
                Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://stats.lobby-host.example=" + app.Urls.First());
                var host = new GameObject("StatsTestHost").AddComponent<CoroutineHost>();
                MatchReport report = Report();
                Send(host, (sent, failed) => StatsClient.Submit(report, sent, failed));
                // Send blocks until its callback fires, so the report is stored before its replay
                // is uploaded.
                Send(host, (sent, failed) => StatsClient.SubmitReplay(report.matchId, RecorderWithOneGoal().Serialize(), sent, failed));

                StatsMatchRow[] matches = Fetch<StatsMatchRow[]>(host, (read, failed) => StatsClient.ListMatches(20, read, failed));
                StatsPlayerRow[] players = Fetch<StatsPlayerRow[]>(host, (read, failed) => StatsClient.ListPlayers(20, read, failed));
                StatsEloPlayerRow[] elo = Fetch<StatsEloPlayerRow[]>(host, (read, failed) => StatsClient.ListEloPlayers(20, read, failed));
                StatsScorerRow[] scorers = Fetch<StatsScorerRow[]>(host, (read, failed) => StatsClient.ListScorers(20, read, failed));
                MatchReport fetched = Fetch<MatchReport>(host, (read, failed) => StatsClient.FetchMatch(report.matchId, read, failed));
                List<GoalClip> clips = Fetch<List<GoalClip>>(host, (read, failed) => StatsClient.FetchReplay(report.matchId, read, failed));

                // A freshly started server holds only the match submitted here, so exactly one row
                // is expected.
                StatsMatchRow match = Assert.Single(matches);
                Assert.Equal((report.matchId, 2, 1, "Ola", "Kuba"), (match.matchId, match.hostScore, match.guestScore, match.hostName, match.guestName));
                // One win counts as 3 points in this table.
                Assert.Equal(("Ola", 1, 1, 3), (players[0].name, players[0].played, players[0].won, players[0].points));
                Assert.Equal(("Ola", 1), (elo[0].name, elo[0].position));
                // The host won, so the host's rating must rise.
                Assert.True(elo[0].ratingChange > 0);
                // Zieliński leads the scorers: one goal like Lewandowski, and his assist.
                Assert.Equal(("Zieliński", 1, 1, "Poland"), (scorers[0].name, scorers[0].goals, scorers[0].assists, scorers[0].teamName));
                // Lewandowski, Zieliński and Kane each scored, so there are three scorer rows.
                Assert.Equal(3, scorers.Length);
                Assert.Equal(JsonUtility.ToJson(report), JsonUtility.ToJson(fetched));
                Assert.Equal("Lewandowski", Assert.Single(clips).Scorer);
            }
            finally
            {
                // Running this in finally stops the server even when an assertion above fails.
                await app.StopAsync();
                await app.DisposeAsync();
            }
        }

        /// <summary>A finished 2:1 match of Poland (Ola) against England (Kuba).</summary>
        private static MatchReport Report()
        {
            return new MatchReport
            {
                matchId = StatsClient.NewMatchId(),
                hostName = "Ola",
                guestName = "Kuba",
                hostTeam = (int)NationalTeam.Poland,
                guestTeam = (int)NationalTeam.England,
                hostTeamName = NationalTeam.Poland.ToString(),
                guestTeamName = NationalTeam.England.ToString(),
                hostScore = 2,
                guestScore = 1,
                durationSeconds = 2700,
                rounds = 14,
                hostPossession = 55,
                host = new MatchReportTeam { shotsOnTarget = 4, longestShotMeters = 31, longestShotPlayer = "Lewandowski" },
                guest = new MatchReportTeam { shotsOnTarget = 2 },
                goals = new[]
                {
                    new MatchReportGoal { team = 0, scorer = "Lewandowski", assistant = "Zieliński", minute = 12 },
                    new MatchReportGoal { team = 0, scorer = "Zieliński", minute = 30 },
                    new MatchReportGoal { team = 1, scorer = "Kane", minute = 44 }
                }
            };
        }

        /// <summary>A recorder that saw one command and then one goal, so it holds one clip.</summary>
        private static GoalClipRecorder RecorderWithOneGoal()
        {
            // The fixed seed makes the default match the same on every run, so selecting player 3
            // of TeamA is accepted every time.
            MatchState state = MatchFactory.CreateDefaultMatch(seed: 13);
            var recorder = new GoalClipRecorder();
            MatchCommand select = MatchCommand.Select(Team.TeamA, 3);
            // The recorder must see the command before it is applied and the state after it, and
            // this is the order the code follows.
            recorder.BeforeCommand(state, select);
            Assert.True(MatchCommandProcessor.Apply(state, select).Accepted);
            // The OneGoal stub reports one goal, so the recorder closes a clip that holds the
            // command recorded above.
            recorder.AfterCommand(state, new OneGoal());
            return recorder;
        }

        /// <summary>Runs one of StatsClient's sending coroutines to its answer; it must succeed.</summary>
        private static void Send(MonoBehaviour host, Func<Action, Action<string>, IEnumerator> request)
        {
            bool sent = false;
            string failure = null;
            // Polling stops as soon as either callback has fired, whether it reports success or
            // failure.
            Run(host, request(() => sent = true, reason => failure = reason), () => sent || failure != null);
            Assert.Null(failure);
        }

        /// <summary>Runs one of StatsClient's reading coroutines and returns what it read.</summary>
        private static T Fetch<T>(MonoBehaviour host, Func<Action<T>, Action<string>, IEnumerator> request) where T : class
        {
            T value = null;
            string failure = null;
            // Completion is detected by a non-null value, so T is restricted to classes. A read
            // that delivers null would be reported as a timeout.
            Run(host, request(read => value = read, reason => failure = reason), () => value != null || failure != null);
            Assert.Null(failure);
            return value;
        }

        /// <summary>Runs frames until the coroutine has answered (at most 10 s).</summary>
        private static void Run(MonoBehaviour host, IEnumerator routine, Func<bool> done)
        {
            host.StartCoroutine(routine);
            Stopwatch watch = Stopwatch.StartNew();
            // Each pass runs one player-loop frame so that the coroutine advances. The 1 ms sleep
            // leaves time for the in-process server's threads.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                PlayerLoopDriver.RunFrame();
                Thread.Sleep(1);
            }
            // done is checked once more after the loop, so a timeout fails with its own message
            // instead of passing silently.
            Assert.True(done(), "The request did not answer in 10 s.");
        }

        /// <summary>
        /// Stub statistics reporting one TeamA goal by Lewandowski, assisted by Zieliński, in
        /// minute 12.
        /// </summary>
        private sealed class OneGoal : IMatchStatistics
        {
            public int GoalCount => 1;
            public GoalDetails LastGoal => new GoalDetails(Team.TeamA, "Lewandowski", "Zieliński", 12);
        }

        /// <summary>
        /// An empty component; its only role is to own the coroutines started by Run.
        /// </summary>
        private sealed class CoroutineHost : MonoBehaviour
        {
        }
    }
}
