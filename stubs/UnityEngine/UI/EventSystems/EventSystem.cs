// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the selected UI object and, once a frame, has the input module on its object (or, without
    /// one, its own default processing) turn pointer, navigation, submit and cancel input into UI events.
    /// </summary>
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        private GameObject m_Selected;
        private bool m_SelectionGuard;
        private UiInputProcessing m_DefaultProcessing;

        /// <summary>The first enabled event system.</summary>
        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_Selected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        public BaseInputModule currentInputModule
        {
            get { return GetComponent<BaseInputModule>(); }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            if (selected == m_Selected)
            {
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (m_Selected != null)
                {
                    ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                }
                m_Selected = selected;
                if (selected != null)
                {
                    ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
                }
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        /// <summary>Every enabled raycaster's hits, the front-most first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in BaseRaycaster.s_Active.ToArray())
            {
                if (raycaster != null && raycaster.IsActive())
                {
                    raycaster.Raycast(eventData, raycastResults);
                }
            }
            raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder
                ? b.sortingOrder.CompareTo(a.sortingOrder)
                : b.depth.CompareTo(a.depth));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            // A destroyed selection compares equal to null; drop the dead reference.
            if (m_Selected == null)
            {
                m_Selected = null;
            }
            BaseInputModule module = currentInputModule;
            if (module != null)
            {
                if (module.IsActive())
                {
                    module.Process();
                }
                return;
            }
            if (m_DefaultProcessing == null)
            {
                m_DefaultProcessing = new UiInputProcessing();
            }
            m_DefaultProcessing.Run(this, 0.5f, 0.1f);
        }
    }
}
