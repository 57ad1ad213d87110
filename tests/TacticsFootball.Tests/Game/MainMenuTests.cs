/*
 * Drives the main menu scene by hand: each test loads it, runs frames until its canvas exists,
 * presses buttons by their label, reads the shown texts, and finally swaps in an empty scene. Team
 * selections and preferences are static values shared with other tests. The tests therefore set
 * them before opening the menu, which reads them as it builds, and put the preferences back in a
 * finally block. Click and Texts work below a given transform, so one card or page can be searched
 * on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TacticsFootball.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TacticsFootball.Tests.Game
{
    /// <summary>
    /// The main menu as the headless start opens it (the "MainMenu" scene object), clicked
    /// through its buttons.
    /// </summary>
    public sealed class MainMenuTests
    {
        static MainMenuTests()
        {
            // The MainMenu scene is a single object carrying MainMenuBootstrap. The Empty scene
            // creates nothing and is loaded only to replace the menu.
            SceneManager.RegisterScene("MainMenu", () => new GameObject("MainMenu").AddComponent<MainMenuBootstrap>());
            SceneManager.RegisterScene("Empty", () => { });
        }

        [Fact]
        public void TeamArrowsSkipTheOtherSidesTeam()
        {
            Transform menu = OpenMenu();
            try
            {
                NationalTeam[] teams = NationalTeams.All;
                MatchSelection.PlayerTeam = teams[0];
                MatchSelection.ComputerTeam = teams[1];

                // Each arrow skips the team the other card holds. The computer holds teams[1], so
                // the player moves from teams[0] to teams[2]. The computer then moves from
                // teams[1] past teams[2] to teams[3].
                Click(menu.Find("PlayerTeamCard"), "▶");
                Click(menu.Find("ComputerTeamCard"), "▶");

                Assert.Equal((teams[2], teams[3]), (MatchSelection.PlayerTeam, MatchSelection.ComputerTeam));
                Assert.Contains(NationalTeams.Kit(teams[2]).Name, Texts(menu.Find("PlayerTeamCard")));
                Assert.Contains(NationalTeams.Kit(teams[3]).Name, Texts(menu.Find("ComputerTeamCard")));
            }
            finally
            {
                CloseMenu();
            }
        }

        [Fact]
        public void OptionsShowTheSavedSettingsAndRefuseATooShortNickname()
        {
            // Settings are stored before the menu opens, so the options page shows them as loaded,
            // not as edited on screen.
            Assert.True(PlayerProfile.TrySaveNickname("Ola", out _));
            AudioPreferences.MusicLevel = 4;
            AudioPreferences.CommentaryEnabled = false;
            HapticPreferences.Enabled = false;
            Transform menu = OpenMenu();
            try
            {
                Click(menu, "OPCJE");
                Transform options = menu.Find("Options");
                List<string> shown = Texts(options);
                Assert.Contains("Ola", shown);
                // Music level 4 is shown out of ten.
                Assert.Contains("4/10", shown);
                // Commentary and vibration both read back as switched off.
                Assert.Equal(2, shown.Count(text => text == "WYŁ"));

                // A one-character nickname is below the two-character minimum the message states.
                // Saving is refused and the stored name stays "Ola".
                options.GetComponentsInChildren<InputField>().First().text = "O";
                Click(options, "ZAPISZ");

                Assert.Contains("Pseudonim musi mieć od 2 do 20 znaków.", Texts(options));
                Assert.Equal("Ola", PlayerProfile.Nickname);
            }
            finally
            {
                // Puts the shared preferences back so later tests, such as the match music check,
                // start from level 10 with commentary and vibration on.
                AudioPreferences.MusicLevel = 10;
                AudioPreferences.CommentaryEnabled = true;
                HapticPreferences.Enabled = true;
                CloseMenu();
            }
        }

        /// <summary>Loads the menu scene and runs frames until its canvas is built.</summary>
        private static Transform OpenMenu()
        {
            SceneManager.LoadScene("MainMenu");
            Canvas canvas = null;
            // Gives the bootstrap up to ten frames to build the canvas named MainMenu.
            for (int frame = 0; frame < 10 && canvas == null; frame++)
            {
                PlayerLoopDriver.RunFrame();
                canvas = UnityEngine.Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None).FirstOrDefault(c => c.name == "MainMenu");
            }
            return canvas.transform;
        }

        private static void CloseMenu()
        {
            // Two frames after loading the empty scene let the switch take effect before the next
            // test opens its own scene.
            SceneManager.LoadScene("Empty");
            PlayerLoopDriver.RunFrame();
            PlayerLoopDriver.RunFrame();
        }

        internal static void Click(Transform root, string label)
        {
            // Matches the button label exactly and calls onClick directly. Unlike
            // MatchScene.Click, it does not check that the button is active or interactable. First
            // throws when no button has that label.
            root.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>()?.text == label).onClick.Invoke();
        }

        private static List<string> Texts(Transform root)
        {
            return root.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
        }
    }
}
