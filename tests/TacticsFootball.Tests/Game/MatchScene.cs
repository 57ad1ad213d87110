using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TacticsFootball.Core;
using TacticsFootball.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace TacticsFootball.Tests.Game
{
    /// <summary>
    /// Opens scenes the way the headless start does (the "MainMenu" and "Game" scene objects) and
    /// drives frames by hand, for the match tests.
    /// </summary>
    internal static class MatchScene
    {
        static MatchScene()
        {
            SceneManager.RegisterScene("MainMenu", () => new GameObject("MainMenu").AddComponent<MainMenuBootstrap>());
            SceneManager.RegisterScene("Game", () => new GameObject("Game").AddComponent<GameBootstrap>());
        }

        /// <summary>
        /// Opens the menu, then the Game scene for a local match of England against the computer's
        /// Argentina, and runs frames through the loading and the pre-match presentation until the
        /// match kicks off.
        /// </summary>
        public static MatchController StartLocalMatch()
        {
            AudioPreferences.CommentaryEnabled = true;
            // The Game scene plays online while a session is active, so none is left from another test.
            NetworkSession.DestroyActive();
            TacticsFootball.Game.Relay.RelaySession.DestroyActive();
            OpenMenu();
            MatchSelection.PlayerTeam = NationalTeam.England;
            MatchSelection.ComputerTeam = NationalTeam.Argentina;
            SceneManager.LoadScene("Game");
            RunUntil(() => Object.FindAnyObjectByType<MatchController>() != null, 3000, "the kick-off");
            return Object.FindAnyObjectByType<MatchController>();
        }

        /// <summary>
        /// Opens the main menu, as every way out of a match does (the menu takes the match world
        /// back for the next match), and runs frames until it shows.
        /// </summary>
        public static void OpenMenu()
        {
            SceneManager.LoadScene("MainMenu");
            RunUntil(() => Shows("ROZPOCZNIJ MECZ"), 600, "the main menu");
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoopDriver.RunFrame();
            }
        }

        public static void RunUntil(Func<bool> done, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                PlayerLoopDriver.RunFrame();
            }
            Assert.True(done(), "Timed out waiting for " + what + ".");
        }

        public static PlayerState Player(MatchController match, Team team, PlayerRole role)
        {
            return match.State.Players.First(player => player.Team == team && player.Role == role);
        }

        /// <summary>Sets a player on a cell of the board, and his figure with him.</summary>
        public static void Place(PlayerState player, GridCoord coord)
        {
            player.Coord = coord;
            PlayerView view = Object.FindObjectsByType<PlayerView>(FindObjectsSortMode.None).First(found => found.PlayerId == player.Id);
            view.SetWorldPosition(Object.FindAnyObjectByType<BoardView>().GridToWorld(coord));
        }

        /// <summary>Hands the ball to a player through the match's live state.</summary>
        public static void GiveBall(MatchController match, PlayerState player)
        {
            MatchState.LiveState live = match.State.CaptureLiveState();
            live.BallOwnerId = player.Id;
            match.State.RestoreLiveState(live);
        }

        /// <summary>
        /// Puts Team A's forward with the ball in front of the computer's goal, aims a shot at the
        /// middle of the goal through the HUD, sets the dice so that it scores or not, and
        /// confirms it.
        /// </summary>
        public static void Shoot(MatchController match, bool scores)
        {
            MatchState state = match.State;
            PlayerState forward = Player(match, Team.TeamA, PlayerRole.Forward);
            Place(forward, new GridCoord(14, 4));
            match.SelectPlayer(forward.Id);
            Click("STRZAŁ");
            GridCoord target = state.GetAimedShotTarget(forward, state.GetGoalTargetCells(Team.TeamA)[3]);
            match.SelectTile(target);
            Assert.True(state.TryGetShotForecast(target, out ShotForecast forecast));
            Assert.True(Shows($"STRZEL ({forecast.Goal * 100.0:0}% GOL)"));
            MakeNextShot(state, target, scores);
            Click("STRZEL");
        }

        /// <summary>
        /// Sets the state's dice to the first sequence under which the selected player's shot at
        /// the target scores (or misses), found by trying the shot on copies of the state.
        /// </summary>
        private static void MakeNextShot(MatchState state, GridCoord target, bool scores)
        {
            MatchSnapshot snapshot = MatchSnapshot.Capture(state, 0, 1);
            MatchState.LiveState live = state.CaptureLiveState();
            for (uint dice = 1; dice < 10000; dice++)
            {
                MatchState trial = snapshot.CreateState();
                live.RngState = dice;
                trial.RestoreLiveState(live);
                if (trial.TryShoot(target).GoalScored == scores)
                {
                    state.RestoreLiveState(live);
                    return;
                }
            }
            Assert.Fail("No dice found for the shot's outcome.");
        }

        /// <summary>Every active UI text, as the start's "screen" prints it.</summary>
        public static List<string> Texts()
        {
            return Object.FindObjectsByType<Text>(FindObjectsSortMode.None)
                .Where(text => text.isActiveAndEnabled && !string.IsNullOrWhiteSpace(text.text))
                .Select(text => text.text)
                .ToList();
        }

        public static bool Shows(string part)
        {
            return Texts().Any(text => text.Contains(part));
        }

        /// <summary>Clicks the active, pressable button whose label contains the text, as the start's "click" does.</summary>
        public static void Click(string label)
        {
            Selectable button = Object.FindObjectsByType<Text>(FindObjectsSortMode.None)
                .Where(text => text.isActiveAndEnabled && text.text != null && text.text.Contains(label))
                .Select(text => text.GetComponentInParent<Selectable>())
                .FirstOrDefault(found => found != null && found.isActiveAndEnabled && found.interactable);
            Assert.True(button != null, "No pressable button labelled " + label + ".");
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Frames(1);
        }
    }
}
