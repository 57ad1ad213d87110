// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.UI
{
    /// <summary>A graphic that masks (Mask, RectMask2D) above it may clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }
}
