using TacticsFootball.Core;
using UnityEngine;
using UnityEngine.InputSystem;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Gamepad input for a match. Each frame works out the current context and where
    /// focus should live, then acts on it — derivation rather than remembered mode
    /// transitions, so a missed event can't leave the pad stranded.
    ///
    /// Three things share the stick: the board pitch, the action menu, and the camera,
    /// with three focus modes. Off while the pad is not the active device, so the mouse
    /// UI is unaffected.
    /// </summary>
    public sealed class MatchGamepadInput : MonoBehaviour
    {
        // The three focus modes. Exactly one is "live" at a time.
        //   Board      — the cursor walks the pitch.
        //   ActionMenu — a Button of the action menu for the selected player.
        //   Modal      — a floating panel or the pause menu.
        private enum PadFocus { Board, ActionMenu, Modal }

        /// <summary>
        /// Wired once by Init; Update does nothing until controller and input are set and the match
        /// has a state.
        /// </summary>
        private MatchController _controller;
        private BoardView _board;
        private GameHud _hud;
        private CameraController _cameraController;
        private GameInputActions _input;

        private readonly NavigationRepeater _repeater = new NavigationRepeater();

        private PadFocus _focus = PadFocus.Board;
        private GridCoord _cursor;
        private bool _cursorVisible;
        // Set around a board tile press issued from the pad, so the presentation-completed
        // callback knows the move was gamepad-driven.
        private bool _padIssuedMove;
        // What the controller showed us last frame, so a turn change or a released selection
        // can be told apart from ordinary frames without any event plumbing.
        private Team? _lastActiveTeam;
        /// <summary>
        /// Compared against the controller each frame in UpdateSuggestedCursorAnchor; a selection
        /// released after its player acted counts as a turn transition.
        /// </summary>
        private int? _lastSelectedPlayerId;
        // Set when the cursor was just placed on the turn's suggested player, so the next
        // context change keeps that position instead of re-reading the controller's anchor.
        private bool _turnCursorAnchorPending;
        /// <summary>
        /// Starts at the enum's default value, so the first Update whose context differs from it
        /// runs OnContextChanged and snaps the cursor to the controller's anchor.
        /// </summary>
        private MatchController.InputContext _lastContext;

        public void Init(MatchController controller,
                         BoardView board,
                         GameHud hud,
                         CameraController cameraController)
        {
            _controller = controller;
            _board = board;
            _hud = hud;
            _cameraController = cameraController;
            _input = new GameInputActions();
            // This instance owns the action asset: it is enabled here and disposed in OnDestroy.
            _input.Enable();
            _controller.LocalMovePresentationCompleted += OnLocalMovePresentationCompleted;
            _board.SetCursorTeam(_controller.LocalTeam);
            // This class reseats focus itself during a match.
            InputDeviceTracker.AutoFocusFirstSelectable = false;
            // Start the cursor where the board already shows it.
            GridCoord? anchor = controller.CursorAnchor;
            if (anchor.HasValue)
                _cursor = anchor.Value;
        }

        private void OnDestroy()
        {
            // Hands automatic first-selectable focus back to the tracker once the match input is
            // gone.
            InputDeviceTracker.AutoFocusFirstSelectable = true;
            if (_controller != null)
                _controller.LocalMovePresentationCompleted -= OnLocalMovePresentationCompleted;
            _input?.Dispose();
            _input = null;
        }

        private void Update()
        {
            if (_controller == null || _input == null || _controller.State == null) return;

            // Pause first and unconditionally: re-openable while a menu is open.
            HandlePause();

            HandleCamera();
            // Runs before the modal check so turn and selection changes are still recorded while a
            // panel is open; otherwise the first frame after closing would see a stale transition.
            UpdateSuggestedCursorAnchor();

            if (_hud.IsModalOpen)
            {
                UpdateModal();
                return;
            }

            // A modal just closed: take focus back from where the modal's buttons were
            // and put it on the board.
            if (_focus == PadFocus.Modal)
            {
                _focus = PadFocus.Board;
                // Drops focus that may still point at a button of the closed panel, so Submit
                // cannot press it from the board.
                UiFocus.Clear();
            }

            MatchController.InputContext context = _controller.CurrentContext;
            if (context != _lastContext)
            {
                OnContextChanged();
                // Stored after the handler, so OnContextChanged still sees the previous context
                // and a context set by a callback (see OnLocalMovePresentationCompleted) is not
                // re-handled.
                _lastContext = context;
            }

            switch (context)
            {
                case MatchController.InputContext.Idle:
                case MatchController.InputContext.Selecting:
                    UpdateBoard(context);
                    break;
                case MatchController.InputContext.PassAiming:
                case MatchController.InputContext.ShotAiming:
                case MatchController.InputContext.LobAiming:
                    UpdateAiming();
                    break;
                case MatchController.InputContext.TackleAiming:
                    UpdateConfirmation();
                    break;
                default:
                    // Nothing to drive.
                    SetCursorVisible(false);
                    break;
            }
        }

        private void HandlePause()
        {
            if (!_input.Pause.WasPerformedThisFrame()) return;
            // The HUD can refuse the toggle; a refused press is simply consumed.
            if (!_hud.CanTogglePauseMenu) return;

            _hud.TogglePauseMenu();
            // The cursor returns on close.
            if (_hud.IsPauseMenuOpen)
                SetCursorVisible(false);
        }

        private void HandleCamera()
        {
            // Camera controls are independent of focus mode, so they also work while aiming or
            // inside the action menu.
            if (!_controller.AcceptsCameraInput) return;
            if (_input.CycleCameraView.WasPerformedThisFrame())
                _hud.CycleCameraView();
            if (_input.CameraLeft.WasPerformedThisFrame())
                _cameraController.RotateCameraStep(-1);
            if (_input.CameraRight.WasPerformedThisFrame())
                _cameraController.RotateCameraStep(1);
            if (_input.CameraZoomIn.WasPerformedThisFrame())
                _cameraController.ChangeZoomStep(1);
            if (_input.CameraZoomOut.WasPerformedThisFrame())
                _cameraController.ChangeZoomStep(-1);
        }

        /// <summary>
        /// On a turn hand-off, or when a previous selection has been released, puts the
        /// cursor on the nearest movable local player to the ball — only while the pad is
        /// the active device.
        /// </summary>
        private void UpdateSuggestedCursorAnchor()
        {
            MatchState state = _controller.State;
            Team team = state.ActiveTeam;
            int? selectedId = state.SelectedPlayerId;
            // A previous selection that is gone and whose player has already acted.
            bool released = _lastSelectedPlayerId.HasValue && !selectedId.HasValue
                && (state.GetPlayer(_lastSelectedPlayerId.Value)?.HasActivated ?? false);
            // A transition is a team change or a released selection whose player has acted; a new
            // selection keeps the cursor on its player. Hand-offs to the opponent count too, but
            // the anchor query decides whether anything moves.
            bool transition = team != _lastActiveTeam || released;
            // Recorded before the gamepad check so a change seen under mouse input is not replayed
            // later when the pad takes over.
            _lastActiveTeam = team;
            _lastSelectedPlayerId = selectedId;
            if (!transition || !InputDeviceTracker.GamepadActive) return;
            GridCoord? anchor = _controller.NearestMovableLocalPlayerToBall;
            if (!anchor.HasValue) return;
            _cursor = anchor.Value;
            // Tells the next OnContextChanged to keep this position rather than overwrite it with
            // CursorAnchor.
            _turnCursorAnchorPending = true;
        }

        private void UpdateModal()
        {
            SetCursorVisible(false);
            _focus = PadFocus.Modal;

            // Enter the modal from the pad only if focus isn't already inside it.
            if (InputDeviceTracker.GamepadActive && !FocusIsInsideModal())
                FocusModal();
            if (_input.Cancel.WasPerformedThisFrame())
                _hud.CloseTopModal();
        }

        private void FocusModal()
        {
            FocusPanel(_hud.ActiveModalRoot);
        }

        /// <summary>
        /// Give the panel rooted at <paramref name="root"/> its focus. The tracker's last
        /// focused object wins if it is usable and lives under root; otherwise the first
        /// focusable button under root is focused. Returns false when nothing was focused.
        /// </summary>
        private static bool FocusPanel(GameObject root)
        {
            if (root == null) return false;
            GameObject last = InputDeviceTracker.LastFocused;
            // IsChildOf is also true when last is root itself.
            if (last != null && UiFocus.IsUsable(last) && last.transform.IsChildOf(root.transform))
            {
                UiFocus.Focus(last);
                return true;
            }
            return UiFocus.FocusFirst(root);
        }

        // Whether focus already rests inside the open modal.
        private bool FocusIsInsideModal()
        {
            GameObject current = UiFocus.Current;
            GameObject modal = _hud.ActiveModalRoot;
            if (current == null || modal == null) return false;
            return current.transform.IsChildOf(modal.transform);
        }

        // Contexts change under the cursor's feet. Each gets a fresh press-to-start
        // repeat gate, focus drops back to the board, and the cursor follows the
        // controller's anchor unless it was just placed on the turn's suggested player.
        private void OnContextChanged()
        {
            // A held stick must be released and pushed again after the context changes, so a held
            // direction does not carry into the new context.
            _repeater.Reset();
            _focus = PadFocus.Board;
            UiFocus.Clear();
            if (_turnCursorAnchorPending)
            {
                _turnCursorAnchorPending = false;
                return;
            }
            GridCoord? anchor = _controller.CursorAnchor;
            if (anchor.HasValue)
                _cursor = anchor.Value;
        }

        private void UpdateBoard(MatchController.InputContext context)
        {
            // Cycling only moves the cursor to the next available player.
            if (InputDeviceTracker.GamepadActive && _controller.IsLocalTurn &&
                _input.CyclePlayer.WasPerformedThisFrame())
            {
                // Searches from the current cursor, so repeated presses walk through the available
                // players in the controller's order.
                GridCoord? next = _controller.NextAvailablePlayerCursor(_cursor);
                if (next.HasValue)
                {
                    _focus = PadFocus.Board;
                    UiFocus.Clear();
                    _cursor = next.Value;
                    SetCursorVisible(true);
                    // The held direction restarts as a fresh press after the cursor jumps.
                    _repeater.Reset();
                    return;
                }
            }

            // While the action menu holds focus, the D-pad belongs to the menu.
            if (_focus == PadFocus.ActionMenu)
            {
                UpdateActionMenu(context);
                return;
            }

            bool showCursor = InputDeviceTracker.GamepadActive && _controller.IsLocalTurn;
            SetCursorVisible(showCursor);
            if (!showCursor)
            {
                // Clears the held direction so it doesn't trigger a repeat when the cursor comes
                // back.
                _repeater.Reset();
                return;
            }

            Vector2Int step = _repeater.Poll(_input.Navigate.ReadValue<Vector2>());
            if (step != Vector2Int.zero)
                MoveCursor(step);

            if (_input.Submit.WasPerformedThisFrame())
                SubmitOnCursor(context);

            if (_input.Cancel.WasPerformedThisFrame())
                _controller.CancelAction();
        }

        private void UpdateActionMenu(MatchController.InputContext context)
        {
            SetCursorVisible(false);

            // The selection ended while the menu held focus.
            if (context != MatchController.InputContext.Selecting)
            {
                _focus = PadFocus.Board;
                UiFocus.Clear();
                _repeater.Reset();
                return;
            }

            // Cancel from the menu takes back the last move.
            if (_input.Cancel.WasPerformedThisFrame())
            {
                // Undoes rather than cancels, so the player can redo the move from the board.
                _controller.UndoMove();
                _focus = PadFocus.Board;
                UiFocus.Clear();
                _repeater.Reset();
                return;
            }

            // Focus was lost while the menu is still up: reseat it.
            if (InputDeviceTracker.GamepadActive && UiFocus.Current == null)
                _hud.FocusPreferredAction();
        }

        private void SubmitOnCursor(MatchController.InputContext context)
        {
            // First press after regaining the pad only restores the cursor — acting
            // never happens on a frame whose position the player hasn't just seen.
            if (!_cursorVisible)
            {
                SetCursorVisible(true);
                return;
            }

            MatchState state = _controller.State;

            // On the selected player's own tile, Submit summons the action menu.
            if (context == MatchController.InputContext.Selecting &&
                state.SelectedPlayer is { } selected &&
                selected.Coord == _cursor)
            {
                _focus = PadFocus.ActionMenu;
                // If the HUD has no action to focus, the board keeps focus instead of leaving the
                // pad on an empty menu.
                if (!_hud.FocusPreferredAction())
                    _focus = PadFocus.Board;
                return;
            }

            PlayerState occupant = state.GetPlayerAt(_cursor);
            if (occupant != null)
            {
                _controller.SelectPlayer(occupant.Id);
                return;
            }

            // Raised around the call so a presentation-completed callback raised during SelectTile
            // sees the move as pad-driven. It stays set only when the controller went back to
            // Idle, so the completion callback can still read it later.
            _padIssuedMove = true;
            _controller.SelectTile(_cursor);
            if (_controller.CurrentContext != MatchController.InputContext.Idle)
                _padIssuedMove = false;
        }

        // Once a local move's presentation completes and the selection is still live,
        // put the cursor there and focus the action menu — only when the pad drove it.
        private void OnLocalMovePresentationCompleted()
        {
            // The flag covers a pad-issued move whose completion arrives after the pad stopped
            // being the active device.
            bool gamepadDriven = _padIssuedMove || InputDeviceTracker.GamepadActive;
            _padIssuedMove = false;

            if (!gamepadDriven || _controller.CurrentContext != MatchController.InputContext.Selecting)
                return;

            GridCoord? anchor = _controller.CursorAnchor;
            if (anchor.HasValue)
                _cursor = anchor.Value;

            SetCursorVisible(false);
            _focus = PadFocus.ActionMenu;
            UiFocus.Clear();
            if (!_hud.FocusPreferredAction())
                _focus = PadFocus.Board;
            // Marks the context as already handled, so the next Update does not run
            // OnContextChanged, which would clear the menu focus just set.
            _lastContext = MatchController.InputContext.Selecting;
            _repeater.Reset();
        }

        private void UpdateAiming()
        {
            SetCursorVisible(false);
            // Aiming doesn't use the stick; resetting keeps a held direction from acting once the
            // board returns.
            _repeater.Reset();

            // The shoulder buttons step the target in screen direction.
            if (_input.NextTarget.WasPerformedThisFrame())
                CycleTargetInScreenDirection(1);
            else if (_input.PreviousTarget.WasPerformedThisFrame())
                CycleTargetInScreenDirection(-1);

            UpdateConfirmation();
        }

        private void CycleTargetInScreenDirection(int screenDirection)
        {
            MatchController.InputContext context = _controller.CurrentContext;
            int direction = screenDirection;
            if (context == MatchController.InputContext.ShotAiming ||
                context == MatchController.InputContext.LobAiming)
            {
                // Shot and lob targets are ordered along world forward. When the camera's right
                // points against that, the shoulder buttons are swapped so 'next' still moves
                // right on screen. The small margin keeps a camera almost at right angles to
                // forward from flipping.
                if (Vector3.Dot(_cameraController.transform.right, Vector3.forward) < -0.001f)
                    direction = -direction;
            }
            if (direction > 0)
                _controller.SelectNextTarget();
            else
                _controller.SelectPreviousTarget();
        }

        private void UpdateConfirmation()
        {
            if (_input.Submit.WasPerformedThisFrame())
                _controller.ConfirmAction();
            else if (_input.Cancel.WasPerformedThisFrame())
                _controller.CancelAction();
        }

        // ---------------------------------------------- cursor visibility ----------

        // Only transitions show or hide the board cursor; a repeated show redraws it
        // at the current position.
        private void SetCursorVisible(bool visible)
        {
            if (visible == _cursorVisible)
            {
                // A repeated show still redraws, because the cursor may have moved since it was
                // last shown.
                if (visible) _board.ShowCursor(_cursor);
                return;
            }
            _cursorVisible = visible;
            if (visible) _board.ShowCursor(_cursor);
            else _board.HideCursor();
        }

        // ---------------------------------------------------- stick → board --------

        private void MoveCursor(Vector2Int step)
        {
            Vector2Int board = ToBoardStep(step);
            BoardConfig config = _controller.State.Config;
            // Clamped to the board: a step past an edge leaves that axis in place, e.g. x 0 with
            // step -1 stays 0.
            _cursor = new GridCoord(
                Mathf.Clamp(_cursor.X + board.x, 0, config.Width - 1),
                Mathf.Clamp(_cursor.Y + board.y, 0, config.Height - 1));
            _board.ShowCursor(_cursor);
        }

        // Sticks move screen-relative, not team-relative. In the angled view the step is
        // mapped through the camera's quarter turns; in any other view each stick direction
        // picks the board direction whose on-screen projection matches it best.
        private Vector2Int ToBoardStep(Vector2Int step)
        {
            // Blue attacks toward +x and the other team toward -x, so 'attack' always points
            // toward the opponent's goal for the local team.
            int sign = _controller.LocalTeam == Team.TeamA ? 1 : -1;
            Vector2Int attack = new Vector2Int(sign, 0);
            Vector2Int look = new Vector2Int(0, sign);
            Vector2Int right = -look;

            if (_cameraController.CurrentView == CameraView.Isometric)
            {
                (Vector2Int screenRight, Vector2Int screenUp) = _cameraController.BoardInputQuarterTurns switch
                {
                    0 => (right, attack),
                    1 => (-attack, right),
                    2 => (look, -attack),
                    3 => (attack, look),
                    _ => (right, attack)
                };
                // The switch gives the board direction for screen right and screen up at each
                // quarter turn; values outside 0 to 3 fall back to the unrotated mapping.
                return screenRight * step.x + screenUp * step.y;
            }

            if (step.y != 0)
            {
                // Vertical and horizontal input search the candidates in different orders, so an
                // exact tie goes to attack or right first.
                return ClosestScreenDirection(step, attack, -attack, look, right);
            }

            return ClosestScreenDirection(step, right, look, attack, -attack);
        }

        private Vector2Int ClosestScreenDirection(Vector2Int input, params Vector2Int[] candidates)
        {
            Vector2 desired = new Vector2(input.x, input.y).normalized;
            Vector2Int best = candidates[0];
            float bestDot = float.NegativeInfinity;
            foreach (Vector2Int candidate in candidates)
            {
                Vector2 projected = _cameraController.ProjectBoardDirection(candidate);
                // Skips directions that project to almost nothing on screen, such as the view axis
                // in a straight-down view.
                if (projected.sqrMagnitude <= 0.0001f)
                    continue;
                float dot = Vector2.Dot(desired, projected.normalized);
                // A candidate must beat the best by more than 0.001, so a near tie keeps the
                // earlier candidate.
                if (dot <= bestDot + 0.001f)
                    continue;
                best = candidate;
                bestDot = dot;
            }

            return best;
        }
    }
}
