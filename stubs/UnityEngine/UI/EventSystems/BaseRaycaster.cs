// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Finds what a pointer is over; every enabled raycaster takes part in EventSystem.RaycastAll.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Active = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Active.Contains(this))
            {
                s_Active.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_Active.Remove(this);
            base.OnDisable();
        }
    }
}
