// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>A shadow copied to the four diagonal offsets, which outlines the geometry.</summary>
    public class Outline : Shadow
    {
        protected override IEnumerable<Vector2> Offsets()
        {
            Vector2 d = effectDistance;
            yield return new Vector2(d.x, d.y);
            yield return new Vector2(d.x, -d.y);
            yield return new Vector2(-d.x, d.y);
            yield return new Vector2(-d.x, -d.y);
        }
    }
}
