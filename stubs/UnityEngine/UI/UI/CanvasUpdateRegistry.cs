// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// The graphics whose geometry is out of date; they are rebuilt once a frame after LateUpdate (when
    /// the engine would draw) and on Canvas.ForceUpdateCanvases.
    /// </summary>
    internal static class CanvasUpdateRegistry
    {
        private static readonly List<Graphic> s_Dirty = new List<Graphic>();

        static CanvasUpdateRegistry()
        {
            PlayerLoopDriver.AfterLateUpdate += PerformUpdate;
        }

        internal static void RegisterCanvasElementForGraphicRebuild(Graphic element)
        {
            if (!s_Dirty.Contains(element))
            {
                s_Dirty.Add(element);
            }
        }

        internal static void PerformUpdate()
        {
            Graphic[] pending = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (Graphic graphic in pending)
            {
                if (graphic == null || !graphic.IsActive())
                {
                    continue;
                }
                try
                {
                    graphic.Rebuild();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, graphic);
                }
            }
        }
    }
}
