/*
 * Manages UI focus for gamepad and keyboard navigation. UiFocus checks and sets the EventSystem
 * selection and records each focus with InputDeviceTracker. Its FocusFirst installs
 * SpatialFocusNavigation on a panel, which every quarter second rebuilds explicit up, down, left
 * and right links between the panel's controls from their on-screen centres.
 * InputFieldFocusHighlight styles a selected text field and, on cancel, leaves the field by
 * walking those links to a non-text control. The two cancel handlers consume cancel events, one
 * after closing the top modal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    public static class UiFocus
    {
        public static GameObject Current =>
            EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;

        /// <summary>
        /// Usable means active in the hierarchy with an interactable Selectable on the same object.
        /// A Selectable on a child does not count.
        /// </summary>
        public static bool IsUsable(GameObject candidate)
        {
            if (candidate == null || !candidate.activeInHierarchy) return false;
            var selectable = candidate.GetComponent<Selectable>();
            return selectable != null && selectable.IsInteractable();
        }

        /// <summary>
        /// A null scope means no modal bounds focus, so every non-null candidate counts as inside.
        /// IsChildOf also counts the scope object itself.
        /// </summary>
        public static bool IsInside(GameObject candidate, GameObject scope)
        {
            if (candidate == null) return false;
            return scope == null || candidate.transform.IsChildOf(scope.transform);
        }

        /// <summary>
        /// Unusable targets are ignored silently. Every successful focus is remembered so the
        /// tracker can return to it.
        /// </summary>
        public static void Focus(GameObject target)
        {
            if (EventSystem.current == null || !IsUsable(target)) return;
            EventSystem.current.SetSelectedGameObject(target);
            InputDeviceTracker.RememberFocus(target);
        }

        public static void Clear()
        {
            if (EventSystem.current == null) return;
            EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Links are rebuilt before choosing, so the newly focused control navigates by position at
        /// once. It picks the first interactable control among active children in hierarchy order
        /// and returns false if there is none.
        /// </summary>
        public static bool FocusFirst(GameObject panelRoot)
        {
            if (panelRoot == null || !panelRoot.activeInHierarchy) return false;
            SpatialFocusNavigation.Ensure(panelRoot);
            foreach (var sel in panelRoot.GetComponentsInChildren<Selectable>(false))
            {
                if (sel.IsInteractable())
                {
                    Focus(sel.gameObject);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Used when no modal is open. It takes the first interactable, active control the search
        /// returns.
        /// </summary>
        public static void FocusFirstInScene()
        {
            var selectables = Object.FindObjectsByType<Selectable>(FindObjectsInactive.Exclude);
            foreach (var sel in selectables)
            {
                if (sel.IsInteractable() && sel.gameObject.activeInHierarchy)
                {
                    Focus(sel.gameObject);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Computes orthogonal focus targets from actual control positions.
    /// </summary>
    public sealed class SpatialFocusNavigation : MonoBehaviour
    {
        /// <summary>
        /// Links are recomputed at this period, so controls that move, appear or change
        /// interactability get correct neighbours within 0.25 s.
        /// </summary>
        private const float RefreshInterval = 0.25f;
        private const float MinimumDirectionDot = 0.25f;

        private readonly List<Selectable> _selectables = new List<Selectable>();
        private readonly List<Vector2> _centres = new List<Vector2>();
        private float _nextRefreshTime;

        public static void Ensure(GameObject root)
        {
            if (root == null) return;
            var navigation = root.GetComponent<SpatialFocusNavigation>();
            if (navigation == null) navigation = root.AddComponent<SpatialFocusNavigation>();
            navigation.RefreshNow();
        }

        private void OnEnable()
        {
            _nextRefreshTime = 0f;
            RefreshNow();
        }

        private void Update()
        {
            if (Time.unscaledTime < _nextRefreshTime) return;
            RefreshNow();
        }

        /// <summary>
        /// Only active, interactable controls take part, both as sources and as targets; an
        /// excluded control keeps whatever navigation it had. Every included control gets Explicit
        /// mode with no wrap-around. A direction with no candidate gets null, so navigation stops
        /// at the edge.
        /// </summary>
        public void RefreshNow()
        {
            _nextRefreshTime = Time.unscaledTime + RefreshInterval;
            _selectables.Clear();
            _centres.Clear();

            foreach (var selectable in GetComponentsInChildren<Selectable>(false))
            {
                if (selectable == null || !selectable.gameObject.activeInHierarchy || !selectable.IsInteractable())
                    continue;
                _selectables.Add(selectable);
                _centres.Add(GetCentre(selectable.transform));
            }

            for (int i = 0; i < _selectables.Count; i++)
            {
                var navigation = _selectables[i].navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = FindNeighbour(i, Vector2.up);
                navigation.selectOnDown = FindNeighbour(i, Vector2.down);
                navigation.selectOnLeft = FindNeighbour(i, Vector2.left);
                navigation.selectOnRight = FindNeighbour(i, Vector2.right);
                navigation.wrapAround = false;
                _selectables[i].navigation = navigation;
            }
        }

        /// <summary>
        /// Uses the rect's centre rather than its pivot, expressed in this root's local space so
        /// all centres share one frame.
        /// </summary>
        private Vector2 GetCentre(Transform candidate)
        {
            if (candidate is RectTransform rect)
            {
                var worldCentre = rect.TransformPoint(rect.rect.center);
                return transform.InverseTransformPoint(worldCentre);
            }
            return transform.InverseTransformPoint(candidate.position);
        }

        /// <summary>
        /// Candidates must lie within about 75.5 degrees of the direction (a dot product of at
        /// least 0.25). The score is distance, plus 2.5 times the sideways offset, plus a penalty
        /// that grows with the angle. The lowest score wins, and the first of equal scores is kept.
        /// Going right from the origin, (100, 0) scores 100, while (60, 40) scores 72.1 + 100 +
        /// 24.2 = 196.3, so the aligned but farther control wins.
        /// </summary>
        private Selectable FindNeighbour(int sourceIndex, Vector2 direction)
        {
            Selectable best = null;
            float bestScore = float.PositiveInfinity;
            var source = _centres[sourceIndex];
            var lateral = new Vector2(-direction.y, direction.x);

            for (int candidateIndex = 0; candidateIndex < _selectables.Count; candidateIndex++)
            {
                if (candidateIndex == sourceIndex) continue;
                var offset = _centres[candidateIndex] - source;
                float distance = offset.magnitude;
                // Skips controls whose centres coincide with the source, which would also make the
                // normalisation below divide by zero.
                if (distance < 0.01f) continue;

                float forward = Vector2.Dot(offset / distance, direction);
                if (forward < MinimumDirectionDot) continue;
                float lateralOffset = Mathf.Abs(Vector2.Dot(offset, lateral));
                float score = distance + lateralOffset * 2.5f + distance * (1f - forward) * 2f;
                if (score >= bestScore) continue;

                bestScore = score;
                best = _selectables[candidateIndex];
            }
            return best;
        }
    }

    [RequireComponent(typeof(InputField))]
    public sealed class InputFieldFocusHighlight : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler
    {
        private InputField _input;
        private Outline _outline;
        private Image _background;
        private Color _normalOutline;
        private Color _normalBackground;
        private Vector2 _normalDistance;
        private bool _ready;

        private void Awake() => CaptureAppearance();

        /// <summary>
        /// Runs once, recording the normal colours and distance before any highlight is applied, so
        /// a later call cannot record the gold state as normal.
        /// </summary>
        private void CaptureAppearance()
        {
            if (_ready) return;
            _input = GetComponent<InputField>();
            _outline = GetComponent<Outline>();
            _background = GetComponent<Image>();
            if (_outline != null)
            {
                _normalOutline = _outline.effectColor;
                _normalDistance = _outline.effectDistance;
            }
            if (_background != null) _normalBackground = _background.color;
            _ready = true;
        }

        public void OnSelect(BaseEventData eventData)
        {
            CaptureAppearance();
            // Make keyboard selection impossible to miss at the default size.
            if (_outline != null)
            {
                _outline.effectColor = UiSupport.Gold;
                _outline.effectDistance = new Vector2(3f, -3f);
            }
            if (_background != null)
                _background.color = Color.Lerp(_normalBackground, UiSupport.Gold, 0.13f);
        }

        public void OnDeselect(BaseEventData eventData) => RestoreAppearance();

        /// <summary>
        /// Stopping text entry and moving to a non-text neighbour lets cancel leave a field instead
        /// of closing the menu; the field's deselect then restores its look. If no neighbour is
        /// found, focus stays on the field.
        /// </summary>
        public void OnCancel(BaseEventData eventData)
        {
            CaptureAppearance();
            _input?.DeactivateInputField();

            var target = FindNonTextNeighbour(_input);
            if (target != null) UiFocus.Focus(target.gameObject);

            // Without this, the cancellation bubbles to the modal root and
            // double-invokes Back on the same button press.
            eventData.Use();
        }

        private static Selectable FindNonTextNeighbour(Selectable source)
        {
            if (source == null) return null;

            // Walk beyond unavailable rows.
            var candidate = source.navigation.selectOnDown;
            // Takes at most 16 steps, which also stops a loop of links from running forever. Other
            // input fields are skipped as well.
            for (int guard = 0; guard < 16 && candidate != null; guard++)
            {
                if (candidate.IsInteractable()
                    && candidate.gameObject.activeInHierarchy
                    && candidate.GetComponent<InputField>() == null)
                    return candidate;
                candidate = candidate.navigation.selectOnDown;
            }

            // Then Right / Left / Up, preserving the field's explicit graph.
            var nav = source.navigation;
            // Lateral neighbours are checked only one step away, in this order.
            var lateral = new[] { nav.selectOnRight, nav.selectOnLeft, nav.selectOnUp };
            foreach (var lateralCandidate in lateral)
            {
                if (lateralCandidate != null
                    && lateralCandidate.IsInteractable()
                    && lateralCandidate.gameObject.activeInHierarchy
                    && lateralCandidate.GetComponent<InputField>() == null)
                    return lateralCandidate;
            }
            return null;
        }

        private void OnDisable() => RestoreAppearance();

        private void RestoreAppearance()
        {
            if (!_ready) return;
            if (_outline != null)
            {
                _outline.effectColor = _normalOutline;
                _outline.effectDistance = _normalDistance;
            }
            if (_background != null) _background.color = _normalBackground;
        }
    }

    public sealed class MenuCancelHandler : MonoBehaviour, ICancelHandler
    {
        public void OnCancel(BaseEventData eventData)
        {
            // Consumed so no parent handler also reacts to the same cancel.
            UiModalStack.Cancel();
            eventData.Use();
        }
    }

    /// <summary>
    /// Marks cancellation as handled without pausing or closing the live match.
    /// </summary>
    public sealed class MatchCancelEventSink : MonoBehaviour, ICancelHandler
    {
        public void OnCancel(BaseEventData eventData)
        {
            eventData.Use();
        }
    }
}
