/*
 * Builds and runs the statistics screen: a hidden canvas tree with tab buttons, a paged row list,
 * a message line and a match details panel. SelectView resets the state and fills the list, at
 * once from the local stores or through StatsClient coroutines whose callbacks end in ShowRows or
 * ShowError. Clickable rows lead to OpenLocalMatch or OpenNetworkMatch, then EnterDetails and
 * ShowDetails, and WatchGoals leads to BeginReplay, which passes the clips to GoalReplaySession
 * and loads the match scene. _view, _inDetails, _report and _replayStarting decide what Back, the
 * tab buttons and WatchGoals do, and StopAllCoroutines in SelectView, EnterDetails and Hide drops
 * requests that were started for an earlier view. Build must run before any Open method, because
 * every UI field is assigned there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TacticsFootball.Core;
using UnityEngine;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The STATYSTYKI screen of the main menu. Local tabs show the career totals and the history
    /// of matches against the computer; online tabs show the stats server's players' table, Elo
    /// ranking, scorers, records and match history. A match opens its details, from which its
    /// goals can be watched in the match scene; when the replay ends the menu reopens the details
    /// through OpenMatchDetailsAfterReplay.
    /// </summary>
    public sealed class StatsScreen : MonoBehaviour
    {
        /// <summary>
        /// RenderPage turns the row count into pages by ceiling division: 23 rows give (23 + 9) /
        /// 10 = 3 pages, the last one showing three rows.
        /// </summary>
        private const int RowsPerPage = 10;
        /// <summary>How many rows each online list asks the server for.</summary>
        private const int NetworkLimit = 50;
        /// <summary>
        /// Each row's rect is 6 units shorter than this spacing (38 units), which leaves a gap
        /// between stacked rows.
        /// </summary>
        private const float RowHeight = 44f;
        /// <summary>
        /// The column header and every row share this width, so the monospaced header fields line
        /// up with the fields of the formatted rows.
        /// </summary>
        private const float RowWidth = 1560f;
        /// <summary>Centre of the first row in the content panel; the tenth sits at -206.</summary>
        private const float FirstRowY = 190f;
        /// <summary>
        /// The empty-list message for the Players, Elo, Records and online history tabs; Scorers
        /// has its own text.
        /// </summary>
        private const string NoNetworkMatches = "Brak rozegranych meczów sieciowych.";

        /// <summary>The tabs, in the order of their buttons.</summary>
        private enum View { Career, LocalHistory, Players, Elo, Scorers, Records, NetworkHistory }

        /// <summary>
        /// Indexed by the View value; its length sets how many tabs are built and the wraparound in
        /// OnMenuTabRequested, so each View needs a label at the same position.
        /// </summary>
        private static readonly string[] TabLabels =
        {
            "KARIERA", "HISTORIA", "TABELA", "RANKING ELO", "STRZELCY", "REKORDY", "MECZE ONLINE"
        };

        /// <summary>
        /// All UI references are assigned in Build and never reassigned.
        /// </summary>
        private GameObject _root;
        private Button[] _tabs;
        private Text _heading;
        private Text _columns;
        private Transform _rowsRoot;
        private Text _message;
        private GameObject _paging;
        private Text _pageText;
        /// <summary>
        /// Lives in the same content panel as the rows and the message; SelectView hides it and
        /// EnterDetails clears the list, so the list and the details are not shown together.
        /// </summary>
        private GameObject _details;
        private Text _detailsScore;
        private Text _detailsSummary;
        private Text _detailsTable;
        private Text _detailsGoals;
        private Text _detailsStatus;
        private Button _watchButton;

        /// <summary>
        /// The current tab; it is also where Back returns from a match's details and where
        /// shoulder-button stepping starts.
        /// </summary>
        private View _view;
        /// <summary>
        /// The whole list of the current tab, while only the rows of one page have objects at any
        /// moment.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// Zero-based; RenderPage clamps it, so TurnPage may step past either end without checking.
        /// </summary>
        private int _page;
        /// <summary>True while a match's details (or their loading) replace the tab's list.</summary>
        private bool _inDetails;
        /// <summary>
        /// Null in the list, and while an online report is still loading; WatchGoals does nothing
        /// while it is null.
        /// </summary>
        private MatchReport _report;
        /// <summary>
        /// Chooses between the clips loaded with a local report and a replay fetched from the
        /// server.
        /// </summary>
        private bool _reportLocal;
        /// <summary>
        /// Loaded together with a local report; null for an online one.
        /// </summary>
        private List<GoalClip> _clips;
        /// <summary>
        /// Set once the clips go to the match scene; it blocks Back, tab stepping and a second
        /// WatchGoals until Show clears it.
        /// </summary>
        private bool _replayStarting;

        /// <summary>Builds the hidden screen under the menu canvas.</summary>
        public void Build(Transform parent)
        {
            // Everything below is parented to this root, so activating or hiding the root shows or
            // hides the whole screen.
            _root = UiSupport.CreateScreenRoot(parent, "Statistics");
            UiSupport.ApplyDisplayFont(UiSupport.CreateCentredText(_root.transform, "STATYSTYKI", 38, TextAnchor.MiddleCenter,
                new Vector2(0f, 440f), new Vector2(500f, 60f), UiSupport.Gold));

            // Seven tabs 232 units apart, centred on the screen: local ones first, online after.
            _tabs = new Button[TabLabels.Length];
            for (int index = 0; index < TabLabels.Length; index++)
            {
                // The for variable is shared by all iterations, so the button lambda captures this
                // per-iteration copy; capturing index would make every button select the value
                // after the loop.
                View view = (View)index;
                // X is (index - 3) * 232: tab 0 sits at -696, tab 3 at 0 and tab 6 at +696.
                _tabs[index] = UiSupport.CreateCentredButton(_root.transform, TabLabels[index], new Vector2((index - 3) * 232f, 365f),
                    new Vector2(220f, 50f), () => SelectView(view), RetroButtonVariant.Neutral, 16);
            }

            // Children are placed from the panel's centre: heading at 285, column header at 240,
            // rows from 190 downward, paging at -275.
            Image panel = UiSupport.CreateRetroPanel(_root.transform, "StatsContent", new Vector2(0f, -15f),
                new Vector2(1640f, 640f), UiSupport.Panel);
            Transform content = panel.transform;
            _heading = UiSupport.CreateCentredText(content, "", 22, TextAnchor.MiddleCenter, new Vector2(0f, 285f), new Vector2(1500f, 40f), UiSupport.Orange);
            UiSupport.ApplyDisplayFont(_heading);
            _columns = UiSupport.CreateCentredMonoText(content, "", 16, TextAnchor.MiddleLeft, new Vector2(0f, 240f), new Vector2(RowWidth, 30f), UiSupport.MutedInk);
            // A separate layer, so ClearRows deletes only the rows and keeps the heading, column
            // header and message.
            _rowsRoot = Stretch(content, "Rows").transform;
            // Shows the empty, loading and error texts over the rows area.
            _message = UiSupport.CreateCentredText(content, "", 20, TextAnchor.MiddleCenter, Vector2.zero, new Vector2(1400f, 200f), UiSupport.Ink);
            // Wrapping keeps a long reason from the server within the 1400-unit width.
            _message.horizontalOverflow = HorizontalWrapMode.Wrap;

            // RenderPage shows or hides this whole layer at once.
            _paging = Stretch(content, "Paging");
            UiSupport.CreateCentredButton(_paging.transform, "◀ POPRZEDNIA", new Vector2(-260f, -275f), new Vector2(240f, 40f),
                () => TurnPage(-1), RetroButtonVariant.Neutral, 15, RetroButtonDensity.Compact, true);
            _pageText = UiSupport.CreateCentredMonoText(_paging.transform, "", 16, TextAnchor.MiddleCenter, new Vector2(0f, -275f), new Vector2(220f, 40f), UiSupport.Gold);
            UiSupport.CreateCentredButton(_paging.transform, "NASTĘPNA ▶", new Vector2(260f, -275f), new Vector2(240f, 40f),
                () => TurnPage(1), RetroButtonVariant.Neutral, 15, RetroButtonDensity.Compact, true);

            // Hidden until ShowDetails fills and activates it.
            _details = Stretch(content, "MatchDetails");
            _detailsScore = UiSupport.CreateCentredText(_details.transform, "", 34, TextAnchor.MiddleCenter, new Vector2(0f, 235f), new Vector2(1500f, 56f), UiSupport.Gold);
            UiSupport.ApplyDisplayFont(_detailsScore);
            _detailsSummary = UiSupport.CreateCentredMonoText(_details.transform, "", 17, TextAnchor.MiddleCenter, new Vector2(0f, 190f), new Vector2(1500f, 34f), UiSupport.MutedInk);
            _detailsTable = UiSupport.CreateCentredMonoText(_details.transform, "", 17, TextAnchor.UpperLeft, new Vector2(-390f, -20f), new Vector2(740f, 380f), UiSupport.Ink);
            _detailsGoals = UiSupport.CreateCentredMonoText(_details.transform, "", 17, TextAnchor.UpperLeft, new Vector2(400f, -20f), new Vector2(700f, 380f), UiSupport.Ink);
            // The table and the goal list stand side by side, so equal spacing keeps their lines
            // level.
            _detailsTable.lineSpacing = _detailsGoals.lineSpacing = 1.25f;
            _detailsStatus = UiSupport.CreateCentredMonoText(_details.transform, "", 16, TextAnchor.MiddleCenter, new Vector2(0f, -225f), new Vector2(1500f, 30f), UiSupport.Orange);
            _watchButton = UiSupport.CreateCentredButton(_details.transform, "OBEJRZYJ GOLE", new Vector2(0f, -272f), new Vector2(360f, 52f),
                WatchGoals, RetroButtonVariant.Green, 18);

            // Placed on the root, outside the content panel, so it stays visible in the list and
            // in the details.
            UiSupport.CreateCentredButton(_root.transform, "WRÓĆ", new Vector2(0f, -400f), new Vector2(400f, 56f), Back, RetroButtonVariant.Neutral, 18);
            // Directional focus between the tabs, rows and buttons, refreshed as rows change.
            SpatialFocusNavigation.Ensure(_root);
            // Built inactive; Show activates it.
            _root.SetActive(false);
        }

        /// <summary>Opens the screen on the career totals (the menu's STATYSTYKI button).</summary>
        public void OpenLocal() => Open(View.Career);

        /// <summary>
        /// Opens straight on the local history tab, where OpenLocal opens on the career totals.
        /// </summary>
        public void OpenLocalHistory() => Open(View.LocalHistory);

        /// <summary>
        /// Opens straight on the online match history tab.
        /// </summary>
        public void OpenNetworkHistory() => Open(View.NetworkHistory);

        /// <summary>
        /// Reopens a match's details after its goals were watched; WRÓĆ then leads to the history
        /// list the match belongs to.
        /// </summary>
        public void OpenMatchDetailsAfterReplay(string matchId, bool localMatch)
        {
            // Show without SelectView: the history list is not fetched, yet _view is set, so Back
            // from these details selects the right history list.
            Show(localMatch ? View.LocalHistory : View.NetworkHistory);
            // A local report loads at once; an online one starts a fetch coroutine.
            if (localMatch) OpenLocalMatch(matchId);
            else OpenNetworkMatch(matchId);
        }

        private void OnEnable()
        {
            // Subscribed only while the component is enabled; the handler also checks that this
            // screen is the top modal.
            InputDeviceTracker.MenuTabRequested += OnMenuTabRequested;
        }

        private void OnDisable()
        {
            InputDeviceTracker.MenuTabRequested -= OnMenuTabRequested;
        }

        private void Open(View view)
        {
            // Show activates the root and pushes it on the modal stack before SelectView fills the
            // chosen tab.
            Show(view);
            SelectView(view);
        }

        private void Show(View view)
        {
            _view = view;
            // Cleared on every opening, so after returning from a replay Back and tab stepping
            // work again.
            _replayStarting = false;
            _root.SetActive(true);
            // Drawn above the menu, like the options screen.
            _root.transform.SetAsLastSibling();
            // Back is handed over together with the root; Hide pops it again.
            UiModalStack.Push(_root, Back);
            FocusTab();
        }

        private void Hide()
        {
            // Stops any pending request, so its answer never fills the hidden screen.
            StopAllCoroutines();
            _root.SetActive(false);
            UiModalStack.Pop(_root);
        }

        /// <summary>WRÓĆ and cancel: from a match's details back to the tab's list, else close.</summary>
        private void Back()
        {
            // Once the replay is starting, Back is ignored while the match scene loads.
            if (_replayStarting) return;
            // From the details, SelectView rebuilds the current tab's list, fetching an online
            // list again.
            if (_inDetails) SelectView(_view);
            else Hide();
        }

        /// <summary>The pad's shoulder buttons step through the tabs while this screen is on top.</summary>
        private void OnMenuTabRequested(int direction)
        {
            // Ignored before Build, while a replay is starting, or while another modal covers this
            // screen.
            if (_root == null || _replayStarting || UiModalStack.TopRoot != _root) return;
            int count = TabLabels.Length;
            // Adding count before the modulo keeps the index non-negative: from Career (0) with
            // -1, (0 - 1 + 7) % 7 = 6, the online history; from 6 with +1, 7 % 7 = 0.
            SelectView((View)(((int)_view + direction + count) % count));
            // SelectView does not move focus, so the newly selected tab is focused here.
            FocusTab();
        }

        /// <summary>
        /// Shows a tab's list. An online list is fetched anew every time; a request still running
        /// for the previous tab is stopped, so its answer never lands in the wrong list.
        /// </summary>
        private void SelectView(View view)
        {
            StopAllCoroutines();
            _view = view;
            // Leaving the details: the report is dropped, so WatchGoals does nothing until a match
            // is opened again.
            _inDetails = false;
            _report = null;
            _details.SetActive(false);
            // The chosen tab is styled Selected and all others Neutral.
            for (int index = 0; index < _tabs.Length; index++)
                UiSupport.ApplyButtonStyle(_tabs[index], index == (int)view ? RetroButtonVariant.Selected : RetroButtonVariant.Neutral,
                    RetroButtonDensity.Regular, false);
            // The local tabs fill at once from the stores; the online tabs show a loading text
            // through Load and are filled later by the request's callbacks.
            switch (view)
            {
                case View.Career:
                    SetHeading("KARIERA · MECZE Z KOMPUTEREM", "");
                    // CareerRows returns an empty list when no match was played, so the message
                    // shows instead.
                    ShowRows(CareerRows(CareerStatisticsStore.Load()), "Nie rozegrano jeszcze meczu z komputerem.");
                    break;
                case View.LocalHistory:
                    SetHeading("HISTORIA MECZÓW Z KOMPUTEREM", MatchColumns("STRZELCY"));
                    ShowRows(MatchRows(LocalMatchHistoryStore.List(), true),
                        "Brak zapisanych meczów. Rozegraj mecz z komputerem, a pojawi się tutaj.");
                    break;
                case View.Players:
                    // The header's field widths follow the row format in PlayerRows, so header and
                    // rows line up in the mono font.
                    SetHeading("TABELA GRACZY · GRA SIECIOWA",
                        $"{"#",3}  {"GRACZ",-20} {"M",4} {"W",4} {"R",4} {"P",4} {"BRAMKI",8} {"+/-",5} {"PKT",5}");
                    // On success the callback turns the server rows into display rows; on failure
                    // ShowError puts the reason in the message line.
                    Load(StatsClient.ListPlayers(NetworkLimit, rows => ShowRows(PlayerRows(rows), NoNetworkMatches), ShowError));
                    break;
                case View.Elo:
                    SetHeading("RANKING ELO · GRA SIECIOWA",
                        $"{"#",3}  {"GRACZ",-20} {"ELO",5} {"ZMIANA",7} {"M",4} {"W",4} {"P",4}  RUCH");
                    Load(StatsClient.ListEloPlayers(NetworkLimit, rows => ShowRows(EloRows(rows), NoNetworkMatches), ShowError));
                    break;
                case View.Scorers:
                    SetHeading("KLASYFIKACJA STRZELCÓW · GRA SIECIOWA",
                        $"{"#",3}  {"ZAWODNIK",-24} {"REPREZENTACJA",-18} {"GOLE",5} {"ASYSTY",7} {"MECZE",6}");
                    Load(StatsClient.ListScorers(NetworkLimit, rows => ShowRows(ScorerRows(rows), "Nie padł jeszcze żaden gol w grze sieciowej."), ShowError));
                    break;
                case View.Records:
                    SetHeading("REKORDY · GRA SIECIOWA", $"{"REKORD",-22} {"WYNIK",-9} {"GRACZ (ZAWODNIK)",-30} MECZ");
                    // The records request takes no row limit.
                    Load(StatsClient.ListRecords(rows => ShowRows(RecordRows(rows), NoNetworkMatches), ShowError));
                    break;
                case View.NetworkHistory:
                    SetHeading("HISTORIA MECZÓW SIECIOWYCH", MatchColumns("GRACZE"));
                    Load(StatsClient.ListMatches(NetworkLimit, rows => ShowRows(MatchRows(rows, false), NoNetworkMatches), ShowError));
                    break;
            }
        }

        private void SetHeading(string heading, string columns)
        {
            _heading.text = heading;
            _columns.text = columns;
        }

        private void Load(IEnumerator request)
        {
            // An empty list makes ShowRows show the loading text as its message.
            ShowRows(new List<Row>(), "Wczytywanie…");
            StartCoroutine(request);
        }

        private void ShowError(string reason)
        {
            // The reason replaces the list as the empty-list message.
            ShowRows(new List<Row>(), reason);
        }

        /// <summary>Puts a list on screen from its first page; the message shows when it is empty.</summary>
        private void ShowRows(List<Row> rows, string emptyMessage)
        {
            _rows.Clear();
            _rows.AddRange(rows);
            // Every new list starts on its first page.
            _page = 0;
            _message.text = rows.Count == 0 ? emptyMessage : "";
            RenderPage();
        }

        private void TurnPage(int direction)
        {
            // The step may overshoot; RenderPage clamps it back, so turning past either end stays
            // at that end.
            _page += direction;
            RenderPage();
        }

        private void RenderPage()
        {
            ClearRows();
            // Ceiling division with at least one page, so an empty list shows STRONA 1/1 and the
            // clamp below has a valid range.
            int pages = Mathf.Max(1, (_rows.Count + RowsPerPage - 1) / RowsPerPage);
            _page = Mathf.Clamp(_page, 0, pages - 1);
            for (int slot = 0; slot < RowsPerPage; slot++)
            {
                // Example: page 2, slot 3 gives index 2 * 10 + 3 = 23.
                int index = _page * RowsPerPage + slot;
                if (index >= _rows.Count) break;
                // Slot 0 sits at y 190, slot 1 at 146, and so on down by 44.
                CreateRow(_rows[index], FirstRowY - slot * RowHeight);
            }
            _pageText.text = $"STRONA {_page + 1}/{pages}";
            // The paging buttons show only when there is more than one page.
            _paging.SetActive(pages > 1);
            // A focused row that was just removed hands the focus back to the tab.
            if (InputDeviceTracker.GamepadActive && !UiFocus.IsUsable(UiFocus.Current)) FocusTab();
        }

        private void ClearRows()
        {
            var old = new List<GameObject>();
            foreach (Transform child in _rowsRoot) old.Add(child.gameObject);
            foreach (GameObject row in old)
            {
                // Hidden at once; Destroy only happens at the end of the frame.
                row.SetActive(false);
                Destroy(row);
            }
        }

        /// <summary>A plain mono line, or a flat button with the line as its label when it opens a match.</summary>
        private void CreateRow(Row row, float y)
        {
            Text text;
            // A row without a click is plain text; one with a click becomes a button.
            if (row.Click == null)
            {
                // Height 44 - 6 = 38, leaving a gap between rows.
                text = UiSupport.CreateCentredMonoText(_rowsRoot, row.Text, 17, TextAnchor.MiddleLeft, new Vector2(0f, y), new Vector2(RowWidth, RowHeight - 6f), UiSupport.Ink);
            }
            else
            {
                Button button = UiSupport.CreateCentredButton(_rowsRoot, row.Text, new Vector2(0f, y), new Vector2(RowWidth, RowHeight - 6f), row.Click,
                    RetroButtonVariant.Neutral, 17, RetroButtonDensity.Compact, true);
                // The button's own label is left-aligned to match the column header.
                text = button.GetComponentInChildren<Text>();
                text.alignment = TextAnchor.MiddleLeft;
            }
            // Names typed by players are shown as typed, never read as markup.
            text.supportRichText = false;
        }

        private void FocusTab()
        {
            // Focus moves only while a gamepad is active; mouse users get no forced focus.
            if (InputDeviceTracker.GamepadActive) UiFocus.Focus(_tabs[(int)_view].gameObject);
        }

        // ------------------------------------------------------------------ lists ------

        private static List<Row> CareerRows(CareerStatisticsData career)
        {
            var rows = new List<Row>();
            // No matches played: an empty list, so the career tab shows its message.
            if (career.MatchesPlayed == 0) return rows;
            rows.Add(CareerLine("MECZE", career.MatchesPlayed.ToString()));
            rows.Add(CareerLine("ZWYCIĘSTWA", career.Wins.ToString()));
            rows.Add(CareerLine("PORAŻKI", career.Losses.ToString()));
            rows.Add(CareerLine("BRAMKI", $"{career.GoalsFor}:{career.GoalsAgainst}"));
            rows.Add(CareerLine("STRZAŁY CELNE", career.ShotsOnTarget.ToString()));
            rows.Add(CareerLine("PODANIA CELNE", career.CompletedPasses.ToString()));
            rows.Add(CareerLine("WYGRANE ODBIORY", career.TacklesWon.ToString()));
            // The biggest win line appears only after at least one win.
            if (career.Wins > 0)
                rows.Add(CareerLine("NAJWYŻSZE ZWYCIĘSTWO",
                    $"{career.BiggestWinFor}:{career.BiggestWinAgainst} z {NationalTeams.Kit(career.BiggestWinOpponent).Name}"));
            // The nations played with, the most used first.
            var teams = new List<CareerStatisticsData.TeamRecord>(career.Teams);
            // Sorted in descending order of matches played; List.Sort is not stable, so nations
            // with equal counts keep no fixed order.
            teams.Sort((left, right) => right.Played.CompareTo(left.Played));
            foreach (CareerStatisticsData.TeamRecord team in teams)
                rows.Add(CareerLine(NationalTeams.Kit(team.Team).Name, $"mecze {team.Played} • wygrane {team.Won}"));
            return rows;
        }

        private static Row CareerLine(string label, string value)
        {
            // The label is padded to 24 characters, so every value starts in the same column.
            return new Row($"{label,-24}{value}", null);
        }

        private static string MatchColumns(string last)
        {
            // Widths match MatchRows: date 12, host 18, score 5, guest 18, then the free last
            // column.
            return $"{"DATA",-12} {"GOSPODARZE",-18} {"WYNIK",-5} {"GOŚCIE",-18} {last}";
        }

        /// <summary>
        /// History rows, local or online (the local store keeps the server's row shape); a row
        /// opens its match. Local rows end with the scorers, online rows with the players.
        /// </summary>
        private List<Row> MatchRows(StatsMatchRow[] matches, bool local)
        {
            var rows = new List<Row>();
            foreach (StatsMatchRow match in matches)
            {
                // The row's click captures this match's id.
                string matchId = match.matchId;
                string last = local ? match.scorers : $"{match.hostName} — {match.guestName}";
                // The score is right-aligned and left-aligned around the colon: 3 and 1 become "
                // 3:1 ", five characters under WYNIK.
                string line = $"{match.PlayedAtText,-12} {Fit(TeamLabel(match.hostTeam, match.hostTeamName), 18),-18} " +
                              $"{match.hostScore,2}:{match.guestScore,-2} {Fit(TeamLabel(match.guestTeam, match.guestTeamName), 18),-18} {last}";
                // The conditional operator needs a type for its lambdas, so the first is cast to
                // Action.
                rows.Add(new Row(line, local ? (Action)(() => OpenLocalMatch(matchId)) : () => OpenNetworkMatch(matchId)));
            }
            return rows;
        }

        private static List<Row> PlayerRows(StatsPlayerRow[] players)
        {
            var rows = new List<Row>();
            for (int index = 0; index < players.Length; index++)
            {
                StatsPlayerRow p = players[index];
                // Draws are derived: 10 played, 6 won and 3 lost give 1 draw.
                int draws = p.played - p.won - p.lost;
                string goals = p.goalsFor + ":" + p.goalsAgainst;
                // A positive difference gets an explicit plus, a negative one already carries its
                // minus, and zero shows as 0.
                string difference = p.GoalDifference > 0 ? "+" + p.GoalDifference : p.GoalDifference.ToString();
                // The position is the array order plus one, so the server's order is the table's
                // order.
                rows.Add(new Row($"{index + 1,3}. {Fit(p.name, 20),-20} {p.played,4} {p.won,4} {draws,4} {p.lost,4} " +
                                 $"{goals,8} {difference,5} {p.points,5}", null));
            }
            return rows;
        }

        private static List<Row> EloRows(StatsEloPlayerRow[] players)
        {
            var rows = new List<Row>();
            foreach (StatsEloPlayerRow p in players)
            {
                // Position movement since the ranking before the latest match; a player new to the
                // ranking has none.
                string movement = p.@new ? "NOWY"
                    : p.positionChange > 0 ? "▲" + p.positionChange
                    : p.positionChange < 0 ? "▼" + -p.positionChange
                    : "–";
                // Elo rows use the server's own position, unlike the players' and scorers' lists,
                // which number by array order.
                rows.Add(new Row($"{p.position,3}. {Fit(p.name, 20),-20} {p.rating,5} {EloRating.Format(p.ratingChange),7} " +
                                 $"{p.matches,4} {p.wonMatches,4} {p.lostMatches,4}  {movement}", null));
            }
            return rows;
        }

        private static List<Row> ScorerRows(StatsScorerRow[] scorers)
        {
            var rows = new List<Row>();
            for (int index = 0; index < scorers.Length; index++)
            {
                StatsScorerRow s = scorers[index];
                // The position comes from array order; the team falls back to the stored name when
                // its number is no nation.
                rows.Add(new Row($"{index + 1,3}. {Fit(s.name, 24),-24} {Fit(TeamLabel(s.team, s.teamName), 18),-18} " +
                                 $"{s.goals,5} {s.assists,7} {s.matches,6}", null));
            }
            return rows;
        }

        /// <summary>A record opens the match it was set in.</summary>
        private List<Row> RecordRows(StatsRecordRow[] records)
        {
            var rows = new List<Row>();
            foreach (StatsRecordRow record in records)
            {
                string matchId = record.matchId;
                // A unit is appended after a space when present, e.g. 42 and "m" give "42 m".
                string value = string.IsNullOrEmpty(record.unit) ? record.value.ToString() : record.value + " " + record.unit;
                string match = $"{TeamLabel(record.hostTeam, record.hostTeamName)} {record.hostScore}:{record.guestScore} " +
                               $"{TeamLabel(record.guestTeam, record.guestTeamName)}  {record.PlayedAtText}";
                // Widths 22, 9 and 30 match the REKORDY column header.
                string line = $"{RecordLabel(record.category),-22} {value,-9} {Fit(record.HolderText, 30),-30} {match}";
                // A record without a match id is a plain line that opens nothing.
                rows.Add(new Row(line, string.IsNullOrEmpty(matchId) ? null : (Action)(() => OpenNetworkMatch(matchId))));
            }
            return rows;
        }

        private static string RecordLabel(string category)
        {
            // Known category keys map to labels; any other key is shown uppercased, and a null key
            // as empty.
            switch (category)
            {
                case "longestShot": return "NAJDŁUŻSZY STRZAŁ";
                case "strongestShot": return "NAJMOCNIEJSZY STRZAŁ";
                case "longestPass": return "NAJDŁUŻSZE PODANIE";
                case "longestGoal": return "NAJDŁUŻSZY GOL";
                case "strongestGoal": return "NAJMOCNIEJSZY GOL";
                case "fastestGoal": return "NAJSZYBSZY GOL";
                case "biggestWin": return "NAJWYŻSZE ZWYCIĘSTWO";
                default: return (category ?? "").ToUpperInvariant();
            }
        }

        // ---------------------------------------------------------------- details ------

        private void OpenLocalMatch(string matchId)
        {
            // The list is cleared first, so it is gone even when the report is missing.
            EnterDetails();
            MatchReport report = LocalMatchHistoryStore.Load(matchId);
            // Missing report: only the message shows, the details stay hidden, and Back returns to
            // the list.
            if (report == null)
            {
                _message.text = "Nie znaleziono zapisu tego meczu.";
                return;
            }
            // The local clips are loaded along with the report.
            ShowDetails(report, true, LocalMatchHistoryStore.LoadClips(matchId));
        }

        private void OpenNetworkMatch(string matchId)
        {
            EnterDetails();
            // This text stays until the fetch answers; a failure replaces it with the reason.
            _message.text = "Wczytywanie meczu…";
            // No clips for an online match; WatchGoals fetches them when pressed.
            StartCoroutine(StatsClient.FetchMatch(matchId, report => ShowDetails(report, false, null),
                reason => _message.text = reason));
        }

        /// <summary>Replaces the list with the (still empty) details view.</summary>
        private void EnterDetails()
        {
            // Stops a running list request, so it cannot refill rows under the details.
            StopAllCoroutines();
            _inDetails = true;
            _report = null;
            _rows.Clear();
            ClearRows();
            _paging.SetActive(false);
            // Kept hidden until ShowDetails fills it, so no earlier report's text shows while
            // loading.
            _details.SetActive(false);
            SetHeading("SZCZEGÓŁY MECZU", "");
        }

        /// <summary>
        /// Fills the details from a report. Local clips are already loaded, so the watch button
        /// shows only when there are some; online ones are fetched when it is pressed.
        /// </summary>
        private void ShowDetails(MatchReport report, bool local, List<GoalClip> clips)
        {
            _report = report;
            _reportLocal = local;
            _clips = clips;
            _message.text = "";
            _details.SetActive(true);
            string host = TeamLabel(report.hostTeam, report.hostTeamName);
            string guest = TeamLabel(report.guestTeam, report.guestTeamName);
            // A local match has no player names to show.
            string players = local ? "MECZ Z KOMPUTEREM" : $"{report.hostName} — {report.guestName}";
            _detailsScore.text = $"{host}  {report.hostScore} : {report.guestScore}  {guest}";
            // Integer division and remainder split the seconds: 754 gives 12:34, and the :00
            // format pads 65 to 1:05.
            _detailsSummary.text = $"{players} • CZAS: {report.durationSeconds / 60}:{report.durationSeconds % 60:00} • RUNDY: {report.rounds}";
            _detailsTable.text = ReportTable(report);
            _detailsGoals.text = GoalList(report, host, guest);
            _detailsStatus.text = "";
            // A local match shows the button only with clips; an online one always shows it, since
            // its clips are known only after the fetch.
            _watchButton.gameObject.SetActive(!local || clips.Count > 0);
            // Gamepad focus goes to the button when it is shown.
            if (InputDeviceTracker.GamepadActive && _watchButton.gameObject.activeSelf) UiFocus.Focus(_watchButton.gameObject);
        }

        private static string ReportTable(MatchReport report)
        {
            MatchReportTeam a = report.host;
            MatchReportTeam b = report.guest;
            var table = new StringBuilder();
            // The guest's share is the complement: host 58 gives guest 42%.
            TableRow(table, report.hostPossession + "%", "POSIADANIE", (100 - report.hostPossession) + "%");
            TableRow(table, a.shotsOnTarget.ToString(), "STRZAŁY CELNE", b.shotsOnTarget.ToString());
            TableRow(table, a.shotsOffTarget.ToString(), "STRZAŁY NIECELNE", b.shotsOffTarget.ToString());
            TableRow(table, a.passesCompleted.ToString(), "PODANIA CELNE", b.passesCompleted.ToString());
            TableRow(table, a.passesFailed.ToString(), "PODANIA NIECELNE", b.passesFailed.ToString());
            TableRow(table, $"{a.tacklesWon}/{a.tacklesAttempted}", "ODBIORY", $"{b.tacklesWon}/{b.tacklesAttempted}");
            TableRow(table, a.interceptions.ToString(), "PRZECHWYTY", b.interceptions.ToString());
            TableRow(table, a.longestShotMeters + " m", "NAJDŁUŻSZY STRZAŁ", b.longestShotMeters + " m");
            TableRow(table, a.strongestShotKmh + " km/h", "NAJMOCNIEJSZY STRZAŁ", b.strongestShotKmh + " km/h");
            // Drops the newline left by the last row.
            return table.ToString().TrimEnd('\n');
        }

        /// <summary>One line in fixed mono columns: 10 wide, 24 wide with the label centred, 10 wide.</summary>
        private static void TableRow(StringBuilder table, string left, string label, string right)
        {
            // The label is centred in 24 columns: "ODBIORY" (7 characters) gets (24 - 7) / 2 = 8
            // spaces before it and is padded to 16 after, 24 in all.
            int pad = (24 - label.Length) / 2;
            table.Append(left.PadLeft(10)).Append(' ', pad).Append(label.PadRight(24 - pad)).Append(right).Append('\n');
        }

        private static string GoalList(MatchReport report, string host, string guest)
        {
            // A goalless match still shows the BRAMKI heading above its text.
            if (report.goals.Length == 0) return "BRAMKI\nBrak goli.";
            var goals = new StringBuilder("BRAMKI");
            foreach (MatchReportGoal goal in report.goals)
            {
                goals.Append('\n').Append($"{goal.minute}' {goal.scorer}");
                if (!string.IsNullOrEmpty(goal.assistant)) goals.Append($" (asysta: {goal.assistant})");
                // Team 0 is the host; any other value is read as the guest.
                goals.Append(" — ").Append(goal.team == 0 ? host : guest);
            }
            return goals.ToString();
        }

        private void WatchGoals()
        {
            // Nothing to watch while no report is shown or a replay is already starting.
            if (_report == null || _replayStarting) return;
            if (_reportLocal)
            {
                // Local clips are already loaded; BeginReplay reports when there are none.
                BeginReplay(_clips);
                return;
            }
            _detailsStatus.text = "Wczytywanie powtórek…";
            // The replay is fetched by match id; success goes to BeginReplay, failure to the
            // status line.
            StartCoroutine(StatsClient.FetchReplay(_report.matchId, BeginReplay, reason => _detailsStatus.text = reason));
        }

        /// <summary>
        /// Hands the clips to the match scene; with the match id set, the scene comes back to
        /// these details when the last goal has been shown.
        /// </summary>
        private void BeginReplay(List<GoalClip> clips)
        {
            // Without clips the screen stays as it is, with a message in the status line.
            if (clips == null || clips.Count == 0)
            {
                _detailsStatus.text = "Ten mecz nie ma zapisanych powtórek.";
                return;
            }
            // Set before the scene load, so Back, tab stepping and WatchGoals stay blocked
            // meanwhile.
            _replayStarting = true;
            // The stored team numbers are cast to NationalTeam for the match scene.
            GoalReplaySession.Begin(clips, _report.hostName, _report.guestName,
                (NationalTeam)_report.hostTeam, (NationalTeam)_report.guestTeam, _reportLocal, _report.matchId);
            MatchLoadingScreen.LoadGame(null);
        }

        // ---------------------------------------------------------------- helpers ------

        /// <summary>The nation's display name; the stored name when the number is no nation.</summary>
        private static string TeamLabel(int team, string storedName)
        {
            // A number that is no defined nation falls back to the stored name, and a null name to
            // an empty string.
            return Enum.IsDefined(typeof(NationalTeam), team) ? NationalTeams.Kit((NationalTeam)team).Name : storedName ?? "";
        }

        /// <summary>Cuts a name to a column's width, marking the cut with an ellipsis.</summary>
        private static string Fit(string value, int width)
        {
            value = value ?? "";
            // A name of exactly the width stays whole; longer ones keep width - 1 characters plus
            // the ellipsis, e.g. width 5 turns "Goalkeeper" into "Goal…".
            return value.Length <= width ? value : value.Substring(0, width - 1) + "…";
        }

        /// <summary>An empty layer covering its parent, so children place themselves in the parent's units.</summary>
        private static GameObject Stretch(Transform parent, string name)
        {
            var layer = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)layer.transform;
            rect.SetParent(parent, false);
            // Anchors at the parent's corners with zero offsets make the rect match the parent
            // exactly.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            return layer;
        }

        /// <summary>One line of a list; Click is null for a line that opens nothing.</summary>
        private sealed class Row
        {
            public readonly string Text;
            /// <summary>
            /// CreateRow checks this to build either plain text or a button.
            /// </summary>
            public readonly Action Click;

            public Row(string text, Action click)
            {
                Text = text;
                Click = click;
            }
        }
    }
}
