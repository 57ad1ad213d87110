// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Works out the scale factor of the canvas on its object from the screen size.</summary>
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink
        }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;

        /// <summary>0 matches the width, 1 the height, in between a blend of the two.</summary>
        public float matchWidthOrHeight { get; set; }

        internal float ComputeScaleFactor()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize || referenceResolution.x <= 0f || referenceResolution.y <= 0f)
            {
                return 1f;
            }
            float byWidth = Screen.width / referenceResolution.x;
            float byHeight = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(byWidth, byHeight);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(byWidth, byHeight);
                default:
                    // Blended in log space so that matching halfway between is symmetric.
                    double log = Math.Log(byWidth, 2.0) + (Math.Log(byHeight, 2.0) - Math.Log(byWidth, 2.0)) * matchWidthOrHeight;
                    return (float)Math.Pow(2.0, log);
            }
        }
    }
}
