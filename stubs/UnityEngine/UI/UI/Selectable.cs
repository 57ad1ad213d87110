// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI control that can be selected and navigated to. A left press selects it; a move event moves
    /// the selection through its Navigation: explicit links, or the nearest selectable in the direction.
    /// </summary>
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler
    {
        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        private Navigation m_Navigation = Navigation.defaultNavigation;
        private bool m_Interactable = true;

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        /// <summary>
        /// targetGraphic is only stored in this stub, which has no transitions, so nothing tints or
        /// swaps it on highlight, press or selection; Unity's Selectable drives it from the
        /// selection state.
        /// </summary>
        public Graphic targetGraphic { get; set; }

        /// <summary>Turning it off drops the selection from this control.</summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                m_Interactable = value;
                EventSystem eventSystem = EventSystem.current;
                if (!value && eventSystem != null && eventSystem.currentSelectedGameObject == gameObject)
                {
                    eventSystem.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>Interactable itself and not turned off by a CanvasGroup above it.</summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.AllowsInteraction(gameObject);
        }

        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting)
            {
                return;
            }
            eventSystem.SetSelectedGameObject(gameObject);
        }

        /// <summary>The interactable selectable best placed in the world-space direction: far along it and near.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // The search starts from the centre of this control's rectangle, whereas Unity starts
            // from the point on the rectangle's edge in the given direction, so the pick can
            // differ between adjoining or overlapping controls.
            Vector3 from = Centre(this);
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable candidate in s_Selectables)
            {
                if (candidate == this || !candidate.IsInteractable() || candidate.m_Navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                Vector3 offset = Centre(candidate) - from;
                float along = Vector3.Dot(dir, offset);
                if (along <= 0f)
                {
                    continue;
                }
                float score = along / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            return FindOn(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, new Vector3(-1f, 0f, 0f));
        }

        public virtual Selectable FindSelectableOnRight()
        {
            return FindOn(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, new Vector3(1f, 0f, 0f));
        }

        public virtual Selectable FindSelectableOnUp()
        {
            return FindOn(m_Navigation.selectOnUp, Navigation.Mode.Vertical, new Vector3(0f, 1f, 0f));
        }

        public virtual Selectable FindSelectableOnDown()
        {
            return FindOn(m_Navigation.selectOnDown, Navigation.Mode.Vertical, new Vector3(0f, -1f, 0f));
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    Navigate(eventData, FindSelectableOnLeft());
                    break;
                case MoveDirection.Right:
                    Navigate(eventData, FindSelectableOnRight());
                    break;
                case MoveDirection.Up:
                    Navigate(eventData, FindSelectableOnUp());
                    break;
                case MoveDirection.Down:
                    Navigate(eventData, FindSelectableOnDown());
                    break;
            }
        }

        /// <summary>A left press selects the control (unless its navigation is None).</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable()
                && m_Navigation.mode != Navigation.Mode.None && eventSystem != null)
            {
                // Pointer down only selects here; this stub keeps no pressed state, unlike Unity,
                // which also marks the control as pressed and moves it to its pressed transition.
                eventSystem.SetSelectedGameObject(gameObject, eventData);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (targetGraphic == null)
            {
                targetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            base.OnDisable();
        }

        private Selectable FindOn(Selectable link, Navigation.Mode axis, Vector3 localDirection)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return link;
            }
            return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * localDirection) : null;
        }

        private static void Navigate(AxisEventData eventData, Selectable target)
        {
            if (target != null && target.IsActive())
            {
                eventData.selectedObject = target.gameObject;
            }
        }

        private static Vector3 Centre(Selectable selectable)
        {
            RectTransform rect = selectable.transform as RectTransform;
            return rect != null ? rect.TransformPoint(rect.rect.center) : selectable.transform.position;
        }
    }
}
