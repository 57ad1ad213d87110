// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Clips the UI under it to its rectangle; raycasts outside the rectangle miss what it clips.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }
}
