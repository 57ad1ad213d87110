/*
 * Plays local matches through the Game scene with MatchScene's helpers: opening the menu, waiting
 * on frame conditions, clicking labelled buttons, pressing keys and reading the shown texts. Every
 * test ends by returning to the main menu, which ends the match and closes its log, so the next
 * test starts from the menu. The music level is restored in a finally block, and career figures
 * are compared against values loaded before the match. Logs are found by newest write time in
 * MatchLogWriter.Folder, and kits are checked by selection ring colour against
 * NationalTeams.KitsForMatch.
 */
using System.IO;
using System.Linq;
using TacticsFootball.Core;
using TacticsFootball.Game;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace TacticsFootball.Tests.Game
{
    /// <summary>
    /// A local match against the computer from the menu to the final whistle: the kick-off after
    /// the pre-match presentation, the match world, the pause menu, the match log and the end of
    /// the match, each through the Game scene as the start opens it.
    /// </summary>
    public sealed class MatchTests
    {
        [Fact]
        public void StartMatchFromTheMenuPlaysThePresentationThenKicksOff()
        {
            MatchScene.OpenMenu();
            MatchScene.Click("ROZPOCZNIJ MECZ");
            string home = NationalTeams.Kit(MatchSelection.PlayerTeam).Name;

            // The presentation comes first, and no MatchController exists while it runs; the
            // controller appears only at kick-off.
            MatchScene.RunUntil(() => MatchScene.Shows("RYWAL • KOMPUTER"), 600, "the pre-match presentation");
            Assert.True(MatchScene.Shows("VS"));
            Assert.Null(Object.FindAnyObjectByType<MatchController>());

            MatchScene.RunUntil(() => Object.FindAnyObjectByType<MatchController>() != null, 3000, "the kick-off");
            // Two frames later the presentation text is gone. The HUD shows round 1 with the home
            // side to move, the 0 : 0 score and the opening log lines.
            MatchScene.Frames(2);
            Assert.False(MatchScene.Shows("RYWAL • KOMPUTER"));
            Assert.True(MatchScene.Shows("RUNDA 1 • RUCH: " + home));
            Assert.True(MatchScene.Shows("0 : 0"));
            Assert.True(MatchScene.Shows("— Runda 1 — rozpoczyna " + home + "."));
            Assert.True(MatchScene.Shows(home + ": kliknij zawodnika, aby go aktywować."));
            MatchScene.OpenMenu();
        }

        [Fact]
        public void KickOffBlowsTheWhistleAndCrossfadesTheMusicAtTheSavedLevel()
        {
            // Level 4 scales the music by 0.4.
            AudioPreferences.MusicLevel = 4;
            try
            {
                MatchScene.StartLocalMatch();
                AudioSource[] sources = Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
                Assert.Contains(sources, source => source.name == "MatchEffectAudio" && source.isPlaying);

                // Midway through the crossfade to the home nation's theme the two music voices
                // together keep the match music's level times the saved multiplier.
                MatchScene.Frames(60);
                AudioSource[] music = sources.Where(source => source.name.StartsWith("MatchMusic")).ToArray();
                Assert.Contains(music, source => source.clip.name == "England");
                // The root of the summed squared volumes measures the two voices' combined power.
                // At level 4 it must equal 0.24 × 0.4 = 0.096, however the fade splits it between
                // them.
                Assert.Equal(0.24f * 0.4f, Mathf.Sqrt(music.Sum(source => source.volume * source.volume)), 3);
            }
            finally
            {
                // Restores the shared music level before leaving, so other tests hear music at
                // level 10.
                AudioPreferences.MusicLevel = 10;
                MatchScene.OpenMenu();
            }
        }

        [Fact]
        public void MatchWorldIsBuiltAndRestyledForTheNextPairOfTeams()
        {
            MatchScene.OpenMenu();
            MatchSelection.PlayerTeam = NationalTeam.England;
            MatchSelection.ComputerTeam = NationalTeam.Argentina;
            MatchScene.Click("ROZPOCZNIJ MECZ");
            MatchScene.RunUntil(() => Object.FindAnyObjectByType<MatchController>() != null, 3000, "the first kick-off");

            BoardView board = Object.FindAnyObjectByType<BoardView>();
            // The first match has a board with at least two goals, its markings, a ball and the
            // tabletop environment, and shows a chant for each side.
            Assert.True(board.transform.Find("Goals").childCount >= 2);
            Assert.NotNull(board.transform.Find("Markings"));
            Assert.NotNull(Object.FindAnyObjectByType<BallView>());
            Assert.NotNull(TabletopEnvironment.Current);
            Assert.True(MatchScene.Shows("COME ON ENGLAND") && MatchScene.Shows("¡VAMOS ARGENTINA!"));
            AssertKits(NationalTeam.England, NationalTeam.Argentina);

            // Escape opens the pause menu, whose button leads back to the main menu, where Italy
            // replaces England for the second match.
            InputSimulation.Press(Key.Escape);
            MatchScene.Frames(2);
            MatchScene.Click("WRÓĆ DO MENU");
            MatchScene.RunUntil(() => MatchScene.Shows("ROZPOCZNIJ MECZ"), 600, "the main menu again");
            MatchSelection.PlayerTeam = NationalTeam.Italy;
            MatchScene.Click("ROZPOCZNIJ MECZ");
            MatchScene.RunUntil(() => Object.FindAnyObjectByType<MatchController>() != null, 3000, "the second kick-off");

            // The restyled world shows Italy's chant instead of England's, and AssertKits checks
            // the new pair of kits.
            Assert.True(MatchScene.Shows("FORZA AZZURRI"));
            Assert.False(MatchScene.Shows("COME ON ENGLAND"));
            AssertKits(NationalTeam.Italy, NationalTeam.Argentina);

            // A second team change while the first restyle still runs gives both sides new players.
            MatchScene.OpenMenu();
            // The arrows on both cards are pressed one frame apart, so both sides differ from the
            // last match's pair when the third match starts.
            MatchScene.Frames(300);
            foreach (string card in new[] { "PlayerTeamCard", "ComputerTeamCard" })
            {
                MainMenuTests.Click(GameObject.Find(card).transform, "▶");
                MatchScene.Frames(1);
            }
            MatchScene.Click("ROZPOCZNIJ MECZ");
            MatchScene.RunUntil(() => Object.FindAnyObjectByType<MatchController>() != null, 3000, "the third kick-off");
            AssertKits(MatchSelection.PlayerTeam, MatchSelection.ComputerTeam);
            MatchScene.OpenMenu();
        }

        [Fact]
        public void EscapeOpensThePauseMenuAndBackToMenuEndsTheMatch()
        {
            MatchScene.StartLocalMatch();
            InputSimulation.Press(Key.Escape);
            MatchScene.Frames(2);
            Assert.True(Object.FindAnyObjectByType<GameHud>().IsPauseMenuOpen);
            Assert.True(MatchScene.Shows("PAUZA"));

            MatchScene.Click("WRÓĆ DO MENU");
            MatchScene.RunUntil(() => MatchScene.Shows("ROZPOCZNIJ MECZ"), 600, "the main menu");
            Assert.Null(Object.FindAnyObjectByType<MatchController>());
            Assert.Null(Object.FindAnyObjectByType<GameHud>());
            // Leaving through the pause menu closes the log with a line naming the unfinished
            // match's round and score.
            Assert.EndsWith("=== KONIEC ZAPISU: wyjście do menu — mecz niedokończony (runda 1, wynik 0:0) ===",
                File.ReadAllText(NewestMatchLog()).TrimEnd());
        }

        [Fact]
        public void MatchLogRecordsTheTeamsAndEachCommand()
        {
            MatchController match = MatchScene.StartLocalMatch();
            string log = NewestMatchLog();
            // The log is opened by kick-off and already names both teams.
            Assert.Contains("drużyny:  A = ANGLIA   B = ARGENTYNA", File.ReadAllText(log));

            PlayerState forward = MatchScene.Player(match, Team.TeamA, PlayerRole.Forward);
            match.SelectPlayer(forward.Id);
            // Space on the selected forward is logged with his team letter, shirt number and name,
            // next to KONIEC AKTYWACJI.
            InputSimulation.Press(Key.Space);
            MatchScene.Frames(2);
            MatchScene.OpenMenu();

            string text = File.ReadAllText(log);
            Assert.Contains($"A  #{forward.ShirtNumber} {forward.DisplayName}", text);
            Assert.Contains("KONIEC AKTYWACJI", text);
            // Going back to the menu this way closes the log with a different final line from the
            // pause-menu exit.
            Assert.EndsWith("=== KONIEC ZAPISU: opuszczenie sceny meczu ===", text.TrimEnd());
        }

        [Fact]
        public void WinningGoalBlowsTheFinalWhistleAndCommitsCareerStatistics()
        {
            CareerStatisticsData before = CareerStatisticsStore.Load();
            MatchController match = MatchScene.StartLocalMatch();
            MatchState.LiveState live = match.State.CaptureLiveState();
            // Two goals are set through the live state, so a single scored goal brings the score
            // to 3 : 0 and ends the match.
            live.ScoreA = 2;
            match.State.RestoreLiveState(live);

            // Shoot finds dice that make the shot score, so the outcome does not depend on the
            // match's seed.
            MatchScene.Shoot(match, scores: true);
            MatchScene.RunUntil(() => MatchScene.Shows("KONIEC MECZU") && MatchScene.Shows("WYGRYWA: ANGLIA"), 3000,
                                "the post-match statistics");
            Assert.True(match.State.IsMatchOver);
            Assert.True(MatchScene.Shows("ANGLIA  3 : 0  ARGENTYNA"));
            Assert.True(MatchScene.Shows("POSIADANIE"));
            Assert.True(MatchScene.Shows("Koniec spotkania!"));

            CareerStatisticsData after = CareerStatisticsStore.Load();
            // The finished match adds one match played and one win to the stored career figures.
            Assert.Equal(before.MatchesPlayed + 1, after.MatchesPlayed);
            Assert.Equal(before.Wins + 1, after.Wins);
            // Only the goal scored on the pitch is counted; the first two were set on the state.
            Assert.Equal(before.GoalsFor + 1, after.GoalsFor);
            Assert.True(MatchScene.Shows($"KARIERA: mecze {after.MatchesPlayed} • wygrane {after.Wins}"));

            MatchScene.Click("WRÓĆ DO MENU");
            MatchScene.RunUntil(() => MatchScene.Shows("ROZPOCZNIJ MECZ"), 600, "the main menu");
        }

        [Fact]
        public void TestShortcutEndsTheMatchWithoutCareerStatistics()
        {
            int played = CareerStatisticsStore.Load().MatchesPlayed;
            MatchController match = MatchScene.StartLocalMatch();
            // Typing D, U, P, A with two frames per key ends the match, yet the stored match count
            // does not change.
            foreach (Key key in new[] { Key.D, Key.U, Key.P, Key.A })
            {
                InputSimulation.Press(key);
                MatchScene.Frames(2);
            }

            Assert.True(match.State.IsMatchOver);
            Assert.True(MatchScene.Shows("KONIEC MECZU"));
            Assert.Equal(played, CareerStatisticsStore.Load().MatchesPlayed);
            MatchScene.OpenMenu();
        }

        private static void AssertKits(NationalTeam home, NationalTeam guest)
        {
            MatchKits kits = NationalTeams.KitsForMatch(home, guest);
            PlayerView[] views = Object.FindObjectsByType<PlayerView>(FindObjectsSortMode.None);
            // Eight figures are on the pitch. Each ring light takes its side's shirt colour: the
            // home kit for Team A and the guest kit for Team B.
            Assert.Equal(8, views.Length);
            foreach (PlayerView view in views)
            {
                TeamKit kit = view.Team == Team.TeamA ? kits.Home : kits.Guest;
                Assert.Equal(kit.Shirt, view.transform.Find("SelectionRing").GetComponent<Light>().color);
            }
        }

        private static string NewestMatchLog()
        {
            // Takes the newest log by write time, with ties broken by the later file name. First
            // throws if the folder holds no log.
            return new DirectoryInfo(MatchLogWriter.Folder).GetFiles("*.log")
                .OrderByDescending(file => file.LastWriteTimeUtc).ThenByDescending(file => file.Name).First().FullName;
        }
    }
}
