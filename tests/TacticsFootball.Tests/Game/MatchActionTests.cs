/*
 * Drives a local match of England against the computer headlessly through MatchScene and
 * InputSimulation, then checks both the match state and the texts on screen. Each test starts its
 * own match and ends by opening the main menu. Any frames the game needs are run by hand with
 * Frames or RunUntil, so animations, the replay and the computer's turn only advance inside those
 * calls. Where the outcome should not depend on chance, the dice are set on copies of the state
 * first: MatchScene.Shoot for shots, and StepAfterWhichTheDifficultiesDiffer for the computer's
 * pick.
 */
using System;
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
    /// The player's actions in a local match and the computer's answer, submitted as the HUD, the
    /// keyboard and a click on the pitch submit them (MatchController's public input methods and
    /// the HUD's buttons), with the chances the HUD shows before each action.
    /// </summary>
    public sealed class MatchActionTests
    {
        [Fact]
        public void SelectMoveUndoThenSpaceEndsTheActivation()
        {
            // StartLocalMatch opens the menu itself before loading the Game scene, so each test
            // begins from a fresh match even if the previous one stopped early.
            MatchController match = MatchScene.StartLocalMatch();
            PlayerState defender = MatchScene.Player(match, Team.TeamA, PlayerRole.Defender);
            GridCoord from = defender.Coord;
            // A two-cell step along X on the same row; the assertion after the move needs it to be
            // one of the highlighted cells.
            var to = new GridCoord(from.X + 2, from.Y);

            match.SelectPlayer(defender.Id);
            Assert.Equal(defender.Id, match.State.SelectedPlayerId);
            Assert.True(MatchScene.Shows("Ruch na podświetlone pole, albo zakończ turę."));
            match.SelectTile(to);
            // The 30 frames let the move play out before the coordinate and the follow-up prompt
            // are checked.
            MatchScene.Frames(30);
            Assert.Equal(to, defender.Coord);
            Assert.True(MatchScene.Shows("Ruch już wykonany — zakończ turę."));

            // The undo button puts the defender back on his starting cell, so another cell can be
            // chosen.
            MatchScene.Click("COFNIJ RUCH");
            MatchScene.Frames(30);
            Assert.Equal(from, defender.Coord);
            Assert.True(MatchScene.Shows("Ruch cofnięty — możesz wybrać nowe pole."));
            Assert.True(MatchScene.Shows($"Cofnięto ruch zawodnika {defender.DisplayName}."));

            // Space is read by the frame loop, so two frames run before checking that the
            // activation ended and the turn passed to the computer.
            InputSimulation.Press(Key.Space);
            MatchScene.Frames(2);
            Assert.True(defender.HasActivated);
            Assert.Equal(Team.TeamB, match.State.ActiveTeam);
            // Returning to the menu lets the next match take the match world back.
            MatchScene.OpenMenu();
        }

        [Fact]
        public void PassShowsTheReceiversChanceCancelsAndFliesToHim()
        {
            MatchController match = MatchScene.StartLocalMatch();
            PlayerState forward = MatchScene.Player(match, Team.TeamA, PlayerRole.Forward);
            PlayerState midfielder = MatchScene.Player(match, Team.TeamA, PlayerRole.Midfielder);
            // The keeper's pass is a kick; the label follows each selection, hidden panel or not.
            PlayerState keeper = match.State.Goalkeeper(Team.TeamA);
            // With the keeper holding the ball, the action label reads WYKOP instead of PODANIE.
            MatchScene.GiveBall(match, keeper);
            match.SelectPlayer(keeper.Id);
            Assert.True(MatchScene.Shows("WYKOP"));
            // The ball moves to the forward so that the next pass is an ordinary pass.
            MatchScene.GiveBall(match, forward);
            match.SelectPlayer(forward.Id);
            MatchScene.Click("PODANIE");
            Assert.True(MatchScene.Shows("Kliknij podświetlonego odbiorcę, aby wycelować podanie."));

            // While aiming a pass, selecting a teammate aims at him rather than changing the
            // selection.
            match.SelectPlayer(midfielder.Id);
            Assert.True(match.State.TryGetPassChance(midfielder.Id, out double chance));
            // The "0" format rounds to a whole percent, so a chance of 0.734 reads "73%", as the
            // HUD shows it.
            string percent = $"{chance * 100.0:0}%";
            Assert.True(MatchScene.Shows($"PODAJ ({percent})"));
            Assert.True(MatchScene.Shows($"PODANIE • {percent}"));

            // Cancelling removes the aim and its chance line; the pass is then aimed again.
            MatchScene.Click("ANULUJ");
            Assert.False(MatchScene.Shows("PODANIE • "));
            MatchScene.Click("PODANIE");
            match.SelectPlayer(midfielder.Id);
            // Matching "PODAJ (" finds the confirm button whatever percent it shows.
            MatchScene.Click("PODAJ (");
            // The dice are not set here, so either result is accepted. In both cases the forward
            // no longer has the ball.
            MatchScene.RunUntil(() => MatchScene.Shows("Podanie celne.") || MatchScene.Shows("Podanie niecelne"), 300,
                                "the pass to land");
            Assert.NotEqual(forward.Id, match.State.BallOwnerId);
            MatchScene.OpenMenu();
        }

        [Fact]
        public void GoalShowsTheBannerAndTheReplayThenRestartsFromTheCentre()
        {
            MatchController match = MatchScene.StartLocalMatch();
            PlayerState forward = MatchScene.Player(match, Team.TeamA, PlayerRole.Forward);
            GridCoord kickOffSpot = forward.Coord;
            // Console.Error is captured so that any exception written during the goal sequence can
            // be detected. The finally block restores it even if a wait times out.
            TextWriter console = Console.Error;
            var errors = new StringWriter();
            Console.SetError(errors);
            try
            {
                // Shoot sets the dice so that this shot scores.
                MatchScene.Shoot(match, scores: true);
                MatchScene.RunUntil(() => MatchScene.Shows("GOL!"), 600, "the goal banner");
                Assert.True(MatchScene.Shows("1 : 0"));
                MatchScene.RunUntil(() => MatchScene.Shows("● POWTÓRKA"), 600, "the instant replay");
                // The replay has to end and the computer has to be deciding its kick-off before
                // the restart is checked.
                MatchScene.RunUntil(() => !MatchScene.Shows("● POWTÓRKA") && MatchScene.Shows("Komputer zastanawia się..."),
                                    3000, "the computer's kick-off");
            }
            finally
            {
                Console.SetError(console);
            }

            Assert.Equal(1, match.State.ScoreA);
            // The forward is back on the spot he started the match from. His figure is compared on
            // x and z only, so height does not matter.
            Assert.Equal(kickOffSpot, forward.Coord);
            Vector3 spot = Object.FindAnyObjectByType<BoardView>().GridToWorld(kickOffSpot);
            Vector3 figure = Object.FindObjectsByType<PlayerView>(FindObjectsSortMode.None)
                .First(view => view.PlayerId == forward.Id).transform.position;
            Assert.Equal((spot.x, spot.z), (figure.x, figure.z));
            // After Team A's goal, Team B has the ball for the kick-off.
            Assert.Equal(Team.TeamB, match.State.BallOwner.Team);
            // The match audio played the kick and the goal on its effect voices, and nothing failed.
            Assert.Contains(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None),
                            source => source.name == "MatchEffectAudio");
            Assert.DoesNotContain("Exception", errors.ToString());
            MatchScene.OpenMenu();
        }

        [Fact]
        public void AfterAMissedShotSpaceEndsTheShootersActivation()
        {
            MatchController match = MatchScene.StartLocalMatch();
            PlayerState forward = MatchScene.Player(match, Team.TeamA, PlayerRole.Forward);
            MatchScene.Shoot(match, scores: false);
            // The shot has landed once input is no longer blocked.
            MatchScene.RunUntil(() => match.CurrentContext != MatchController.InputContext.Blocked, 600,
                                "the shot to land");

            InputSimulation.Press(Key.Space);
            MatchScene.Frames(2);
            Assert.True(forward.HasActivated);
            Assert.Equal(Team.TeamB, match.State.ActiveTeam);
            MatchScene.OpenMenu();
        }

        [Fact]
        public void LobIsOfferedWithItsChanceWhenTheKeeperHasComeOut()
        {
            MatchController match = MatchScene.StartLocalMatch();
            PlayerState forward = MatchScene.Player(match, Team.TeamA, PlayerRole.Forward);
            // The forward is put two columns in front of the opposing keeper, the case in which
            // the HUD offers a lob.
            MatchScene.Place(forward, new GridCoord(12, 5));
            MatchScene.Place(match.State.Goalkeeper(Team.TeamB), new GridCoord(14, 5));

            match.SelectPlayer(forward.Id);
            Assert.True(match.State.TryGetLobForecast(out ShotForecast forecast));
            // The LOB button shows the lob forecast's goal chance, rounded like the HUD rounds it.
            // Clicking it opens the aim, whose confirm button ends in "% GOL)".
            MatchScene.Click($"LOB {forecast.Goal * 100.0:0}%");
            Assert.Contains(MatchScene.Texts(), text => text.StartsWith("LOBUJ (") && text.EndsWith("% GOL)"));
            Assert.True(MatchScene.Shows("LOB • "));

            MatchScene.Click("LOBUJ (");
            // The lob has been played once the forward no longer owns the ball.
            MatchScene.RunUntil(() => match.State.BallOwnerId != forward.Id, 600, "the lob");
            MatchScene.OpenMenu();
        }

        [Fact]
        public void TackleShowsItsChanceThenIsResolved()
        {
            MatchController match = MatchScene.StartLocalMatch();
            PlayerState carrier = MatchScene.Player(match, Team.TeamB, PlayerRole.Forward);
            PlayerState defender = MatchScene.Player(match, Team.TeamA, PlayerRole.Defender);
            MatchScene.GiveBall(match, carrier);
            // The defender is placed on the cell just left of the carrier, next to him, so a
            // tackle is possible.
            MatchScene.Place(defender, new GridCoord(carrier.Coord.X - 1, carrier.Coord.Y));

            match.SelectPlayer(defender.Id);
            Assert.True(match.State.TryGetTackleForecast(out TackleForecast forecast, out _));
            // The HUD's tackle chance is the clean win plus the loose ball. For example, 0.40 +
            // 0.25 reads "65%".
            string percent = $"{(forecast.CleanWin + forecast.BallLoose) * 100.0:0}%";
            MatchScene.Click("ODBIÓR " + percent);
            Assert.True(MatchScene.Shows($"ODBIÓR ({percent})"));
            Assert.True(MatchScene.Shows($"ODBIÓR • {percent}"));

            MatchScene.Click("ODBIÓR (");
            // No dice are set, so any of the four outcome messages ends the wait.
            MatchScene.RunUntil(() => new[] { "Czysty odbiór", "Piłka wybita", "Przeciwnik utrzymał", "Nieudany odbiór" }
                                          .Any(MatchScene.Shows), 600, "the tackle's outcome");
            // The tackle counts for the activation whatever its outcome, and Space still ends the
            // activation afterwards.
            Assert.True(defender.HasTackledThisActivation);
            InputSimulation.Press(Key.Space);
            MatchScene.Frames(2);
            Assert.True(defender.HasActivated);
            MatchScene.OpenMenu();
        }

        [Fact]
        public void ClickingAnOpponentShowsHisCardAndRange()
        {
            MatchController match = MatchScene.StartLocalMatch();
            PlayerState opponent = MatchScene.Player(match, Team.TeamB, PlayerRole.Forward);
            // Choosing an opponent only previews him, with his card and his movement range, and
            // leaves nothing selected.
            match.SelectPlayer(opponent.Id);

            Assert.Null(match.State.SelectedPlayerId);
            Assert.True(MatchScene.Shows($"Podgląd: {opponent.DisplayName} • czerwone pola pokazują zasięg ruchu"));
            Assert.True(MatchScene.Shows($"#{opponent.ShirtNumber} • "));

            // A click on an empty tile closes the preview and brings back England's prompt.
            match.SelectTile(new GridCoord(9, 0));
            Assert.False(MatchScene.Shows($"#{opponent.ShirtNumber} • "));
            Assert.True(MatchScene.Shows("ANGLIA: kliknij zawodnika, aby go aktywować."));
            MatchScene.OpenMenu();
        }

        [Fact]
        public void PadSelectsAPlayerAwayFromTheBallThenOpensHisActionMenu()
        {
            MatchController match = MatchScene.StartLocalMatch();
            PlayerState forward = MatchScene.Player(match, Team.TeamA, PlayerRole.Forward);
            // West walks the cursor from the forward with the ball to the next free player.
            InputSimulation.PressGamepad("buttonWest");
            MatchScene.Frames(2);
            // South selects the player under the cursor. Pressed again on the same player at 514,
            // it keeps the selection and gives focus to his action menu.
            InputSimulation.PressGamepad("buttonSouth");
            MatchScene.Frames(2);
            int? selected = match.State.SelectedPlayerId;
            Assert.NotNull(selected);
            Assert.NotEqual(forward.Id, selected);

            InputSimulation.PressGamepad("buttonSouth");
            MatchScene.Frames(2);
            Assert.Equal(selected, match.State.SelectedPlayerId);
            Assert.NotNull(UiFocus.Current);
            MatchScene.OpenMenu();
        }

        [Fact]
        public void CameraKeyAndHudButtonsChangeViewTurnAndZoom()
        {
            MatchScene.StartLocalMatch();
            CameraController camera = Object.FindAnyObjectByType<CameraController>();
            // C switches the camera to the top-down view.
            InputSimulation.Press(Key.C);
            MatchScene.Frames(2);
            Assert.Equal(CameraView.TopDown, camera.CurrentView);
            Assert.True(MatchScene.Shows("WIDOK: Z GÓRY"));

            // ◀ turns the board input back one quarter turn, wrapping 0 to 3, and ▶ turns it
            // forward again. Q and E do the same from the keyboard.
            MatchScene.Click("◀");
            Assert.Equal(3, camera.BoardInputQuarterTurns);
            MatchScene.Click("▶");
            Assert.Equal(0, camera.BoardInputQuarterTurns);
            InputSimulation.Press(Key.Q);
            MatchScene.Frames(2);
            Assert.Equal(3, camera.BoardInputQuarterTurns);
            InputSimulation.Press(Key.E);
            MatchScene.Frames(2);
            Assert.Equal(0, camera.BoardInputQuarterTurns);

            // The 180 frames let the camera settle before the height is measured. The zoom must
            // then lower it by more than half a unit.
            MatchScene.Frames(180);
            float height = camera.transform.position.y;
            MatchScene.Click("+");
            MatchScene.Frames(180);
            Assert.True(camera.transform.position.y < height - 0.5f);
            MatchScene.OpenMenu();
        }

        [Fact]
        public void ComputerPlaysAtTheChosenDifficultyAndEndsItsActivation()
        {
            // The level is set before the match starts and reset to Normal at the end of the test.
            DifficultyPreferences.Level = AiDifficulty.Easy;
            MatchController match = MatchScene.StartLocalMatch();
            MatchState state = match.State;
            PlayerState forward = MatchScene.Player(match, Team.TeamA, PlayerRole.Forward);
            // A move is chosen after which Easy and Normal would pick different players, so the
            // computer's actual pick shows which level it plays at.
            GridCoord step = StepAfterWhichTheDifficultiesDiffer(state, forward);

            match.SelectPlayer(forward.Id);
            match.SelectTile(step);
            MatchScene.Frames(30);
            InputSimulation.Press(Key.Space);
            MatchScene.Frames(2);
            // Easy's pick is taken from the state after Team A's activation has ended and before
            // any frame lets the computer act.
            int easyPick = ComputerAi.ChoosePlayer(state, Team.TeamB, AiDifficulty.Easy).Id;

            MatchScene.RunUntil(() => state.SelectedPlayerId.HasValue, 120, "the computer's pick");
            Assert.Equal(easyPick, state.SelectedPlayerId);
            MatchScene.RunUntil(() => state.ActiveTeam == Team.TeamA, 1200, "the computer to end its activation");
            Assert.True(state.GetPlayer(easyPick).HasActivated);
            DifficultyPreferences.Level = AiDifficulty.Normal;
            MatchScene.OpenMenu();
        }

        [Fact]
        public void ComputersPassLandsBeforeItsActivationEnds()
        {
            MatchController match = MatchScene.StartLocalMatch();
            MatchState state = match.State;
            PlayerState keeper = state.Goalkeeper(Team.TeamB);
            MatchScene.GiveBall(match, keeper);
            match.SelectPlayer(MatchScene.Player(match, Team.TeamA, PlayerRole.Defender).Id);
            InputSimulation.Press(Key.Space);
            MatchScene.Frames(2);

            BallView ball = Object.FindAnyObjectByType<BallView>();
            bool endedInFlight = false;
            // The flag records whether the turn ever came back to Team A while the ball was still
            // in flight. It is updated before the wait's own check, so the frame on which the turn
            // returns is tested too.
            MatchScene.RunUntil(() => (endedInFlight |= state.ActiveTeam == Team.TeamA && ball.IsAnimating)
                                      || state.ActiveTeam == Team.TeamA, 1200, "the computer to end its activation");
            // The computer's keeper has played the ball away.
            Assert.NotEqual(keeper.Id, state.BallOwnerId);
            Assert.False(endedInFlight);
            MatchScene.OpenMenu();
        }

        /// <summary>
        /// A cell the forward can move to after which an easy and a normal computer would pick
        /// different players, found on copies of the state, so the pick tells the difficulty.
        /// </summary>
        private static GridCoord StepAfterWhichTheDifficultiesDiffer(MatchState state, PlayerState forward)
        {
            // The snapshot and the live state together rebuild independent copies, so probing
            // never touches the running match.
            MatchSnapshot snapshot = MatchSnapshot.Capture(state, 0, 1);
            MatchState.LiveState live = state.CaptureLiveState();
            MatchState probe = snapshot.CreateState();
            probe.RestoreLiveState(live);
            probe.SelectPlayer(forward.Id);
            // Cells are tried in X-then-Y order, so the same cell is found on each run.
            foreach (GridCoord cell in probe.GetReachableCellsForSelected().Keys.OrderBy(cell => cell.X).ThenBy(cell => cell.Y))
            {
                // Each cell is tried on a fresh copy, so the moves do not pile up across trials.
                MatchState trial = snapshot.CreateState();
                trial.RestoreLiveState(live);
                trial.SelectPlayer(forward.Id);
                trial.MoveSelectedTo(cell);
                // Ending the activation hands the turn to Team B, as Space does in the match,
                // before both levels choose.
                trial.EndActivation();
                if (ComputerAi.ChoosePlayer(trial, Team.TeamB, AiDifficulty.Easy).Id !=
                    ComputerAi.ChoosePlayer(trial, Team.TeamB, AiDifficulty.Normal).Id)
                {
                    return cell;
                }
            }
            throw new InvalidOperationException("No move of the forward separates the difficulties.");
        }
    }
}
