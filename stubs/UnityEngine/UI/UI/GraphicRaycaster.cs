// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Hits the raycast-target graphics of its canvas under a screen point: active, not in a group that
    /// stops raycasts, inside every RectMask2D above them. Later graphics in the hierarchy lie in front.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return null;
                }
                return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled)
            {
                return;
            }
            Camera cam = eventCamera;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int depth = 0; depth < graphics.Length; depth++)
            {
                Graphic graphic = graphics[depth];
                if (!graphic.raycastTarget || !graphic.IsActive())
                {
                    continue;
                }
                if (!CanvasGroup.AllowsRaycasts(graphic.gameObject)
                    || !RectangleContains(graphic.rectTransform, eventData.position, cam) || !InsideMasks(graphic, eventData.position, cam))
                {
                    continue;
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    module = this,
                    depth = depth,
                    sortingOrder = graphic.canvas.EffectiveSortingOrder
                });
            }
        }

        private static bool InsideMasks(Graphic graphic, Vector2 screenPoint, Camera cam)
        {
            foreach (RectMask2D mask in graphic.GetComponentsInParent<RectMask2D>())
            {
                if (mask.isActiveAndEnabled && !RectangleContains((RectTransform)mask.transform, screenPoint, cam))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool RectangleContains(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rect, screenPoint, cam);
        }
    }
}
