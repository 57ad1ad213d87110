// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>A rectangle of a texture with a pivot, in pixels.</summary>
    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        /// <summary>In pixels from the rectangle's lower-left corner.</summary>
        public Vector2 pivot { get; private set; }

        /// <summary>Pivot is given as a fraction of the rectangle.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null)
            {
                Debug.LogError("Sprite.Create: the texture is null.");
                return null;
            }
            Sprite sprite = new Sprite();
            sprite.name = texture.name;
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            return sprite;
        }
    }
}
