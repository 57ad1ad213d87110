using System;
using System.Collections;
using System.Net.Sockets;
using TacticsFootball.Core;
using TacticsFootball.Game.Relay;
using UnityEngine;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The GRA SIECIOWA screen of the main menu. The left column plays through the relay server:
    /// it lists the open rooms, creates a room with the player's nickname, default room name, team
    /// and goal limit, and joins a listed room or one named by its code. Once a session is open the
    /// match scene loads, where GameBootstrap picks the session up from RelaySession.Active. The
    /// right column plays directly: it hosts a NetworkSession on a port (forwarded at the router by
    /// UPnP and listed in the lobby until a guest connects) or joins one by address and port.
    /// </summary>
    public sealed class MultiplayerMenu : MonoBehaviour
    {
        /// <summary>Listed rooms shown at once; the server lists only rooms still waiting for a player.</summary>
        private const int RowCount = 5;
        /// <summary>The same range the relay kick-off clamps the creator's limit to.</summary>
        private const int MinimumGoalLimit = 1;
        private const int MaximumGoalLimit = 9;
        /// <summary>Join codes are six letters and digits; the server ignores case.</summary>
        private const int JoinCodeLength = 6;
        /// <summary>Suggested in both port fields of the direct column.</summary>
        private const int DefaultDirectPort = 7777;
        private const int PortLength = 5;
        private const int AddressLength = 64;
        /// <summary>The lobby drops a game it has not heard from for two minutes.</summary>
        private const float LobbyHeartbeatSeconds = 30f;

        private static readonly Vector2 Centre = new Vector2(0.5f, 0.5f);
        private static readonly Color ErrorColor = new Color(1f, 0.45f, 0.35f);
        private static readonly Color LabelColor = new Color(0.76f, 0.8f, 0.9f);

        private readonly Button[] _rows = new Button[RowCount];
        private RelayRoomDto[] _rooms = Array.Empty<RelayRoomDto>();
        private GameObject _root;
        private Text _identity;
        private Text _roomName;
        private Text _listMessage;
        private InputField _codeField;
        private Text _goalLimitText;
        private Button _createButton;
        private Text _status;
        private Coroutine _listing;
        /// <summary>The create or join request in flight; null when none is.</summary>
        private Coroutine _connecting;
        /// <summary>Set once the match scene is loading; the screen then takes no more input.</summary>
        private bool _starting;
        private InputField _hostPortField;
        private InputField _addressField;
        private InputField _joinPortField;
        /// <summary>The hosted game's lobby listing; null when it is not listed.</summary>
        private string _lobbyId;
        private string _lobbySecret;

        /// <summary>Builds the hidden screen under the menu canvas.</summary>
        public void Build(Transform parent)
        {
            _root = UiSupport.CreateScreenRoot(parent, "Multiplayer");
            UiSupport.ApplyDisplayFont(UiSupport.CreateCentredText(_root.transform, "GRA SIECIOWA", 38, TextAnchor.MiddleCenter,
                new Vector2(0f, 440f), new Vector2(600f, 60f), UiSupport.Gold));

            BuildRelaySection(_root.transform);
            BuildDirectSection(_root.transform);

            _status = UiSupport.CreateCentredMonoText(_root.transform, "", 17, TextAnchor.MiddleCenter, new Vector2(0f, -385f), new Vector2(1500f, 34f), ErrorColor);
            UiSupport.CreateCentredButton(_root.transform, "WRÓĆ", new Vector2(0f, -450f), new Vector2(400f, 56f), Close, RetroButtonVariant.Neutral, 18);
            SpatialFocusNavigation.Ensure(_root);
            _root.SetActive(false);
        }

        /// <summary>Shows the screen above the menu and fetches the room list anew.</summary>
        public void Open()
        {
            if (_starting) return;
            RefreshProfile();
            SetStatus("", ErrorColor);
            _root.SetActive(true);
            // Drawn above the menu, like the options and statistics screens.
            _root.transform.SetAsLastSibling();
            UiModalStack.Push(_root, Close);
            RefreshRooms();
            if (InputDeviceTracker.GamepadActive) UiFocus.Focus(_createButton.gameObject);
        }

        private void BuildRelaySection(Transform root)
        {
            Image panel = UiSupport.CreateRetroPanel(root, "RelayRooms", new Vector2(-410f, 10f), new Vector2(760f, 700f), UiSupport.Panel);
            Transform content = panel.transform;
            UiSupport.ApplyDisplayFont(UiSupport.CreateCentredText(content, "POKOJE ONLINE", 20, TextAnchor.MiddleCenter,
                new Vector2(0f, 305f), new Vector2(520f, 40f), UiSupport.Orange));
            _identity = UiSupport.CreateCentredMonoText(content, "", 15, TextAnchor.MiddleCenter, new Vector2(0f, 262f), new Vector2(700f, 30f), UiSupport.MutedInk);

            // Five rows 50 units apart; a row's label is rewritten whenever the list arrives.
            for (int index = 0; index < RowCount; index++)
            {
                int row = index;
                _rows[index] = UiSupport.CreateCentredButton(content, "", new Vector2(0f, 205f - index * 50f), new Vector2(700f, 42f),
                    () => JoinListed(row), RetroButtonVariant.Neutral, 15, RetroButtonDensity.Compact, true);
            }
            // Shown where the rows would be: loading, no rooms, or why the list failed.
            _listMessage = UiSupport.CreateCentredText(content, "", 18, TextAnchor.MiddleCenter, new Vector2(0f, 105f), new Vector2(680f, 220f), UiSupport.Ink);
            _listMessage.horizontalOverflow = HorizontalWrapMode.Wrap;
            UiSupport.CreateCentredButton(content, "ODŚWIEŻ LISTĘ", new Vector2(0f, -50f), new Vector2(300f, 42f), RefreshRooms,
                RetroButtonVariant.Neutral, 16);

            RowLabel(content, "KOD POKOJU", -118f);
            _codeField = CreateField(content, "JoinCodeInput", new Vector2(-20f, -118f), new Vector2(260f, 48f), JoinCodeLength);
            UiSupport.CreateCentredButton(content, "DOŁĄCZ", new Vector2(250f, -118f), new Vector2(200f, 48f), JoinByCode, RetroButtonVariant.Blue, 18);

            RowLabel(content, "GOLE DO WYGRANEJ", -186f);
            UiSupport.CreateCentredButton(content, "◀", new Vector2(-100f, -186f), new Vector2(44f, 38f), () => StepGoalLimit(-1),
                RetroButtonVariant.Neutral, 15, RetroButtonDensity.Compact, true);
            _goalLimitText = UiSupport.CreateCentredText(content, "", 20, TextAnchor.MiddleCenter, new Vector2(-40f, -186f), new Vector2(60f, 42f), UiSupport.Gold);
            _goalLimitText.font = UiSupport.MonoFont;
            UiSupport.CreateCentredButton(content, "▶", new Vector2(20f, -186f), new Vector2(44f, 38f), () => StepGoalLimit(1),
                RetroButtonVariant.Neutral, 15, RetroButtonDensity.Compact, true);
            UiSupport.CreateCentredMonoText(content, "ustala twórca pokoju", 14, TextAnchor.MiddleLeft, new Vector2(215f, -186f), new Vector2(290f, 42f), LabelColor);

            _createButton = UiSupport.CreateCentredButton(content, "UTWÓRZ POKÓJ", new Vector2(0f, -262f), new Vector2(700f, 60f), CreateRoom,
                RetroButtonVariant.Green, 20);
            _roomName = UiSupport.CreateCentredMonoText(content, "", 14, TextAnchor.MiddleCenter, new Vector2(0f, -316f), new Vector2(700f, 28f), UiSupport.MutedInk);
        }

        /// <summary>
        /// The right column: host on a port of this machine, or join a host by address and port. It
        /// shares the status line, the guard against a second request and StartMatch.
        /// </summary>
        private void BuildDirectSection(Transform root)
        {
            Image panel = UiSupport.CreateRetroPanel(root, "DirectPlay", new Vector2(410f, 10f), new Vector2(760f, 700f), UiSupport.Panel);
            Transform content = panel.transform;
            UiSupport.ApplyDisplayFont(UiSupport.CreateCentredText(content, "GRA PO ADRESIE", 20, TextAnchor.MiddleCenter,
                new Vector2(0f, 305f), new Vector2(520f, 40f), UiSupport.Orange));
            UiSupport.CreateCentredMonoText(content, "bez serwera relay: gospodarz podaje rywalowi adres i port", 15, TextAnchor.MiddleCenter,
                new Vector2(0f, 262f), new Vector2(700f, 30f), UiSupport.MutedInk);

            UiSupport.ApplyDisplayFont(UiSupport.CreateCentredText(content, "GOSPODARZ", 18, TextAnchor.MiddleCenter,
                new Vector2(0f, 190f), new Vector2(520f, 36f), UiSupport.Gold));
            RowLabel(content, "PORT", 130f);
            _hostPortField = CreateField(content, "HostPortInput", new Vector2(-20f, 130f), new Vector2(260f, 48f), PortLength);
            _hostPortField.text = DefaultDirectPort.ToString();
            UiSupport.CreateCentredButton(content, "ZAŁÓŻ GRĘ", new Vector2(250f, 130f), new Vector2(200f, 48f), HostDirect, RetroButtonVariant.Green, 18);

            UiSupport.ApplyDisplayFont(UiSupport.CreateCentredText(content, "GOŚĆ", 18, TextAnchor.MiddleCenter,
                new Vector2(0f, 30f), new Vector2(520f, 36f), UiSupport.Gold));
            RowLabel(content, "ADRES", -30f);
            _addressField = CreateField(content, "AddressInput", new Vector2(90f, -30f), new Vector2(480f, 48f), AddressLength);
            _addressField.placeholder = UiSupport.CreateText(_addressField.transform, "np. 192.168.1.20", 20, TextAnchor.MiddleCenter,
                Vector2.zero, Vector2.one, Centre, Vector2.zero, Vector2.zero, UiSupport.MutedInk);
            RowLabel(content, "PORT", -98f);
            _joinPortField = CreateField(content, "JoinPortInput", new Vector2(-20f, -98f), new Vector2(260f, 48f), PortLength);
            _joinPortField.text = DefaultDirectPort.ToString();
            UiSupport.CreateCentredButton(content, "POŁĄCZ", new Vector2(250f, -98f), new Vector2(200f, 48f), JoinDirect, RetroButtonVariant.Blue, 18);

            UiSupport.CreateCentredMonoText(content, "Gospodarz wybiera obie drużyny i liczbę goli.", 14, TextAnchor.MiddleCenter,
                new Vector2(0f, -316f), new Vector2(700f, 28f), UiSupport.MutedInk);
        }

        /// <summary>WRÓĆ and cancel. A create or join cut short takes its half-made session with it.</summary>
        private void Close()
        {
            if (_starting) return;
            StopAllCoroutines();
            _listing = null;
            if (_connecting != null)
            {
                _connecting = null;
                RelaySession.DestroyActive();
                LeaveDirectPlay();
            }
            _root.SetActive(false);
            UiModalStack.Pop(_root);
        }

        /// <summary>Nickname and room name come from OPCJE, the team from the main menu's card.</summary>
        private void RefreshProfile()
        {
            _identity.text = "Grasz jako: " + PlayerProfile.Nickname + " · " + NationalTeams.Kit(MatchSelection.PlayerTeam).Name;
            _roomName.text = "Twój pokój: " + PlayerProfile.DefaultRoomName + " (zmienisz w OPCJACH)";
            _goalLimitText.text = MatchSelection.GoalLimit.ToString();
        }

        private void StepGoalLimit(int direction)
        {
            MatchSelection.GoalLimit = Mathf.Clamp(MatchSelection.GoalLimit + direction, MinimumGoalLimit, MaximumGoalLimit);
            RefreshProfile();
        }

        /// <summary>
        /// Fetches the open rooms; a list still loading is dropped first, so only the newest answer
        /// lands on screen.
        /// </summary>
        private void RefreshRooms()
        {
            if (_listing != null) StopCoroutine(_listing);
            ShowRooms(Array.Empty<RelayRoomDto>(), "Wczytywanie listy pokoi…", UiSupport.Ink);
            _listing = StartCoroutine(RelayMultiplayerClient.ListSessions(
                rooms => ShowRooms(rooms, rooms.Length == 0 ? "Brak otwartych pokoi. Utwórz własny albo dołącz kodem." : "", UiSupport.Ink),
                failure => ShowRooms(Array.Empty<RelayRoomDto>(), RelayMultiplayerClient.FriendlyMessage(failure), ErrorColor)));
        }

        private void ShowRooms(RelayRoomDto[] rooms, string message, Color color)
        {
            _rooms = rooms;
            for (int index = 0; index < RowCount; index++)
            {
                bool used = index < rooms.Length;
                _rows[index].gameObject.SetActive(used);
                if (used) _rows[index].GetComponentInChildren<Text>().text = RoomLabel(rooms[index]);
            }
            _listMessage.text = message;
            _listMessage.color = color;
        }

        /// <summary>E.g. "Pokój Ala · Ala · Polska · gole: 3".</summary>
        private static string RoomLabel(RelayRoomDto room)
        {
            string team = Enum.IsDefined(typeof(NationalTeam), room.team) ? NationalTeams.Kit((NationalTeam)room.team).Name : "?";
            return room.roomName + " · " + room.hostName + " · " + team + " · gole: " + room.goalLimit;
        }

        private void JoinListed(int index)
        {
            if (index < _rooms.Length) JoinRoom(_rooms[index].joinCode);
        }

        private void JoinByCode()
        {
            string code = (_codeField.text ?? "").Trim().ToUpperInvariant();
            if (code.Length == 0)
            {
                SetStatus("Wpisz kod pokoju.", ErrorColor);
                return;
            }
            JoinRoom(code);
        }

        private void JoinRoom(string joinCode)
        {
            if (_starting || _connecting != null) return;
            SetStatus("Dołączanie do pokoju " + joinCode + "…", UiSupport.Gold);
            _connecting = StartCoroutine(RelaySession.Join(joinCode, PlayerProfile.Nickname, OnSessionOpen, OnSessionFailed));
        }

        private void CreateRoom()
        {
            if (_starting || _connecting != null) return;
            SetStatus("Tworzenie pokoju…", UiSupport.Gold);
            _connecting = StartCoroutine(RelaySession.Create(PlayerProfile.Nickname, PlayerProfile.DefaultRoomName,
                MatchSelection.PlayerTeam, MatchSelection.GoalLimit, OnSessionOpen, OnSessionFailed));
        }

        /// <summary>The session reports its failure already worded for the player.</summary>
        private void OnSessionFailed(string message)
        {
            _connecting = null;
            SetStatus(message, ErrorColor);
        }

        private void OnSessionOpen(RelaySession session)
        {
            _connecting = null;
            SetStatus(session.IsCreator
                ? "Pokój " + session.JoinCode + " utworzony. Wczytywanie meczu…"
                : "Dołączono do pokoju " + session.RoomName + ". Wczytywanie meczu…", UiSupport.Gold);
            StartMatch();
        }

        /// <summary>
        /// Every way into an online match ends here: like ROZPOCZNIJ MECZ it blocks the menu and
        /// loads the match scene, carrying the menu music (a child of the menu's object) across.
        /// </summary>
        private void StartMatch()
        {
            _starting = true;
            Canvas canvas = _root.GetComponentInParent<Canvas>();
            canvas.GetComponent<GraphicRaycaster>().enabled = false;
            canvas.gameObject.AddComponent<CanvasGroup>().interactable = false;
            MatchLoadingScreen.LoadGame(GetComponentInChildren<AudioSource>());
        }

        private void HostDirect()
        {
            if (_starting || _connecting != null || !TryReadPort(_hostPortField, out ushort port)) return;
            NetworkSession session;
            try
            {
                session = NetworkSession.Host(port, PlayerProfile.Nickname);
            }
            catch (SocketException e)
            {
                SetStatus("Nie można otworzyć portu " + port + " (" + e.Message + ").", ErrorColor);
                return;
            }
            _connecting = StartCoroutine(WaitForGuest(session, port));
        }

        /// <summary>
        /// Forwards the port at the router, lists the game in the lobby and keeps it listed until a
        /// guest connects. The listing then goes; the forwarding stays with the session until it ends.
        /// </summary>
        private IEnumerator WaitForGuest(NetworkSession session, ushort port)
        {
            bool joined = false;
            session.Connected += () => joined = true;
            session.PortMapping = new UpnpPortMapping();
            // Run on the session, which outlives this menu's scene.
            session.StartCoroutine(session.PortMapping.Add(port));
            string waiting = "Czekamy na gracza na porcie " + port + ".";
            SetStatus(waiting + " Zgłaszanie gry do lobby…", UiSupport.Gold);

            bool compatible = false;
            string problem = "brak odpowiedzi";
            yield return LobbyClient.CheckCompatibility(() => compatible = true,
                _ => problem = "Wymagana jest aktualizacja gry, aby korzystać z trybu sieciowego.", reason => problem = reason);
            if (compatible)
            {
                yield return LobbyClient.Register(PlayerProfile.DefaultRoomName, PlayerProfile.Nickname, port,
                    (int)MatchSelection.PlayerTeam, MatchSelection.GoalLimit,
                    (id, secret) => { _lobbyId = id; _lobbySecret = secret; }, reason => problem = reason);
            }
            if (!joined)
            {
                if (_lobbyId != null) SetStatus(waiting + " Gra jest widoczna w lobby.", UiSupport.Gold);
                else SetStatus(waiting + " Gra nie trafiła do lobby: " + problem, ErrorColor);
            }

            float heartbeatAt = Time.realtimeSinceStartup + LobbyHeartbeatSeconds;
            while (!joined)
            {
                if (_lobbyId != null && Time.realtimeSinceStartup >= heartbeatAt)
                {
                    heartbeatAt += LobbyHeartbeatSeconds;
                    StartCoroutine(LobbyClient.Heartbeat(_lobbyId, _lobbySecret));
                }
                yield return null;
            }
            _connecting = null;
            if (_lobbyId != null)
            {
                session.StartCoroutine(LobbyClient.Remove(_lobbyId, _lobbySecret));
                _lobbyId = null;
            }
            SetStatus(session.GuestNickname + " dołącza. Wczytywanie meczu…", UiSupport.Gold);
            StartMatch();
        }

        private void JoinDirect()
        {
            if (_starting || _connecting != null) return;
            string address = (_addressField.text ?? "").Trim();
            if (address.Length == 0)
            {
                SetStatus("Wpisz adres gospodarza.", ErrorColor);
                return;
            }
            if (!TryReadPort(_joinPortField, out ushort port)) return;
            _connecting = StartCoroutine(ConnectToHost(address, port));
        }

        private IEnumerator ConnectToHost(string address, ushort port)
        {
            SetStatus("Łączenie z " + address + ":" + port + "…", UiSupport.Gold);
            NetworkSession session = NetworkSession.Join(address, port, PlayerProfile.Nickname);
            bool connected = false;
            string failure = null;
            session.Connected += () => connected = true;
            session.JoinFailed += message => failure = message;
            while (!connected && failure == null) yield return null;
            _connecting = null;
            if (failure != null)
            {
                NetworkSession.DestroyActive();
                SetStatus(failure, ErrorColor);
                yield break;
            }
            SetStatus("Połączono z " + session.OpponentNickname + ". Wczytywanie meczu…", UiSupport.Gold);
            StartMatch();
        }

        /// <summary>Reads a port from the field, or says on the status line what is wrong.</summary>
        private bool TryReadPort(InputField field, out ushort port)
        {
            if (ushort.TryParse((field.text ?? "").Trim(), out port) && port > 0) return true;
            SetStatus("Port to liczba od 1 do 65535.", ErrorColor);
            return false;
        }

        /// <summary>A direct host or join cut short: its session (with the port forwarding) and lobby listing go.</summary>
        private void LeaveDirectPlay()
        {
            NetworkSession.DestroyActive();
            if (_lobbyId == null) return;
            StartCoroutine(LobbyClient.Remove(_lobbyId, _lobbySecret));
            _lobbyId = null;
        }

        private void SetStatus(string message, Color color)
        {
            _status.text = message;
            _status.color = color;
        }

        // ---------------------------------------------------------------- helpers ------

        private static void RowLabel(Transform parent, string value, float y)
        {
            UiSupport.CreateCentredMonoText(parent, value, 16, TextAnchor.MiddleLeft, new Vector2(-265f, y), new Vector2(200f, 42f), LabelColor);
        }

        /// <summary>A single-line field (join code, address, port), styled like the nickname field in OPCJE.</summary>
        private static InputField CreateField(Transform parent, string name, Vector2 position, Vector2 size, int characterLimit)
        {
            GameObject fieldObject = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)fieldObject.transform;
            rect.SetParent(parent, false);
            rect.pivot = Centre;
            rect.anchorMin = rect.anchorMax = Centre;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            Image background = fieldObject.AddComponent<Image>();
            background.color = new Color(0.035f, 0.055f, 0.085f, 1f);
            Outline outline = fieldObject.AddComponent<Outline>();
            outline.effectColor = new Color(0.25f, 0.40f, 0.52f, 1f);
            outline.effectDistance = new Vector2(2f, -2f);
            Text text = UiSupport.CreateText(fieldObject.transform, "", 22, TextAnchor.MiddleCenter,
                Vector2.zero, Vector2.one, Centre, Vector2.zero, Vector2.zero, UiSupport.Gold);
            text.font = UiSupport.MonoFont;
            text.supportRichText = false;
            InputField field = fieldObject.AddComponent<InputField>();
            field.targetGraphic = background;
            field.textComponent = text;
            field.lineType = InputField.LineType.SingleLine;
            field.characterLimit = characterLimit;
            fieldObject.AddComponent<GamepadFocusOutline>();
            fieldObject.AddComponent<InputFieldFocusHighlight>();
            return field;
        }

    }
}
