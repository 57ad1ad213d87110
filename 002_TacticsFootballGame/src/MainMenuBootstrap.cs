/*
 * Builds the complete main menu in code when the scene starts: a title, two national-team
 * selectors with kit previews and skill bars, the main action buttons, an options overlay, and a
 * one-time update notice. Start resets global session state and builds every screen in order. It
 * then wires explicit gamepad navigation, which needs all nine main buttons to exist first. The
 * options screen edits private working copies of the stored preferences; ShowOptions loads them
 * and only SaveOptions writes them back. Team arrows change MatchSelection directly, and
 * RefreshTeamLabels pushes the resulting kits to the labels, the previews and MatchAssetPreloader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TacticsFootball.Core;

namespace TacticsFootball.Game
{
    /// <summary>
    /// MonoBehaviour that owns every main-menu widget it creates and keeps references to the ones
    /// it later restyles, refills or links for navigation.
    /// </summary>
    public sealed class MainMenuBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Resources.Load path, relative to a Resources folder and given without a file extension.
        /// </summary>
        private const string MenuThemeResourcePath = "Audio/Music/MenuTheme";
        private Text _playerTeamText;
        private Text _computerTeamText;
        private TeamPreview _playerPreview;
        private TeamPreview _computerPreview;
        private AudioSource _menuMusic;
        /// <summary>
        /// Set by the first StartGame call so that further clicks during the scene load are
        /// ignored.
        /// </summary>
        private bool _startingMatch;
        private StatsScreen _matchHistoryScreen;
        private GameObject _optionsScreen;
        /// <summary>
        /// Static, so it outlives this component and the update notice appears at most once while
        /// the process runs, even if the menu scene is loaded again.
        /// </summary>
        private static bool _updateNoticeShown;
        private GameObject _updateNotice;
        private Canvas _menuCanvas;
        private InputField _nicknameField;
        private InputField _defaultRoomNameField;
        private Text _nicknameStatus;
        private Text _musicLevelText;
        private Button _commentaryToggleButton;
        private Button _easyButton;
        private Button _normalButton;
        private Image[] _musicSegments;
        private Text _hapticsLevelText;
        private Button _hapticsToggleButton;
        private Image[] _hapticsSegments;
        private Text _favouriteTeamText;
        /// <summary>
        /// Working copy for the options screen; null means no favourite team, shown as the first
        /// entry in the cycle.
        /// </summary>
        private NationalTeam? _favouriteTeam;
        /// <summary>
        /// Music level 1 to 10 while the options screen is open; it reaches AudioPreferences only
        /// in SaveOptions.
        /// </summary>
        private int _musicLevel;
        private bool _commentaryEnabled;
        /// <summary>
        /// Haptics strength 1 to 10, with the same load-on-show and write-on-save rule as the music
        /// level.
        /// </summary>
        private int _hapticsLevel;
        private bool _hapticsEnabled;
        /// <summary>
        /// Read once in Start and used to choose larger button sizes and fonts for the main menu.
        /// </summary>
        private bool _tabletTouchLayout;

        /// <summary>
        /// Order matters: global state is cleared before any UI exists, and the preloader is
        /// ensured before RefreshTeamLabels calls Ensure().SelectTeams.
        /// </summary>
        private void Start()
        {
            // Starts the modal stack empty so Back or Cancel only reaches the screens this menu
            // pushes.
            UiModalStack.Clear();
            InputDeviceTracker.AutoFocusFirstSelectable = true;
            // Tears down any network or relay session and replay state still active when the
            // player reaches the menu.
            NetworkSession.DestroyActive();
            TacticsFootball.Game.Relay.RelaySession.DestroyActive();
            GoalReplaySession.Clear();
            _tabletTouchLayout = UiSupport.UsesLargeTabletLayout();
            // When the preloader still holds a reusable world, the current MatchSelection is kept.
            // Otherwise both teams are reset to their defaults.
            if (!MatchAssetPreloader.HasReusableWorld) MatchSelection.ApplyDefaults();
            BuildBackgroundCamera();
            StartMenuMusic();
            MatchAssetPreloader.Ensure();

            UiSupport.EnsureEventSystem();
            Canvas canvas = UiSupport.CreateCanvas("MainMenu", CanvasScaleProfile.MainMenu);
            _menuCanvas = canvas;
            BuildMenuBackdrop(canvas.transform);

            // Dark plate behind the subtitle, anchored and pivoted at the top centre with the same
            // -154 offset as the subtitle text, so the two stay aligned at any screen size.
            Image subtitlePlate = CreatePanel(canvas.transform, "SubtitlePlate", Vector2.zero,
                                              new Vector2(444, 42), new Color(0.075f, 0.085f, 0.16f, 0.92f));
            RectTransform subtitlePlateRect = subtitlePlate.rectTransform;
            subtitlePlateRect.pivot = new Vector2(0.5f, 1f);
            subtitlePlateRect.anchorMin = subtitlePlateRect.anchorMax = new Vector2(0.5f, 1f);
            subtitlePlateRect.anchoredPosition = new Vector2(0f, -154f);
            subtitlePlate.gameObject.AddComponent<Outline>().effectColor = UiSupport.PanelLine;
            subtitlePlate.gameObject.GetComponent<Outline>().effectDistance = new Vector2(1f, -1f);
            // Title anchored to the top centre, 64 units below the top edge, with a shadow offset
            // down and to the right.
            Text title = UiSupport.CreateText(canvas.transform, "TACTICAL FOOTBALL", 68, TextAnchor.MiddleCenter,
                                              new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                                              new Vector2(0.5f, 1f), new Vector2(0f, -64f),
                                              new Vector2(1400, 92), UiSupport.Gold);
            UiSupport.ApplyTitleFont(title);
            Shadow titleShadow = title.gameObject.AddComponent<Shadow>();
            titleShadow.effectColor = new Color(0.48f, 0.13f, 0.04f, 0.95f);
            titleShadow.effectDistance = new Vector2(4f, -5f);
            Text subtitle = UiSupport.CreateText(canvas.transform, "W Y B I E R Z   R E P R E Z E N T A C J Ę", 15,
                                                 TextAnchor.MiddleCenter, new Vector2(0.5f, 1f),
                                                 new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                                                 new Vector2(0f, -154f), new Vector2(430, 36), UiSupport.Orange);
            subtitle.font = UiSupport.MonoFont;
            // Thin divider 222 units below the top, separating the title block from the team
            // cards.
            Image titleDivider = CreatePanel(canvas.transform, "TitleDivider", Vector2.zero,
                                             new Vector2(1660f, 3f),
                                             new Color(0.63f, 0.39f, 0.03f, 0.82f));
            RectTransform titleDividerRect = titleDivider.rectTransform;
            titleDividerRect.pivot = new Vector2(0.5f, 1f);
            titleDividerRect.anchorMin = titleDividerRect.anchorMax = new Vector2(0.5f, 1f);
            titleDividerRect.anchoredPosition = new Vector2(0f, -222f);

            // Player card on the left, computer card mirrored on the right; each call fills its
            // side's label, preview and arrow button fields.
            BuildTeamSelector(canvas.transform, true, -460f, "TWOJA DRUŻYNA");
            BuildTeamSelector(canvas.transform, false, 460f, "RYWAL · KOMPUTER");
            // Needs both selectors built first, because it writes to both team labels and both
            // previews.
            RefreshTeamLabels();
            BuildVersusBadge(canvas.transform);

            // The two primary buttons sit side by side at ±255 (±270 on the large tablet layout)
            // below the cards; the three smaller buttons below them are laid out the same way.
            _startGameButton = CreateMenuButton(canvas.transform, "ROZPOCZNIJ MECZ", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), _tabletTouchLayout ? new Vector2(-270f, -372f) : new Vector2(-255f, -384f), _tabletTouchLayout ? new Vector2(520f, 80f) : new Vector2(490f, 68f), StartGame, RetroButtonVariant.Green, _tabletTouchLayout ? 26 : 24);
            _multiplayerButton = CreateMenuButton(canvas.transform, "GRA SIECIOWA", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), _tabletTouchLayout ? new Vector2(270f, -372f) : new Vector2(255f, -384f), _tabletTouchLayout ? new Vector2(520f, 80f) : new Vector2(490f, 68f), ShowMultiplayer, RetroButtonVariant.Blue, _tabletTouchLayout ? 26 : 24);
            // Added as a component on this GameObject and built into the same canvas, so
            // ShowMultiplayer only has to call Open.
            _multiplayerMenu = gameObject.AddComponent<MultiplayerMenu>();
            _multiplayerMenu.Build(canvas.transform);
            _statisticsButton = CreateMenuButton(canvas.transform, "STATYSTYKI", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), _tabletTouchLayout ? new Vector2(-350f, -466f) : new Vector2(-332f, -458f), _tabletTouchLayout ? new Vector2(330f, 68f) : new Vector2(310f, 44f), ShowStatistics, RetroButtonVariant.Neutral, _tabletTouchLayout ? 17 : 15);
            _optionsButton = CreateMenuButton(canvas.transform, "OPCJE", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), _tabletTouchLayout ? new Vector2(0f, -466f) : new Vector2(0f, -458f), _tabletTouchLayout ? new Vector2(330f, 68f) : new Vector2(310f, 44f), ShowOptions, RetroButtonVariant.Neutral, _tabletTouchLayout ? 17 : 15);
            _quitButton = CreateMenuButton(canvas.transform, "WYJDŹ Z GRY", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), _tabletTouchLayout ? new Vector2(350f, -466f) : new Vector2(332f, -458f), _tabletTouchLayout ? new Vector2(330f, 68f) : new Vector2(310f, 44f), QuitGame, RetroButtonVariant.Neutral, _tabletTouchLayout ? 17 : 15);

            // The statistics screen is also a component on this object; returning from a replay
            // below relies on it being built already.
            _matchHistoryScreen = gameObject.AddComponent<StatsScreen>();
            _matchHistoryScreen.Build(canvas.transform);
            BuildOptionsScreen(canvas.transform);
            // Runs after all nine main buttons are assigned, because SetNavigation reads each of
            // them.
            ConfigureMainMenuNavigation();
            // With a gamepad active, the start button gets focus so the directional input has a
            // starting point.
            if (InputDeviceTracker.GamepadActive) UiFocus.Focus(_startGameButton.gameObject);

            // When returning from a goal replay launched from history, the matching history view
            // is reopened: match details if an id was stored, otherwise the local or the network
            // list.
            if (GoalReplaySession.TryConsumeHistoryReturn(out bool localMatch, out string matchId))
            {
                if (!string.IsNullOrEmpty(matchId)) _matchHistoryScreen.OpenMatchDetailsAfterReplay(matchId, localMatch);
                else if (localMatch) _matchHistoryScreen.OpenLocalHistory();
                else _matchHistoryScreen.OpenNetworkHistory();
            }
            // Runs the update check as a coroutine on this component; ShowUpdateNotice is its
            // callback.
            StartCoroutine(UpdateChecker.Check(ShowUpdateNotice));
        }

        /// <summary>
        /// While the options screen is visible, the controls help is checked every frame, so
        /// plugging in or removing a gamepad switches the shown scheme; RefreshControlsHelp returns
        /// early when the mode has not changed.
        /// </summary>
        private void Update()
        {
            if (_optionsScreen != null && _optionsScreen.activeInHierarchy) RefreshControlsHelp();
        }

        /// <summary>
        /// Builds the options overlay as a full-screen child of the canvas: a profile and sound
        /// panel on the left, a controls help panel on the right, and Save and Back buttons below.
        /// It ends hidden.
        /// </summary>
        private void BuildOptionsScreen(Transform root)
        {
            _optionsScreen = new GameObject("Options", typeof(RectTransform));
            RectTransform optionsRoot = (RectTransform)_optionsScreen.transform;
            optionsRoot.SetParent(root, false);
            optionsRoot.anchorMin = Vector2.zero;
            optionsRoot.anchorMax = Vector2.one;
            optionsRoot.offsetMin = Vector2.zero;
            optionsRoot.offsetMax = Vector2.zero;
            _optionsScreen.AddComponent<Image>().color = UiSupport.Screen;
            UiSupport.AddCopperRails(_optionsScreen.transform, 8f);
            UiSupport.ApplyDisplayFont(UiSupport.CreateText(_optionsScreen.transform, "OPCJE", 38, TextAnchor.MiddleCenter,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 430), new Vector2(500, 60), UiSupport.Gold));
            Image profile = CreatePanel(_optionsScreen.transform, "ProfileAndSound", new Vector2(-410, 65), new Vector2(760, 560), UiSupport.Panel);
            UiSupport.ApplyChunkyPanel(profile, UiSupport.Panel);
            OptionsSectionTitle(profile.transform, "PROFIL, DŹWIĘK I GRA", 238);
            // The two haptics rows are added only when the large tablet layout is not in use.
            bool mobileOptions = !UiSupport.UsesLargeTabletLayout();
            // Next returns the current row y and moves down 57 units. Rows land at 153, 96, 39,
            // -18 and -75, then haptics at -132 and -189 with difficulty at -246, or difficulty at
            // -132 when the haptics rows are skipped.
            float optionY = 153f; float Next() { float y = optionY; optionY -= 57; return y; }
            // The label reads optionY before Next is called in the field's argument, so the label
            // and its input field share the same y.
            OptionsLabel(profile.transform, "PSEUDONIM", -240, optionY);
            _nicknameField = CreateInputField(profile.transform, PlayerProfile.Nickname, new Vector2(95, Next()), new Vector2(450, 48));
            // Limits typing to 20 characters, the upper bound named in the save error message; the
            // lower bound is checked only on save.
            _nicknameField.characterLimit = 20;
            OptionsLabel(profile.transform, "DOMYŚLNY POKÓJ", -240, optionY);
            _defaultRoomNameField = CreateInputField(profile.transform, PlayerProfile.DefaultRoomName, new Vector2(95, Next()), new Vector2(450, 48));
            _defaultRoomNameField.characterLimit = 28;
            BuildFavouriteTeamOption(profile.transform, Next());
            BuildVolumeOption(profile.transform, "MUZYKA", Next());
            BuildCommentaryOption(profile.transform, Next());
            if (mobileOptions)
            {
                BuildHapticsToggleOption(profile.transform, Next());
                BuildHapticsStrengthOption(profile.transform, Next());
            }
            BuildDifficultyOption(profile.transform, Next());
            // A single status line below the panels shows both the nickname error and the room
            // name error from SaveOptions.
            _nicknameStatus = UiSupport.CreateText(_optionsScreen.transform, "", 15, TextAnchor.MiddleCenter,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, -245), new Vector2(900, 34), new Color(1f, 0.45f, 0.35f));
            // The controls panel mirrors the profile panel at x = +410.
            Image controls = CreatePanel(_optionsScreen.transform, "Controls", new Vector2(410, 65), new Vector2(760, 560), UiSupport.Panel);
            UiSupport.ApplyChunkyPanel(controls, UiSupport.Panel);
            // The title is kept so RefreshControlsHelp can append the active input scheme to it.
            _controlsSectionTitle = OptionsSectionTitle(controls.transform, "STEROWANIE", 238);
            // Three help roots (gamepad, keyboard and mouse, touch) fill the same panel;
            // RefreshControlsHelp keeps only one of them active.
            _gamepadControlsHelp = CreateControlsHelpRoot(controls.transform, "GamepadControls");
            // Gamepad rows step down 50 units from y = 150; the directional-pad row uses a 44-unit
            // icon instead of 38.
            BuildDualSenseControlRow(_gamepadControlsHelp.transform, new[]
            {
                "Main Buttons/Button - PS Cross 1"
            }, "wybierz / zatwierdź", 150);
            BuildDualSenseControlRow(_gamepadControlsHelp.transform, new[]
            {
                "Main Buttons/Button - PS Circle 1"
            }, "wstecz / anuluj akcję", 100);
            BuildDualSenseControlRow(_gamepadControlsHelp.transform, new[]
            {
                "Main Buttons/Button - PS Square 1"
            }, "następny dostępny zawodnik", 50);
            BuildDualSenseControlRow(_gamepadControlsHelp.transform, new[]
            {
                "Main Buttons/Button - PS Triangle 1"
            }, "zmień widok kamery", 0);
            BuildDualSenseControlRow(_gamepadControlsHelp.transform, new[]
            {
                "Directional Arrows/Button - PS Directional Arrows"
            }, "ruch kursora / zmiana celu", -50, 44);
            // Rows with two paths get two icons centred as a group on the key column.
            BuildDualSenseControlRow(_gamepadControlsHelp.transform, new[]
            {
                "R and L Inputs/Button - PS L1",
                "R and L Inputs/Button - PS R1"
            }, "zakładki / obrót kamery", -100);
            BuildDualSenseControlRow(_gamepadControlsHelp.transform, new[]
            {
                "R and L Inputs/Button - PS L2",
                "R and L Inputs/Button - PS R2"
            }, "zoom kamery", -150);
            _keyboardControlsHelp = CreateControlsHelpRoot(controls.transform, "KeyboardMouseControls");
            // Keyboard rows step down 43 units from y = 170 to fit nine rows.
            BuildControlRow(_keyboardControlsHelp.transform, "LPM", "wybierz zawodnika / cel", 170);
            BuildControlRow(_keyboardControlsHelp.transform, "ENTER", "zatwierdź akcję", 127);
            BuildControlRow(_keyboardControlsHelp.transform, "BACKSPACE", "anuluj akcję", 84);
            BuildControlRow(_keyboardControlsHelp.transform, "← / →", "zmień cel akcji", 41);
            BuildControlRow(_keyboardControlsHelp.transform, "C", "zmień widok kamery", -2);
            BuildControlRow(_keyboardControlsHelp.transform, "Q / E", "obrót kamery", -45);
            BuildControlRow(_keyboardControlsHelp.transform, "− / +", "zoom kamery", -88);
            BuildControlRow(_keyboardControlsHelp.transform, "SPACJA", "zakończ turę", -131);
            BuildControlRow(_keyboardControlsHelp.transform, "ESC", "menu", -174);
            _touchControlsHelp = CreateControlsHelpRoot(controls.transform, "TouchControls");
            // Touch rows step down 60 units from y = 145.
            BuildControlRow(_touchControlsHelp.transform, "DOTKNIJ", "wybierz zawodnika / cel", 145);
            BuildControlRow(_touchControlsHelp.transform, "GEST ← / →", "obrót kamery", 85);
            BuildControlRow(_touchControlsHelp.transform, "GEST ↑ / ↓", "zmień widok kamery", 25);
            BuildControlRow(_touchControlsHelp.transform, "SZCZYPNIJ", "zoom kamery", -35);
            BuildControlRow(_touchControlsHelp.transform, "ZAKOŃCZ", "przycisk na ekranie: koniec tury", -95);
            BuildControlRow(_touchControlsHelp.transform, "MENU", "przycisk na ekranie: menu meczu", -155);
            // Forced, so one help root is chosen even before any mode has been recorded.
            RefreshControlsHelp(true);

            CreateMenuButton(_optionsScreen.transform, "ZAPISZ", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-220, -300), new Vector2(400, 56), SaveOptions, RetroButtonVariant.Green, 18);
            CreateMenuButton(_optionsScreen.transform, "WRÓĆ", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(220, -300), new Vector2(400, 56), HideOptions, RetroButtonVariant.Neutral, 18);
            // Stays hidden until ShowOptions loads the stored values and activates it.
            _optionsScreen.SetActive(false);
        }
        /// <summary>
        /// Returns the created text so callers can change it later, as done for the controls title.
        /// </summary>
        private static Text OptionsSectionTitle(Transform root, string value, float y)
        {
            Text text = UiSupport.CreateText(root, value, 20, TextAnchor.MiddleCenter,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, y), new Vector2(520, 40), UiSupport.Orange);
            UiSupport.ApplyDisplayFont(text);
            return text;
        }

        /// <summary>
        /// Left-aligned label that all option rows place at x = -240.
        /// </summary>
        private static void OptionsLabel(Transform root, string value, float x, float y)
        {
            UiSupport.CreateText(root, value, 16, TextAnchor.MiddleLeft,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(x, y), new Vector2(190, 42),
                new Color(0.76f, 0.8f, 0.9f)).font = UiSupport.MonoFont;
        }

        /// <summary>
        /// Creates a row of ten clickable level segments plus an "n/10" readout, and stores them as
        /// the music widgets. Every segment calls SetMusicVolume, whatever the label says.
        /// </summary>
        private void BuildVolumeOption(Transform root, string label, float y)
        {
            OptionsLabel(root, label, -240, y);
            // Ten clickable segments stand for levels 1 to 10. Clicking segment i sets level i +
            // 1. Each lambda captures its own iteration's level.
            Image[] segments = new Image[10];
            for (int index = 0; index < segments.Length; index++)
            {
                int level = index + 1;
                GameObject segment = new GameObject(label + " " + level, typeof(RectTransform), typeof(Image), typeof(Button));
                RectTransform rect = (RectTransform)segment.transform;
                rect.SetParent(root, false);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
                // Segments are 27 wide and spaced 31 apart, so index 0 is centred at -88 and index
                // 9 at 191; the readout sits further right at 255.
                rect.anchoredPosition = new Vector2(-88 + index * 31f, y);
                rect.sizeDelta = new Vector2(27, 24);
                Image image = segment.GetComponent<Image>();
                Button button = segment.GetComponent<Button>();
                button.onClick.AddListener(() => SetMusicVolume(level));
                // Lets the segment show a focus outline when reached with a gamepad.
                segment.AddComponent<GamepadFocusOutline>();
                segments[index] = image;
            }
            Text value = UiSupport.CreateText(root, "", 18, TextAnchor.MiddleCenter, new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(255, y), new Vector2(90, 44), UiSupport.Gold);
            value.font = UiSupport.MonoFont;
            _musicLevelText = value; _musicSegments = segments;
        }

        /// <summary>
        /// Arrow buttons at -63 and 253 step through the favourite-team list around the name shown
        /// at 95.
        /// </summary>
        private void BuildFavouriteTeamOption(Transform root, float y)
        {
            OptionsLabel(root, "ULUBIONA DRUŻYNA", -240, y);
            CreateMenuButton(root, "◀", new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(-63,y), new Vector2(44,38), () => CycleFavouriteTeam(-1), RetroButtonVariant.Neutral, 15, RetroButtonDensity.Compact, true);
            CreateMenuButton(root, "▶", new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(253,y), new Vector2(44,38), () => CycleFavouriteTeam(1), RetroButtonVariant.Neutral, 15, RetroButtonDensity.Compact, true);
            _favouriteTeamText = UiSupport.CreateText(root, "", 18, TextAnchor.MiddleCenter, new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(95,y), new Vector2(270,42), UiSupport.Gold);
            UiSupport.ApplyDisplayFont(_favouriteTeamText);
        }

        /// <summary>
        /// Treats "no favourite" as slot 0 and the teams as slots 1..N, so cycling runs through
        /// them and wraps. With 3 teams, count is 4: from none, +1 gives slot 1 (the first team);
        /// from the last team, +1 gives (3+1+4)%4 = 0, back to none; from none, -1 gives (0-1+4)%4
        /// = 3, the last team.
        /// </summary>
        private void CycleFavouriteTeam(int direction)
        {
            NationalTeam[] teams = NationalTeams.All; int count = teams.Length + 1;
            // A favourite that is not in NationalTeams.All gives IndexOf -1, so current becomes 0
            // and is treated like none.
            int current = _favouriteTeam == null ? 0 : Array.IndexOf(teams, _favouriteTeam.Value) + 1;
            // Adding count before the modulo keeps the result non-negative when direction is -1.
            current = (current + direction + count) % count;
            _favouriteTeam = current == 0 ? null : teams[current - 1]; RefreshFavouriteTeam();
        }

        /// <summary>
        /// Shows "BRAK" in the muted colour when there is no favourite, otherwise the kit's name in
        /// its interface colour. The null check covers calls made before the option row exists.
        /// </summary>
        private void RefreshFavouriteTeam()
        {
            if (_favouriteTeamText == null) return;
            if (!_favouriteTeam.HasValue) { _favouriteTeamText.text = "BRAK"; _favouriteTeamText.color = UiSupport.MutedInk; return; }
            TeamKit kit = NationalTeams.Kit(_favouriteTeam.Value); _favouriteTeamText.text = kit.Name; _favouriteTeamText.color = kit.InterfaceColor;
        }


        /// <summary>
        /// Two compact buttons; RefreshDifficultyOption colours only the selected one.
        /// </summary>
        private void BuildDifficultyOption(Transform root, float y)
        {
            OptionsLabel(root, "TRUDNOŚĆ", -240, y);
            _easyButton = CreateMenuButton(root, "ŁATWY", new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(-39,y), new Vector2(140,38), () => SetDifficulty(AiDifficulty.Easy), RetroButtonVariant.Green, 15, RetroButtonDensity.Compact, true);
            _normalButton = CreateMenuButton(root, "NORMALNY", new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(113,y), new Vector2(140,38), () => SetDifficulty(AiDifficulty.Normal), RetroButtonVariant.Gold, 15, RetroButtonDensity.Compact, true);
        }

        /// <summary>
        /// Changes only the working copy; DifficultyPreferences is written in SaveOptions.
        /// </summary>
        private void SetDifficulty(AiDifficulty level)
        {
            _difficulty = level;
            RefreshDifficultyOption();
        }

        /// <summary>
        /// The selected button keeps its own variant (green for easy, gold for normal) and the
        /// other is restyled as neutral.
        /// </summary>
        private void RefreshDifficultyOption()
        {
            if (_easyButton == null || _normalButton == null) return;
            ApplyDifficultyButton(_easyButton, RetroButtonVariant.Green, _difficulty == AiDifficulty.Easy);
            ApplyDifficultyButton(_normalButton, RetroButtonVariant.Gold, _difficulty == AiDifficulty.Normal);
        }

        private static void ApplyDifficultyButton(Button button, RetroButtonVariant variant, bool active)
        {
            UiSupport.ApplyButtonStyle(button, active ? variant : RetroButtonVariant.Neutral, RetroButtonDensity.Compact, true);
        }

        /// <summary>
        /// Toggle button plus a short description; its label and colour are set by
        /// RefreshAudioOptions.
        /// </summary>
        private void BuildCommentaryOption(Transform root, float y)
        {
            OptionsLabel(root, "KOMENTARZ", -240, y);
            _commentaryToggleButton = CreateMenuButton(root, "WŁ", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(-63, y), new Vector2(92, 38), ToggleCommentary, RetroButtonVariant.Green, 15, RetroButtonDensity.Compact, true);
            UiSupport.CreateText(root, "pasek komentarza meczu", 15, TextAnchor.MiddleLeft, new Vector2(0.5f,0.5f),
                new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(150,y), new Vector2(260,42), new Color(0.76f,0.8f,0.9f)).font = UiSupport.MonoFont;
        }

        /// <summary>
        /// Toggle whose label and colour are set by RefreshHapticsOptions; it is built only when
        /// the haptics rows are shown.
        /// </summary>
        private void BuildHapticsToggleOption(Transform root, float y)
        {
            OptionsLabel(root, "WIBRACJE", -240, y);
            _hapticsToggleButton = CreateMenuButton(root, "WŁ", new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f),
                new Vector2(0.5f,0.5f), new Vector2(-63,y), new Vector2(92,38), ToggleHaptics, RetroButtonVariant.Green,
                15, RetroButtonDensity.Compact, true);
            UiSupport.CreateText(root, "pad i gładzik Force Touch", 15, TextAnchor.MiddleLeft, new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(150,y), new Vector2(260,42), new Color(0.76f,0.8f,0.9f)).font = UiSupport.MonoFont;
        }

        /// <summary>
        /// Same ten-segment layout as the volume row, with each segment calling SetHapticsStrength
        /// with its level 1 to 10.
        /// </summary>
        private void BuildHapticsStrengthOption(Transform root, float y)
        {
            OptionsLabel(root, "SIŁA WIBRACJI", -240, y);
            Image[] segments = new Image[10];
            for (int index = 0; index < segments.Length; index++)
            {
                int level = index + 1;
                GameObject segment = new GameObject("Haptics " + level, typeof(RectTransform), typeof(Image), typeof(Button));
                RectTransform rect = (RectTransform)segment.transform; rect.SetParent(root,false); rect.pivot=new Vector2(.5f,.5f); rect.anchorMin=rect.anchorMax=new Vector2(.5f,.5f); rect.anchoredPosition=new Vector2(-88+index*31,y); rect.sizeDelta=new Vector2(27,24);
                Image image=segment.GetComponent<Image>(); segment.GetComponent<Button>().onClick.AddListener(()=>SetHapticsStrength(level)); segment.AddComponent<GamepadFocusOutline>(); segments[index]=image;
            }
            Text value=UiSupport.CreateText(root,"",18,TextAnchor.MiddleCenter,new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(255,y),new Vector2(90,44),UiSupport.Gold); value.font=UiSupport.MonoFont; _hapticsLevelText=value; _hapticsSegments=segments;
        }

        /// <summary>
        /// One help row: a dark key box centred at x = -205 with gold text, and the description
        /// starting at x = 70 on the same y.
        /// </summary>
        private static void BuildControlRow(Transform root, string key, string description, float y)
        {
            Image keyPanel = CreatePanel(root, "Key " + key,
                new Vector2(-205f, y), new Vector2(150f, 38f), new Color(0.025f, 0.03f, 0.055f, 1f));
            UiSupport.CreateText(keyPanel.transform, key, 16, TextAnchor.MiddleCenter,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(140,34), UiSupport.Gold).font = UiSupport.MonoFont;
            UiSupport.CreateText(root, description, 16, TextAnchor.MiddleLeft, new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(70f, y), new Vector2(350f, 42f), new Color(0.76f, 0.8f, 0.9f))
                .font = UiSupport.MonoFont;
        }

        /// <summary>
        /// Places the controller icons side by side, centred on the same x = -205 key column used
        /// by BuildControlRow.
        /// </summary>
        private static void BuildDualSenseControlRow(Transform root,
                                                     IReadOnlyList<string> resourcePaths,
                                                     string description,
                                                     float y,
                                                     float iconSize = 38f)
        {
            const float gap = 8f;
            // Total width is the icons plus 8-unit gaps between them. With two 38-unit icons,
            // width = 76 + 8 = 84 and firstX = -205 - 42 + 19 = -228, so the icons are centred at
            // -228 and -182.
            float width = resourcePaths.Count * iconSize + Mathf.Max(0, resourcePaths.Count - 1) * gap;
            float firstX = -205f - width * .5f + iconSize * .5f;
            for (int index = 0; index < resourcePaths.Count; index++)
                DualSensePromptAnimator.Create(root, "Pad " + description + " " + (index + 1),
                    "UI/Controls/DualSense/" + resourcePaths[index], null,
                    new Vector2(firstX + index * (iconSize + gap), y), new Vector2(iconSize, iconSize), 0f, false, false);
            UiSupport.CreateText(root, description, 16, TextAnchor.MiddleLeft,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(70f, y), new Vector2(350f, 42f), new Color(0.76f, 0.8f, 0.9f)).font = UiSupport.MonoFont;
        }

        /// <summary>
        /// Empty full-stretch container, so a whole help scheme can be shown or hidden through one
        /// object.
        /// </summary>
        private static GameObject CreateControlsHelpRoot(Transform parent, string name)
        {
            GameObject root = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)root.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            return root;
        }

        private enum ControlsHelpMode { KeyboardMouse, Gamepad, Touch }
        /// <summary>
        /// Gamepad wins whenever any gamepad is connected or the platform is tvOS; otherwise mobile
        /// platforms get touch help and all others get keyboard and mouse.
        /// </summary>
        private static ControlsHelpMode ResolveControlsHelpMode()
        {
            if (Application.platform == RuntimePlatform.tvOS ||
                Gamepad.all.Count > 0)
                return ControlsHelpMode.Gamepad;
            return Application.isMobilePlatform
                ? ControlsHelpMode.Touch
                : ControlsHelpMode.KeyboardMouse;
        }

        /// <summary>
        /// Activates the root for the current mode and retitles the controls section. Without force
        /// it does nothing when the mode equals the last one applied, which keeps the per-frame
        /// call in Update cheap.
        /// </summary>
        private void RefreshControlsHelp(bool force = false)
        {
            // Returns early if any help root is missing, which is the case before
            // BuildOptionsScreen has created them.
            if (_keyboardControlsHelp == null || _gamepadControlsHelp == null ||
                _touchControlsHelp == null) return;
            ControlsHelpMode mode = ResolveControlsHelpMode();
            if (!force && _visibleControlsHelp == mode) return;
            _visibleControlsHelp = mode;
            _keyboardControlsHelp.SetActive(mode == ControlsHelpMode.KeyboardMouse);
            _gamepadControlsHelp.SetActive(mode == ControlsHelpMode.Gamepad);
            _touchControlsHelp.SetActive(mode == ControlsHelpMode.Touch);
            if (_controlsSectionTitle != null)
                _controlsSectionTitle.text = mode == ControlsHelpMode.Gamepad
                    ? "STEROWANIE · PAD"
                    : mode == ControlsHelpMode.Touch
                        ? "STEROWANIE · DOTYK"
                        : "STEROWANIE · KLAWIATURA I MYSZ";
        }

        /// <summary>
        /// Setters and toggles only change working copies and refresh the visuals; nothing persists
        /// until SaveOptions.
        /// </summary>
        private void SetMusicVolume(int level)
        {
            _musicLevel = level;
            RefreshAudioOptions();
        }

        private void ToggleCommentary()
        {
            _commentaryEnabled = !_commentaryEnabled;
            RefreshAudioOptions();
        }

        private void ToggleHaptics()
        {
            _hapticsEnabled = !_hapticsEnabled;
            RefreshHapticsOptions();
            // Turning haptics on plays a preview through GamepadHaptics; turning them off plays
            // nothing.
            if (_hapticsEnabled) GamepadHaptics.PlayMaximumSettingsPreview();
        }

        private void SetHapticsStrength(int level)
        {
            _hapticsLevel = level;
            RefreshHapticsOptions();
        }

        /// <summary>
        /// Needs BuildVolumeOption to have run, since it writes to the music text and segments
        /// without a null check; the commentary part returns quietly if that button is missing.
        /// </summary>
        private void RefreshAudioOptions()
        {
            _musicLevelText.text = _musicLevel + "/10";
            RefreshSegments(_musicSegments, _musicLevel);
            // The commentary toggle shows "WŁ" in green when on and "WYŁ" in neutral when off.
            if (_commentaryToggleButton == null) return;
            Text label = _commentaryToggleButton.GetComponentInChildren<Text>(true);
            if (label != null) label.text = _commentaryEnabled ? "WŁ" : "WYŁ";
            UiSupport.ApplyButtonStyle(_commentaryToggleButton,
                _commentaryEnabled ? RetroButtonVariant.Green : RetroButtonVariant.Neutral, RetroButtonDensity.Regular, false);
        }

        /// <summary>
        /// Returns at once when the haptics rows were not built (large tablet layout), so the
        /// shared refresh path in ShowOptions works in both layouts.
        /// </summary>
        private void RefreshHapticsOptions()
        {
            if (_hapticsLevelText == null) return;
            _hapticsLevelText.text = _hapticsLevel + "/10";
            RefreshSegments(_hapticsSegments, _hapticsLevel);
            if (_hapticsToggleButton == null) return;
            Text label = _hapticsToggleButton.GetComponentInChildren<Text>(true);
            if (label != null) label.text = _hapticsEnabled ? "WŁ" : "WYŁ";
            UiSupport.ApplyButtonStyle(_hapticsToggleButton,
                _hapticsEnabled ? RetroButtonVariant.Green : RetroButtonVariant.Neutral, RetroButtonDensity.Regular, false);
        }

        /// <summary>
        /// Lights the segments below level with fixed colour bands: indices 0–1 red, 2–4 orange,
        /// 5–6 yellow, 7–9 green. The rest are dark. For level 6, indices 0–5 are lit (two red,
        /// three orange, one yellow) and 6–9 are dark.
        /// </summary>
        private static void RefreshSegments(Image[] segments, int level)
        {
            if (segments == null) return;
            for (int index = 0; index < segments.Length; index++)
            {
                if (index >= level) segments[index].color = new Color(0.07f,0.08f,0.12f,1f);
                else if (index < 2) segments[index].color = new Color(0.91f,0.25f,0.19f);
                else if (index < 5) segments[index].color = new Color(0.95f,0.57f,0.16f);
                else if (index < 7) segments[index].color = new Color(0.94f,0.78f,0.18f);
                else segments[index].color = new Color(0.45f,0.82f,0.31f);
            }
        }

        /// <summary>
        /// Copies every stored preference into the working fields before showing the screen, so
        /// changes abandoned with Back never reach storage and the next open starts from saved
        /// values.
        /// </summary>
        private void ShowOptions()
        {
            _nicknameField.text = PlayerProfile.Nickname;
            _defaultRoomNameField.text = PlayerProfile.DefaultRoomName;
            _musicLevel = AudioPreferences.MusicLevel; _commentaryEnabled = AudioPreferences.CommentaryEnabled;
            _difficulty = DifficultyPreferences.Level;
            _hapticsLevel = HapticPreferences.StrengthLevel; _hapticsEnabled = HapticPreferences.Enabled;
            _favouriteTeam = TeamPreferences.FavouriteTeam;
            RefreshFavouriteTeam();
            RefreshAudioOptions();
            RefreshHapticsOptions(); RefreshDifficultyOption(); RefreshControlsHelp(true);
            _nicknameStatus.text = "";
            _optionsScreen.SetActive(true);
            // Moves the overlay to the last sibling so it draws above the main menu built earlier
            // on the same canvas.
            _optionsScreen.transform.SetAsLastSibling();
            // Registers HideOptions as the close action for this modal.
            UiModalStack.Push(_optionsScreen, HideOptions);
        }

        /// <summary>
        /// Used both by the Back button and by the modal stack's close action.
        /// </summary>
        private void HideOptions()
        {
            _optionsScreen.SetActive(false);
            UiModalStack.Pop(_optionsScreen);
        }

        /// <summary>
        /// Validates the nickname, then the room name, and stops at the first failure with a
        /// message. Only after both pass are the team, audio, difficulty and haptics preferences
        /// written and the screen closed.
        /// </summary>
        private void SaveOptions()
        {
            if (!PlayerProfile.TrySaveNickname(_nicknameField.text, out string saved))
            {
                _nicknameStatus.color = new Color(1f, 0.45f, 0.35f);
                _nicknameStatus.text = "Pseudonim musi mieć od 2 do 20 znaków.";
                return;
            }
            // Shows the value that PlayerProfile actually stored, which may differ from what was
            // typed.
            _nicknameField.text = saved;
            // When only the room name fails, this returns after the nickname step has already
            // succeeded.
            if (!PlayerProfile.TrySaveDefaultRoomName(_defaultRoomNameField.text, out string roomName))
            {
                _nicknameStatus.color = new Color(1f, 0.45f, 0.35f);
                _nicknameStatus.text = "Nazwa pokoju musi mieć od 2 do 28 znaków.";
                return;
            }
            _defaultRoomNameField.text = roomName;
            // Match defaults and team labels are reapplied only when the favourite really changed,
            // so saving other options keeps the current team choice.
            if (TeamPreferences.FavouriteTeam != _favouriteTeam)
            {
                TeamPreferences.FavouriteTeam = _favouriteTeam;
                MatchSelection.ApplyDefaults(); RefreshTeamLabels();
            }
            AudioPreferences.MusicLevel = _musicLevel; AudioPreferences.CommentaryEnabled = _commentaryEnabled;
            DifficultyPreferences.Level = _difficulty;
            HapticPreferences.StrengthLevel = _hapticsLevel; HapticPreferences.Enabled = _hapticsEnabled;
            // Applies the new music level to the running menu music with the same 0.32 base factor
            // used in StartMenuMusic.
            if (_menuMusic != null) _menuMusic.volume = 0.32f * AudioPreferences.MusicMultiplier;
            HideOptions();
        }

        private void ShowStatistics()
        {
            // Does nothing if the statistics screen was never created.
            _matchHistoryScreen?.OpenLocal();
        }

        /// <summary>
        /// Loads the menu theme and plays it looped as 2D audio. When the clip cannot be found, it
        /// logs a warning and returns, leaving _menuMusic null.
        /// </summary>
        private void StartMenuMusic()
        {
            AudioClip clip = Resources.Load<AudioClip>(MenuThemeResourcePath);
            if (clip == null)
            {
                Debug.LogWarning("Nie znaleziono muzyki menu: Resources/Audio/Music/MenuTheme");
                AudioClip fallback = Resources.Load<AudioClip>(MenuThemeResourcePath);
                if (fallback == null)
                {
                    Debug.LogWarning("Nie znaleziono muzyki menu w żadnym z podanych katalogów");
                    return;
                }
                clip = fallback;
            }
            var musicObject = new GameObject("MenuMusic");
            // Parented to this object, so the music source is removed together with the menu.
            musicObject.transform.SetParent(transform, false);
            _menuMusic = musicObject.AddComponent<AudioSource>();
            _menuMusic.clip = clip;
            _menuMusic.loop = true;
            // playOnAwake is off because the clip is assigned after the component is added; Play
            // starts it explicitly.
            _menuMusic.playOnAwake = false;
            _menuMusic.spatialBlend = 0f;
            _menuMusic.volume = 0.32f * AudioPreferences.MusicMultiplier;
            _menuMusic.Play();
        }

        /// <summary>
        /// Kept so ConfigureMainMenuNavigation can link them; they are assigned in
        /// BuildTeamSelector and Start.
        /// </summary>
        private Button _playerPreviousButton, _playerNextButton, _computerPreviousButton, _computerNextButton;
        private Button _startGameButton, _multiplayerButton, _statisticsButton, _optionsButton, _quitButton;
        private GameObject _keyboardControlsHelp;
        private GameObject _gamepadControlsHelp;
        private GameObject _touchControlsHelp;
        private Text _controlsSectionTitle;
        /// <summary>
        /// Null until the first refresh, so the first RefreshControlsHelp applies a mode even
        /// without force.
        /// </summary>
        private ControlsHelpMode? _visibleControlsHelp;
        private MultiplayerMenu _multiplayerMenu;
        /// <summary>
        /// Normal until ShowOptions loads the stored difficulty.
        /// </summary>
        private AiDifficulty _difficulty = AiDifficulty.Normal;

        /// <summary>
        /// Builds one 730×500 team card at the given x. The player flag decides which label,
        /// preview and arrow fields receive the created widgets. The header row, the flag on the
        /// left and the team name all sit at the top.
        /// </summary>
        private void BuildTeamSelector(Transform root, bool player, float x, string header)
        {
            Color cardColor = UiSupport.Panel;
            Image card = CreatePanel(root, player ? "PlayerTeamCard" : "ComputerTeamCard", new Vector2(x, -13f), new Vector2(730f, 500f), cardColor);
            UiSupport.ApplySquarePanel(card, cardColor);
            card.gameObject.AddComponent<Outline>().effectColor = UiSupport.PanelLine;
            card.gameObject.GetComponent<Outline>().effectDistance = new Vector2(2f, -2f);
            // A four-unit strip along the top edge of the card; ApplyKit recolours it with the
            // team's interface colour.
            Image accent = CreatePanel(card.transform, "TeamAccent", new Vector2(0f, 248f), new Vector2(730f, 4f), UiSupport.PanelLine);

            CreatePanel(card.transform, "HeaderLineLeft", new Vector2(-205f, 208f), new Vector2(210, 2), UiSupport.PanelLine);
            CreatePanel(card.transform, "HeaderLineRight", new Vector2(205f, 208f), new Vector2(210, 2), UiSupport.PanelLine);
            UiSupport.CreateText(card.transform, header, 18, TextAnchor.MiddleCenter, new Vector2(0.5f, 0.5f),
                                 new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                                 new Vector2(0f, 208f), new Vector2(250, 30), UiSupport.MutedInk);
            RectTransform flagRoot = BuildFlag(card.transform, new Vector2(-205f, 152f));
            Text teamLabel = UiSupport.CreateText(card.transform, "", 44, TextAnchor.MiddleCenter,
                                         new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                                         new Vector2(0.5f, 0.5f), new Vector2(25f, 152f), new Vector2(350f, 52f));
            UiSupport.ApplyDisplayFont(teamLabel);
            if (player) _playerTeamText = teamLabel; else _computerTeamText = teamLabel;

            // The portrait preview fills the lower part of the card; the accent and flag root are
            // attached to it so ApplyKit can update them together.
            TeamPreview preview = BuildPlayerPreview(card.transform, 0f, -60f);
            preview.Accent = accent;
            preview.FlagRoot = flagRoot;
            if (player) _playerPreview = preview; else _computerPreview = preview;
            // Arrow buttons at ±290 on the flag row; each lambda keeps its own player flag, so
            // both cards share CycleTeam.
            Button previous = CreateMenuButton(card.transform, "◀", Vector2.one * .5f,
                                               Vector2.one * .5f, Vector2.one * .5f,
                                               new Vector2(-290f, 152f), _tabletTouchLayout ? new Vector2(68, 68) : new Vector2(58, 56), () => CycleTeam(player, -1), RetroButtonVariant.Neutral, _tabletTouchLayout ? 23 : 20, RetroButtonDensity.Compact, true);
            Button next = CreateMenuButton(card.transform, "▶", Vector2.one * .5f,
                                           Vector2.one * .5f, Vector2.one * .5f,
                                           new Vector2(290f, 152f), _tabletTouchLayout ? new Vector2(68, 68) : new Vector2(58, 56), () => CycleTeam(player, 1), RetroButtonVariant.Neutral, _tabletTouchLayout ? 23 : 20, RetroButtonDensity.Compact, true);
            previous.GetComponentInChildren<Text>().color = UiSupport.Gold;
            next.GetComponentInChildren<Text>().color = UiSupport.Gold;
            if (player) { _playerPreviousButton = previous; _playerNextButton = next; }
            else { _computerPreviousButton = previous; _computerNextButton = next; }
        }

        /// <summary>
        /// Moves the given side to the next or previous team in NationalTeams.All, wrapping at the
        /// ends and skipping the team held by the other side. With teams [A, B, C], player A and
        /// computer B, +1 lands on B (the rival) and moves on to C.
        /// </summary>
        private void CycleTeam(bool player, int direction)
        {
            NationalTeam[] teams = NationalTeams.All; int count = teams.Length;
            NationalTeam own = player ? MatchSelection.PlayerTeam : MatchSelection.ComputerTeam, rival = player ? MatchSelection.ComputerTeam : MatchSelection.PlayerTeam;
            // A team missing from the list starts the cycle from index 0.
            int current = Array.IndexOf(teams, own); if (current < 0) current = 0;
            // The do-while always moves at least one step before checking for the rival.
            do current = (current + direction + count) % count; while (teams[current] == rival);
            if (player) MatchSelection.PlayerTeam = teams[current]; else MatchSelection.ComputerTeam = teams[current]; RefreshTeamLabels();
        }

        /// <summary>
        /// Gets the match kits for the two selected teams, hands them to the preloader, and updates
        /// both labels and previews; the player side uses the Home kit and the computer side the
        /// Guest kit.
        /// </summary>
        private void RefreshTeamLabels()
        {
            MatchKits kits = NationalTeams.KitsForMatch(MatchSelection.PlayerTeam, MatchSelection.ComputerTeam);
            TeamKit player = kits.Home, computer = kits.Guest;
            MatchAssetPreloader.Ensure().SelectTeams(player, computer);
            _playerTeamText.text = player.Name;
            UiSupport.ApplyDisplayFont(_playerTeamText);
            _playerTeamText.color = player.InterfaceColor;
            _computerTeamText.text = computer.Name;
            UiSupport.ApplyDisplayFont(_computerTeamText);
            _computerTeamText.color = computer.InterfaceColor;
            // The kit gives the colours, while the ratings and the portrait resource come from
            // each side's team definition.
            ApplyKit(_playerPreview, player, NationalTeams.Definition(MatchSelection.PlayerTeam), MatchSelection.PlayerTeam);
            ApplyKit(_computerPreview, computer, NationalTeams.Definition(MatchSelection.ComputerTeam), MatchSelection.ComputerTeam);
        }

        /// <summary>
        /// Builds a 660×315 preview: a portrait frame on the left at x = -215, and three skill bars
        /// on the right at x = 125, width 350, at y = 72, -4 and -80.
        /// </summary>
        private static TeamPreview BuildPlayerPreview(Transform root, float x, float y)
        {
            GameObject panel = new GameObject("TeamPlayerPreview", typeof(RectTransform));
            RectTransform rect = (RectTransform)panel.transform;
            rect.SetParent(root, false);
            rect.pivot = new Vector2(0.5f,.5f);
            rect.anchorMin=rect.anchorMax=new Vector2(.5f,.5f);
            rect.anchoredPosition=new Vector2(x,y); rect.sizeDelta=new Vector2(660,315);
            // raycastTarget is off so the decorative preview does not catch clicks meant for the
            // buttons around it.
            Image preview = panel.AddComponent<Image>(); preview.color = new Color(.018f,.028f,.048f,.96f); preview.raycastTarget=false;
            UiSupport.ApplySquarePanel(preview, new Color(.035f,.04f,.085f,1f)); panel.AddComponent<Outline>().effectColor=new Color(.16f,.22f,.32f,.9f); panel.GetComponent<Outline>().effectDistance=new Vector2(1,-1);
            Image backdrop=CreatePanel(panel.transform,"PortraitBackdrop",new Vector2(-215,-2),new Vector2(190,250),new Color(.055f,.06f,.14f,1f)); UiSupport.ApplySquarePanel(backdrop,new Color(.07f,.075f,.16f)); backdrop.gameObject.AddComponent<Outline>().effectColor=new Color(.2f,.32f,.38f,.8f); backdrop.gameObject.GetComponent<Outline>().effectDistance=new Vector2(1,-1);
            GameObject portraitObject=new GameObject("GeneratedPlayerArt",typeof(RectTransform)); RectTransform portraitRect=(RectTransform)portraitObject.transform;
            portraitRect.SetParent(panel.transform,false); portraitRect.pivot=new Vector2(.5f,.5f); portraitRect.anchorMin=portraitRect.anchorMax=new Vector2(.5f,.5f); portraitRect.anchoredPosition=new Vector2(-215,-5); portraitRect.sizeDelta=new Vector2(180,235);
            RawImage portrait=portraitObject.AddComponent<RawImage>(); portrait.color=Color.white; portrait.raycastTarget=false;
            SkillBar pass=BuildSkillBar(panel.transform,"PODANIA",72f,125f,350f), shoot=BuildSkillBar(panel.transform,"STRZAŁY",-4f,125f,350f), defend=BuildSkillBar(panel.transform,"OBRONA",-80f,125f,350f);
            return new TeamPreview{PlayerArt=portrait,PortraitBackdrop=backdrop,Passing=pass,Shooting=shoot,Defense=defend};
        }

        /// <summary>
        /// Draws a small footballer from outlined coloured rectangles and returns references to the
        /// parts that carry kit and hair colours. Variant 0 uses a lighter skin and a brown hair
        /// tone; any other variant uses darker ones.
        /// </summary>
        private static TeamPreview BuildProceduralPlayerPreview(Transform root, float x, float y, int variant)
        {
            GameObject panel = new GameObject("TeamPlayerPreview", typeof(RectTransform));
            RectTransform rect = (RectTransform)panel.transform;
            rect.SetParent(root, false);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(390f, 155f);

            Image preview = panel.AddComponent<Image>();
            preview.color = new Color(0.045f, 0.055f, 0.080f, 0.90f); preview.raycastTarget=false;

            GameObject figure = new GameObject("Figure", typeof(RectTransform));
            RectTransform figureRect = (RectTransform)figure.transform;
            figureRect.SetParent(panel.transform, false);
            figureRect.pivot = new Vector2(0.5f, 0.5f);
            figureRect.anchorMin = figureRect.anchorMax = new Vector2(0.5f, 0.5f);
            figureRect.anchoredPosition = new Vector2(-120f, 0f);
            figureRect.sizeDelta = new Vector2(110f, 145f);

            Color skin = variant == 0
                ? new Color(0.94f, 0.73f, 0.61f)
                : new Color(0.82f, 0.58f, 0.43f);
            Color darkHair = variant == 0
                ? new Color(0.24f, 0.10f, 0.04f)
                : new Color(0.06f, 0.04f, 0.025f);
            Color boot = new Color(0.025f, 0.030f, 0.040f);

            // Parts are created from back to front; later siblings draw on top, so socks and boots
            // come before the shirt, sleeves and head.
            AddPreviewPart(figure.transform, "GroundShadow", new Color(.01f,.01f,.015f,.72f), new Vector2(0f,-65f), new Vector2(54f,7f));
            Image leftSock = AddOutlinedPreviewPart(figure.transform, "LeftSock", Color.white, new Vector2(-12f,-47f), new Vector2(11f,21f), 4f);
            Image rightSock = AddOutlinedPreviewPart(figure.transform, "RightSock", Color.white, new Vector2(12f,-47f), new Vector2(11f,21f), 4f);
            AddOutlinedPreviewPart(figure.transform, "LeftKnee", skin, new Vector2(-12f,-33f), new Vector2(10f,10f), 3f);
            AddOutlinedPreviewPart(figure.transform, "RightKnee", skin, new Vector2(12f,-33f), new Vector2(10f,10f), 3f);
            AddOutlinedPreviewPart(figure.transform, "LeftBoot", boot, new Vector2(-16f,-60f), new Vector2(21f,9f), 3f);
            AddOutlinedPreviewPart(figure.transform, "RightBoot", boot, new Vector2(16f,-60f), new Vector2(21f,9f), 3f);
            Image shorts = AddOutlinedPreviewPart(figure.transform, "Shorts", Color.white, new Vector2(0f,-22f), new Vector2(43f,18f), 4f);

            Image shirt = AddOutlinedPreviewPart(figure.transform, "Shirt", Color.white, new Vector2(0f,5f), new Vector2(47f,39f), 4f);
            Image waistTrim = AddPreviewPart(figure.transform, "WaistTrim", Color.red, new Vector2(0f,-11f), new Vector2(43f,5f));
            Image leftSleeve = AddOutlinedPreviewPart(figure.transform, "LeftSleeve", Color.white, new Vector2(-29f,11f), new Vector2(12f,20f), 3f);
            Image rightSleeve = AddOutlinedPreviewPart(figure.transform, "RightSleeve", Color.white, new Vector2(29f,11f), new Vector2(12f,20f), 3f);
            AddOutlinedPreviewPart(figure.transform, "LeftForearm", skin, new Vector2(-31f,-3f), new Vector2(8f,15f), 3f);
            AddOutlinedPreviewPart(figure.transform, "RightForearm", skin, new Vector2(31f,-3f), new Vector2(8f,15f), 3f);
            AddOutlinedPreviewPart(figure.transform, "LeftHand", skin, new Vector2(-31f,-14f), new Vector2(10f,8f), 3f);
            AddOutlinedPreviewPart(figure.transform, "RightHand", skin, new Vector2(31f,-14f), new Vector2(10f,8f), 3f);
            AddOutlinedPreviewPart(figure.transform, "Neck", skin, new Vector2(0f,27f), new Vector2(13f,9f), 3f);

            // The long-hair pieces share one group sized like the figure, so ApplyPreviewHair can
            // show or hide them with a single SetActive while their positions keep the figure's
            // centre.
            GameObject hairGroup = new GameObject("LongHair", typeof(RectTransform));
            RectTransform hairGroupRect = (RectTransform)hairGroup.transform;
            hairGroupRect.SetParent(figure.transform, false);
            hairGroupRect.pivot = new Vector2(0.5f,.5f);
            hairGroupRect.anchorMin = hairGroupRect.anchorMax = new Vector2(.5f,.5f);
            hairGroupRect.anchoredPosition = Vector2.zero;
            hairGroupRect.sizeDelta = figureRect.sizeDelta;
            Image longBack = AddOutlinedPreviewPart(hairGroup.transform, "LongHairBack", darkHair, new Vector2(0f,35f), new Vector2(25f,36f), 3f);
            Image longLeft = AddOutlinedPreviewPart(hairGroup.transform, "LongHairLeft", darkHair, new Vector2(-16f,34f), new Vector2(7f,31f), 3f);
            Image longRight = AddOutlinedPreviewPart(hairGroup.transform, "LongHairRight", darkHair, new Vector2(16f,34f), new Vector2(7f,31f), 3f);
            Image longPonytail = AddOutlinedPreviewPart(hairGroup.transform, "Ponytail", darkHair, new Vector2(0f,20f), new Vector2(9f,25f), 3f);
            // Ears and head are added after the long hair so they cover it, and the short hair
            // goes on top of the head.
            AddOutlinedPreviewPart(figure.transform, "LeftEar", skin, new Vector2(-17f,43f), new Vector2(6f,10f), 3f);
            AddOutlinedPreviewPart(figure.transform, "RightEar", skin, new Vector2(17f,43f), new Vector2(6f,10f), 3f);
            AddOutlinedPreviewPart(figure.transform, "Head", skin, new Vector2(0f,44f), new Vector2(29f,29f), 4f);
            Image hair = AddOutlinedPreviewPart(figure.transform, "Hair", darkHair, new Vector2(0f,60f), new Vector2(31f,9f), 3f);
            AddPreviewPart(figure.transform, "LeftEye", new Color(0.02f,0.025f,0.035f), new Vector2(-6f,47f), new Vector2(3f,5f));
            AddPreviewPart(figure.transform, "RightEye", new Color(0.02f,0.025f,0.035f), new Vector2(6f,47f), new Vector2(3f,5f));
            AddPreviewPart(figure.transform, "Mouth", new Color(0.18f,0.06f,0.04f), new Vector2(0f,37f), new Vector2(7f,3f));
            Image collarTrim = AddPreviewPart(figure.transform, "CollarTrim", Color.red, new Vector2(0f,23f), new Vector2(18f,5f));

            SkillBar passing = BuildSkillBar(panel.transform, "PODANIA", 43f, 35f, 140f);
            SkillBar shooting = BuildSkillBar(panel.transform, "STRZAŁY", 1f, 35f, 140f);
            SkillBar defense = BuildSkillBar(panel.transform, "OBRONA", -41f, 35f, 140f);
            return new TeamPreview {
                Shirt = shirt, LeftSleeve = leftSleeve, RightSleeve = rightSleeve,
                Trim = collarTrim, WaistTrim = waistTrim, Shorts = shorts,
                LeftSock = leftSock, RightSock = rightSock, HairTop = hair,
                LongHairGroup = hairGroup, LongHairBack = longBack, LongHairLeft = longLeft,
                LongHairRight = longRight, Ponytail = longPonytail,
                Passing = passing, Shooting = shooting, Defense = defense
            };
        }

        /// <summary>
        /// Builds a labelled ten-segment bar: the label at y + 15, a 30-high framed bar at y - 15,
        /// and a right-aligned "n/10" readout at the right end of the label row.
        /// </summary>
        private static SkillBar BuildSkillBar(Transform parent, string label, float y, float x=35f, float width=140f)
        {
            Text text=UiSupport.CreateText(parent,label,16,TextAnchor.MiddleLeft,new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(x,y+15),new Vector2(width,22),new Color(.78f,.82f,.9f)); text.font=UiSupport.MonoFont;
            GameObject barObject=new GameObject(label+"Bar", typeof(RectTransform)); RectTransform barRect=(RectTransform)barObject.transform; barRect.SetParent(parent,false); barRect.pivot=new Vector2(.5f,.5f); barRect.anchorMin=barRect.anchorMax=new Vector2(.5f,.5f); barRect.anchoredPosition=new Vector2(x,y-15); barRect.sizeDelta=new Vector2(width,30);
            Image frame=barObject.AddComponent<Image>(); frame.color=new Color(.015f,.02f,.03f,1f); frame.raycastTarget=false; Outline outline=barObject.AddComponent<Outline>(); outline.effectColor=new Color(.48f,.56f,.68f,.92f); outline.effectDistance=new Vector2(2,-2);
            // Nine 3-unit gaps take 27 units of the inner width. With width 350: inner width is
            // 340, each segment is 31.3 wide, the first is centred at -154.35 and the last at
            // +154.35, so the row is symmetric.
            float totalWidth=width-10f, segmentWidth=(totalWidth-27f)/10f, startX=-totalWidth*.5f+segmentWidth*.5f; Image[] segments=new Image[10];
            for(int i=0;i<10;i++){GameObject segment=new GameObject(string.Format("Segment{0}",i+1),typeof(RectTransform));RectTransform rt=(RectTransform)segment.transform;rt.SetParent(barObject.transform,false);rt.pivot=new Vector2(.5f,.5f);rt.anchorMin=rt.anchorMax=new Vector2(.5f,.5f);rt.anchoredPosition=new Vector2(startX+i*(segmentWidth+3f),0);rt.sizeDelta=new Vector2(segmentWidth,18);Image image=segment.AddComponent<Image>();image.color=new Color(.06f,.09f,.13f,1f);image.raycastTarget=false;segments[i]=image;}
            Text value=UiSupport.CreateText(parent,"0",16,TextAnchor.MiddleRight,new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(x+width*.5f-28,y+15),new Vector2(56,22),UiSupport.Gold);value.font=UiSupport.MonoFont;value.fontStyle=FontStyle.Bold;
            return new SkillBar{Segments=segments,Value=value};
        }

        /// <summary>
        /// Adding an Image to a plain GameObject gives it a RectTransform, which is then centred on
        /// the parent at the given offset and size.
        /// </summary>
        private static Image AddPreviewPart(Transform parent, string name, Color color, Vector2 position, Vector2 size)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(parent, false);
            Image image = part.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
            RectTransform rect = image.rectTransform;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return image;
        }

        /// <summary>
        /// Draws a dark rectangle first and the coloured part on top of it, both centred at the
        /// same point. A 47×39 shirt with outline 4 gets a 51×43 backing, leaving a 2-unit border
        /// on each side.
        /// </summary>
        private static Image AddOutlinedPreviewPart(Transform parent, string name, Color color, Vector2 position, Vector2 size, float outline = 4f)
        {
            AddPreviewPart(parent, name + "Outline", new Color(0.015f, 0.018f, 0.025f), position, size + Vector2.one * outline);
            return AddPreviewPart(parent, name, color, position, size);
        }

        /// <summary>
        /// Fills a preview for one team. It loads that team's portrait and sets point filtering and
        /// clamping when the texture exists. It recolours the accent, applies the flag, tints the
        /// backdrop and sets the three skill bars from the team definition.
        /// </summary>
        private static void ApplyKit(TeamPreview preview, TeamKit kit, TeamDefinition definition, NationalTeam nationalTeam)
        {
            if (preview == null) return;
            // Any team not listed by name here uses the last path in the chain.
            string resource = nationalTeam == NationalTeam.Italy ? "UI/TeamPlayers/ItalyPlayer" : nationalTeam==NationalTeam.England ? "UI/TeamPlayers/EnglandPlayer" : nationalTeam==NationalTeam.Norway ? "UI/TeamPlayers/NorwayPlayer" : nationalTeam==NationalTeam.Spain ? "UI/TeamPlayers/SpainPlayer" : nationalTeam==NationalTeam.Poland ? "UI/TeamPlayers/PolandPlayer" : nationalTeam==NationalTeam.Argentina ? "UI/TeamPlayers/ArgentinaPlayer" : nationalTeam==NationalTeam.France ? "UI/TeamPlayers/FrancePlayer" : nationalTeam==NationalTeam.Morocco ? "UI/TeamPlayers/MoroccoPlayer" : nationalTeam==NationalTeam.Belgium ? "UI/TeamPlayers/BelgiumPlayer" : nationalTeam==NationalTeam.Switzerland ? "UI/TeamPlayers/SwitzerlandPlayer" : nationalTeam==NationalTeam.Brazil ? "UI/TeamPlayers/BrazilPlayer" : nationalTeam==NationalTeam.Portugal ? "UI/TeamPlayers/PortugalPlayer" : nationalTeam==NationalTeam.Netherlands ? "UI/TeamPlayers/NetherlandsPlayer" : "UI/TeamPlayers/MexicoPlayer";
            // If the texture is not found, null is assigned and the portrait shows no art.
            Texture2D art=Resources.Load<Texture2D>(resource); if(art!=null){art.filterMode=FilterMode.Point;art.wrapMode=TextureWrapMode.Clamp;} preview.PlayerArt.texture=art; preview.Accent.color=kit.InterfaceColor;
            ApplyFlag(preview.FlagRoot, nationalTeam);
            // The backdrop colour moves 12% of the way from dark navy toward the kit's interface
            // colour.
            UiSupport.ApplySquarePanel(preview.PortraitBackdrop, Color.Lerp(new Color(.035f,.04f,.1f,1f),kit.InterfaceColor,.12f));
            SetSkillBar(preview.Passing, definition.PassingRating); SetSkillBar(preview.Shooting, definition.ShootingRating); SetSkillBar(preview.Defense, definition.DefenseRating);
        }

        /// <summary>
        /// Centre "VS" badge placed between the two cards at the same height.
        /// </summary>
        private static void BuildVersusBadge(Transform root)
        {
            Image badge = CreatePanel(root, "VersusBadge", new Vector2(0f, -18f), new Vector2(120, 92), UiSupport.PanelRaised);
            badge.gameObject.AddComponent<Outline>().effectColor = UiSupport.PanelLine;
            badge.gameObject.GetComponent<Outline>().effectDistance = new Vector2(3f, -3f);
            CreatePanel(badge.transform, "TopBevel", new Vector2(0f, 44f), new Vector2(116, 4), new Color(0.27f, 0.31f, 0.48f, 1f));
            Text versus = UiSupport.CreateText(badge.transform, "VS", 44, TextAnchor.MiddleCenter, new Vector2(0.5f, 0.5f),
                                               new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                                               Vector2.zero, new Vector2(110, 78), UiSupport.Orange);
            Shadow badgeShadow = versus.gameObject.AddComponent<Shadow>();
            badgeShadow.effectColor = new Color(0.48f, 0.08f, 0.05f, 1f);
            badgeShadow.effectDistance = new Vector2(4f, -5f);
            Outline badgeOutline = versus.gameObject.AddComponent<Outline>();
            badgeOutline.effectColor = new Color(0.015f, 0.025f, 0.05f, 1f);
            badgeOutline.effectDistance = new Vector2(2f, -2f);
        }

        /// <summary>
        /// Dark 66×44 placeholder; NationalFlagUi.ApplyTo fills it when ApplyKit runs.
        /// </summary>
        private static RectTransform BuildFlag(Transform root, Vector2 position)
        {
            GameObject flagObject = new GameObject("TeamFlag", typeof(RectTransform));
            RectTransform rect=(RectTransform)flagObject.transform;rect.SetParent(root,false);rect.pivot=new Vector2(.5f,.5f);rect.anchorMin=rect.anchorMax=new Vector2(.5f,.5f);rect.anchoredPosition=position;rect.sizeDelta=new Vector2(66,44);Image image=flagObject.AddComponent<Image>();image.color=new Color(.015f,.025f,.04f,1f);image.raycastTarget=false;
            return rect;
        }

        private static void ApplyFlag(RectTransform root, NationalTeam team)
        {
            NationalFlagUi.ApplyTo(root, team);
        }

        /// <summary>
        /// Clamps the rating to 0..1, scales it to 10 and rounds it to the number of lit segments.
        /// A rating of 0.67 gives 6.7, rounded to 7 lit segments and "7/10".
        /// </summary>
        private static void SetSkillBar(SkillBar bar, double value)
        {
            int active = Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp01((float)value) * 10f), 0, 10);
            Color offColor = new Color(0.055f, 0.075f, 0.11f, 1f);
            for (int i = 0; i < bar.Segments.Length; i++) {
                // Each lit segment's colour depends on its index, not on the rating: segment 0
                // takes gradient position 0 and segment 9 position 1, so a higher rating extends
                // further into the cooler colours.
                bar.Segments[i].color = i < active ? PowerGradient(i / 9f) : offColor;
            }
            bar.Value.text = active + "/10";
        }

        /// <summary>
        /// Three linear pieces: red to orange up to 0.34, orange to lime up to 0.68, then lime to
        /// teal up to 1. For t = 0.5, the second piece applies with a blend of (0.5 - 0.34) / 0.34
        /// ≈ 0.47.
        /// </summary>
        private static Color PowerGradient(float t)
        {
            t=Mathf.Clamp01(t);
            if(t<.34f)return Color.Lerp(new Color(.95f,.2f,.14f),new Color(1f,.62f,.1f),t/.34f);
            if(t<.68f)return Color.Lerp(new Color(1f,.62f,.1f),new Color(.72f,.9f,.22f),(t-.34f)/.34f);
            return Color.Lerp(new Color(.72f,.9f,.22f),new Color(.16f,.86f,.78f),(t-.68f)/.32f);
        }

        /// <summary>
        /// One hard-coded surname gets the long-hair group and a fixed light colour. Every other
        /// surname hides the group and takes one of five colours chosen by its hash modulo 5.
        /// </summary>
        private static void ApplyPreviewHair(TeamPreview preview, PlayerIdentity identity)
        {
            bool longHaired=identity.Surname=="Haaland"; int hairHash=StableNameHash(identity.Surname);
            Color color=longHaired?new Color(.88f,.7f,.3f):(hairHash%5==0?new Color(.07f,.045f,.03f):hairHash%5==1?new Color(.28f,.13f,.055f):hairHash%5==2?new Color(.78f,.58f,.22f):hairHash%5==3?new Color(.48f,.16f,.06f):new Color(.16f,.09f,.055f));
            preview.HairTop.color=color; preview.LongHairGroup.SetActive(longHaired); preview.LongHairBack.color=color; preview.LongHairLeft.color=color; preview.LongHairRight.color=color; preview.Ponytail.color=color;
        }

        /// <summary>
        /// The result depends only on the characters, so a name maps to the same colour on every
        /// run. Overflow wraps in C#'s default unchecked context, and masking with int.MaxValue
        /// clears the sign bit so that % 5 is never negative. For "Ab": 17·31 + 65 = 592, then
        /// 592·31 + 98 = 18450, and 18450 % 5 = 0.
        /// </summary>
        private static int StableNameHash(string value)
        {
            int hash=17; for(int i=0;i<value.Length;i++) hash=hash*31+value[i]; return hash&int.MaxValue;
        }

        /// <summary>
        /// Full-stretch background behind everything else. The scanline overlay and copper rails
        /// are added to the root after it, so they draw above the background but below the widgets
        /// created later.
        /// </summary>
        private static void BuildMenuBackdrop(Transform root)
        {
            GameObject backdrop = new GameObject("MenuBackground", typeof(RectTransform));
            RectTransform rect = (RectTransform)backdrop.transform;
            rect.SetParent(root, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = Vector2.zero;

            Image image = backdrop.AddComponent<Image>();
            image.color = UiSupport.Screen;
            image.raycastTarget = false;
            UiSupport.AddScanlineOverlay(root, 18);
            UiSupport.AddCopperRails(root, 6f);
        }

        /// <summary>
        /// Shows a modal update dialog at most once per process, whether or not it was closed. The
        /// full-screen dimmer's Image keeps its default raycast target, so it blocks clicks on the
        /// menu below while open.
        /// </summary>
        private void ShowUpdateNotice(PublishedBuild build, bool canDownload)
        {
            // The instance check covers a dialog that is already open; the static flag covers
            // later menu loads in the same run.
            if (_updateNotice != null || _updateNoticeShown) return;
            _updateNoticeShown = true;
            _updateNotice = new GameObject("UpdateNotice", typeof(RectTransform));
            RectTransform rect = (RectTransform)_updateNotice.transform;
            rect.SetParent(_menuCanvas.transform, false);
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero; rect.offsetMax = Vector2.zero;
            _updateNotice.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.72f);
            _updateNotice.transform.SetAsLastSibling();

            Image panel = CreatePanel(_updateNotice.transform, "UpdatePanel", Vector2.zero, new Vector2(820f, 360f), UiSupport.Panel);
            UiSupport.ApplyChunkyPanel(panel, UiSupport.Panel);
            UiSupport.ApplyDisplayFont(UiSupport.CreateText(panel.transform, "DOSTĘPNA NOWA WERSJA", 32, TextAnchor.MiddleCenter,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 118f), new Vector2(760, 52), UiSupport.Gold));
            string publishedAt=UpdateChecker.FormatPublished(build.buildTime);
            // The size is shown only when a download is offered.
            string downloadSize=canDownload?UpdateChecker.FormatSize(build.sizeBytes):"";
            // Joins whatever details exist: date and size, date only, size only, or an empty line
            // when neither formats to text.
            string details=publishedAt.Length>0&&downloadSize.Length>0
                ?"Nowa wersja z "+publishedAt+" ("+downloadSize+")."
                :publishedAt.Length>0?"Nowa wersja z "+publishedAt+"."
                :downloadSize.Length>0?"Rozmiar pobierania: "+downloadSize+".":"";
            string message = canDownload
                ? "Pobierz aktualizację, aby grać po sieci z innymi."
                : "Zaktualizuj grę, aby grać po sieci z innymi.";
            Text body = UiSupport.CreateText(panel.transform,
                "Twoja wersja gry różni się od opublikowanej.\n" +
                details + "\n" + message,
                18, TextAnchor.MiddleCenter, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f), new Vector2(0f, 20f), new Vector2(700f, 140f), UiSupport.Ink);
            body.horizontalOverflow = HorizontalWrapMode.Wrap;
            body.font = UiSupport.MonoFont;
            body.lineSpacing = 1.25f;
            // Without a download only a close button is offered; both branches register
            // CloseUpdateNotice as the modal's close action.
            if (!canDownload)
            {
                CreateMenuButton(panel.transform, "ZAMKNIJ", new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0,-112), new Vector2(320,56), CloseUpdateNotice, RetroButtonVariant.Neutral, 18);
                UiModalStack.Push(_updateNotice, CloseUpdateNotice);
                return;
            }
            CreateMenuButton(panel.transform, "ANULUJ", new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(-180,-112), new Vector2(320,56), CloseUpdateNotice, RetroButtonVariant.Neutral, 18);
            CreateMenuButton(panel.transform, "POBIERZ", new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), new Vector2(180,-112), new Vector2(320,56), OpenDownloadPage, RetroButtonVariant.Green, 18);
            UiModalStack.Push(_updateNotice, CloseUpdateNotice);
        }

        /// <summary>
        /// Hides the dialog, removes it from the modal stack and destroys it. The static flag stays
        /// set, so it does not reappear.
        /// </summary>
        private void CloseUpdateNotice()
        {
            if (_updateNotice == null) return;
            _updateNotice.SetActive(false);
            UiModalStack.Pop(_updateNotice);
            Destroy(_updateNotice); _updateNotice = null;
        }

        /// <summary>
        /// Opens the download page through Application.OpenURL, then closes the dialog.
        /// </summary>
        private void OpenDownloadPage()
        {
            Application.OpenURL("https://tactics-football.example/tf-lobby/downloads");
            CloseUpdateNotice();
        }

        /// <summary>
        /// Centred decorative panel; raycastTarget is off so it never takes clicks from buttons
        /// placed over it.
        /// </summary>
        private static Image CreatePanel(Transform parent, string name, Vector2 position, Vector2 size, Color color)
        {
            GameObject panel = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)panel.transform;
            rect.SetParent(parent, false);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            Image image = panel.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Single-line input field with a dark background, outline and white bold text, padded 14
        /// units on each side. Every field gets the same GameObject name.
        /// </summary>
        private static InputField CreateInputField(Transform parent, string initialValue, Vector2 position, Vector2 size)
        {
            GameObject fieldObject = new GameObject("NicknameInput", typeof(RectTransform));
            RectTransform fieldRect = (RectTransform)fieldObject.transform;
            fieldRect.SetParent(parent, false);
            fieldRect.pivot = new Vector2(0.5f, 0.5f);
            fieldRect.anchorMin = fieldRect.anchorMax = new Vector2(0.5f, 0.5f);
            fieldRect.anchoredPosition = position;
            fieldRect.sizeDelta = size;
            Image background = fieldObject.AddComponent<Image>();
            background.color = new Color(0.035f, 0.055f, 0.085f, 1f);
            Outline fieldOutline = fieldObject.AddComponent<Outline>();
            fieldOutline.effectColor = new Color(0.25f, 0.40f, 0.52f, 1f);
            fieldOutline.effectDistance = new Vector2(2f, -2f);
            Text text = UiSupport.CreateText(fieldObject.transform, initialValue ?? "", 20, TextAnchor.MiddleLeft,
                Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, Color.white);
            text.rectTransform.offsetMin = new Vector2(14f, 0f); text.rectTransform.offsetMax = new Vector2(-14f, 0f);
            // Rich text is off so typed tags are shown as plain characters.
            text.supportRichText = false; text.fontStyle=FontStyle.Bold;
            Outline textOutline=text.gameObject.AddComponent<Outline>(); textOutline.effectColor=new Color(.025f,.045f,.07f,.95f); textOutline.effectDistance=new Vector2(2f,-2f);
            InputField field = fieldObject.AddComponent<InputField>();
            field.targetGraphic = background;
            field.textComponent = text;
            field.lineType = InputField.LineType.SingleLine;
            // Adds the gamepad focus outline and a focus highlight, so the field shows when it is
            // selected.
            fieldObject.AddComponent<GamepadFocusOutline>();
            fieldObject.AddComponent<InputFieldFocusHighlight>();
            return field;
        }

        /// <summary>
        /// Shortcut to UiSupport.CreateRetroButton with compact density and monospace off by
        /// default.
        /// </summary>
        private static Button CreateMenuButton(Transform parent, string label, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 anchoredPosition, Vector2 size, Action onClick, RetroButtonVariant variant, int fontSize, RetroButtonDensity density = RetroButtonDensity.Regular, bool monospace = false)
        {
            return UiSupport.CreateRetroButton(parent, label, anchorMin, anchorMax, pivot, anchoredPosition, size, onClick, variant, fontSize, density, monospace);
        }

        /// <summary>
        /// Explicit links for the nine main buttons. Left and right wrap within each row, so moving
        /// left from the player's previous arrow reaches the computer's next arrow, and moving
        /// right from quit reaches statistics. Up and down move between the cards and the two
        /// button rows, with nothing below the bottom row.
        /// </summary>
        private void ConfigureMainMenuNavigation()
        {
            SetNavigation(_playerPreviousButton, null, _startGameButton, _computerNextButton, _playerNextButton);
            SetNavigation(_playerNextButton, null, _startGameButton, _playerPreviousButton, _computerPreviousButton);
            SetNavigation(_computerPreviousButton, null, _multiplayerButton, _playerNextButton, _computerNextButton);
            SetNavigation(_computerNextButton, null, _multiplayerButton, _computerPreviousButton, _playerPreviousButton);
            SetNavigation(_startGameButton, _playerNextButton, _statisticsButton, _multiplayerButton, _multiplayerButton);
            SetNavigation(_multiplayerButton, _computerPreviousButton, _quitButton, _startGameButton, _startGameButton);
            SetNavigation(_statisticsButton, _startGameButton, null, _quitButton, _optionsButton);
            SetNavigation(_optionsButton, _startGameButton, null, _statisticsButton, _quitButton);
            SetNavigation(_quitButton, _multiplayerButton, null, _optionsButton, _statisticsButton);
        }

        /// <summary>
        /// Navigation is a struct, so it is copied, changed and assigned back; changing
        /// button.navigation in place would not take effect.
        /// </summary>
        private static void SetNavigation(Button button, Selectable up, Selectable down, Selectable left, Selectable right)
        {
            Navigation navigation = button.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = up; navigation.selectOnDown = down;
            navigation.selectOnLeft = left; navigation.selectOnRight = right;
            button.navigation = navigation;
        }

        /// <summary>
        /// Adds a 24-unit settings icon at x = -76 and shifts the button's label 28 units right to
        /// make room. If the texture is missing, the button stays unchanged.
        /// </summary>
        private static void AddSettingsIcon(Button button)
        {
            Texture2D icon = Resources.Load<Texture2D>("UI/Widgets/SettingsMaterial");
            if (icon == null) return;
            button.GetComponentInChildren<Text>().rectTransform.offsetMin = new Vector2(28f, 0f);
            GameObject iconObject = new GameObject("SettingsIcon", typeof(RectTransform));
            RectTransform rect = (RectTransform)iconObject.transform;
            rect.SetParent(button.transform, false);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(-76f, 0f);
            rect.sizeDelta = new Vector2(24f, 24f);
            RawImage image = iconObject.AddComponent<RawImage>();
            image.texture = icon;
            image.color = new Color(0.01f, 0.025f, 0.040f, 1f);
            image.raycastTarget = false;
        }

        /// <summary>
        /// Reuses the scene's main camera or creates one with a solid dark background. An
        /// AudioListener is added only when none exists anywhere, so the menu music can be heard.
        /// </summary>
        private static void BuildBackgroundCamera()
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                var cameraObject = new GameObject("Main Camera");
                cameraObject.tag = "MainCamera";
                camera = cameraObject.AddComponent<Camera>();
                camera.clearFlags = CameraClearFlags.SolidColor;
                camera.backgroundColor = new Color(0.08f, 0.1f, 0.14f);
            }
            if (UnityEngine.Object.FindAnyObjectByType<AudioListener>() == null)
                camera.gameObject.AddComponent<AudioListener>();
        }

        /// <summary>
        /// Blocks all further menu input before loading: the raycaster is turned off and a
        /// non-interactable CanvasGroup is added. The menu music source is handed to the loading
        /// screen and may be null if no clip was found.
        /// </summary>
        private void StartGame()
        {
            if (_startingMatch) return;
            _startingMatch = true;
            _menuCanvas.GetComponent<GraphicRaycaster>().enabled = false;
            _menuCanvas.gameObject.AddComponent<CanvasGroup>().interactable = false;
            MatchLoadingScreen.LoadGame(_menuMusic);
        }

        private void ShowMultiplayer()
        {
            _multiplayerMenu.Open();
        }

        /// <summary>
        /// Quitting is left to TvOSExitPolicy.
        /// </summary>
        private static void QuitGame()
        {
            TvOSExitPolicy.QuitFromMainMenu();
        }

        /// <summary>
        /// Holds references to one preview's widgets. ApplyKit uses the portrait, accent, flag,
        /// backdrop and skill bars; the figure and hair fields are filled only by
        /// BuildProceduralPlayerPreview and read by ApplyPreviewHair.
        /// </summary>
        private sealed class TeamPreview
        {
            public RawImage PlayerArt;
            public Image Accent;
            public RectTransform FlagRoot;
            public Image PortraitBackdrop;
            public Image Shirt;
            public Image LeftSleeve;
            public Image RightSleeve;
            public Image Trim;
            public Image WaistTrim;
            public Image Shorts;
            public Image LeftSock;
            public Image RightSock;
            public Image HairTop;
            public GameObject LongHairGroup;
            public Image LongHairBack;
            public Image LongHairLeft;
            public Image LongHairRight;
            public Image Ponytail;
            public SkillBar Passing;
            public SkillBar Shooting;
            public SkillBar Defense;
        }

        /// <summary>
        /// The ten segment images and the "n/10" readout that SetSkillBar updates together.
        /// </summary>
        private sealed class SkillBar
        {
            public Image[] Segments;
            public Text Value;
        }
    }
}
