/*
 * Builds national-team flag badges in Unity UI. Create makes an anchored rect with a dark frame
 * and passes it to ApplyTo. ApplyTo clears any earlier children, then fills the frame with a flag
 * texture from Resources. When no texture is found, it lays out coloured rectangles on a 60 by 36
 * grid instead. ApplyTo can run again on an existing frame to change the team shown.
 * BuildProceduralFlag sets the shared static scale before it creates any piece, and Piece relies
 * on that value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    internal static class NationalFlagUi
    {
        /// <summary>
        /// Grid-to-pixel factor written by BuildProceduralFlag and read by every Piece call; being
        /// static, it holds the size of whichever flag was built last.
        /// </summary>
        private static Vector2 _scale = Vector2.one;

        /// <summary>
        /// Returns how far the texture must reach past each edge so that the part inside the art's
        /// margin fills the frame minus one unit per side. For a 120-wide frame with margin 1/24:
        /// 118 / (11/12) ≈ 128.7, minus 120 is 8.7, halved gives about 4.4 per side. A zero or
        /// negative side gives 0, and so does any negative result.
        /// </summary>
        private static float Overhang(float side, float margin)
        {
            if (side <= 0f)
            {
                return 0f;
            }

            // Stretch the flag art past its built-in margins so it fills the frame.
            return Mathf.Max((((side - 2f) / (1f - 2f * margin)) - side) * .5f, 0f);
        }

        public static GameObject Create(Transform parent, NationalTeam team, Vector2 anchor, Vector2 position, Vector2 size, Vector2? pivot = null)
        {
            var root = new GameObject(string.Format("{0}Flag", team), typeof(RectTransform));
            var rect = (RectTransform)root.transform;
            rect.SetParent(parent, false);
            // Equal min and max anchors make sizeDelta the real size, so root.rect already matches
            // size when ApplyTo computes the overhang or scale.
            rect.anchorMin = rect.anchorMax = anchor;
            rect.pivot = pivot ?? new Vector2(.5f,.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            var frame = root.AddComponent<Image>();
            frame.color = new Color(.015f,.025f,.04f,1f);
            frame.raycastTarget = false;
            ApplyTo(rect, team);
            return root;
        }

        public static void ApplyTo(RectTransform root, NationalTeam team)
        {
            if (root == null) { return; }
            // Removes any earlier texture or pieces so repeated calls do not stack flags on top of
            // each other.
            for (int i = root.childCount - 1; i >= 0; i--) { Object.Destroy(root.GetChild(i).gameObject); }
            // Use the bundled flag art when available, otherwise draw a simple flag.
            var texture = LoadFlagTexture(team);
            if (texture != null)
            {
                var textureObject = new GameObject("FlagTexture", typeof(RectTransform), typeof(RawImage));
                var textureRect = (RectTransform)textureObject.transform;
                textureRect.SetParent(root, false);
                textureRect.anchorMin = Vector2.zero;
                textureRect.anchorMax = Vector2.one;
                // The horizontal and vertical art margins differ, so each axis gets its own
                // overhang; negative offsetMin and positive offsetMax push the image outward on
                // both sides.
                var overhang = new Vector2(Overhang(root.rect.width, 1f / 24f), Overhang(root.rect.height, 2f / 30f));
                textureRect.offsetMin = -overhang;
                textureRect.offsetMax = overhang;
                var raw = textureObject.GetComponent<RawImage>();
                raw.texture = texture;
                raw.raycastTarget = false;
                return;
            }
            BuildProceduralFlag(root, team);
        }

        // Prefers the 4K variant on screens wider than 1044 pixels and falls back
        // to the other variant when the preferred one is missing.
        internal static Texture2D LoadFlagTexture(NationalTeam team)
        {
            var name = team.ToString();
            var variant = Screen.width > 1044 ? "4k" : "1044p";
            var texture = Resources.Load<Texture2D>("UI/Flags/" + name + "_" + variant);
            if (texture != null) { return texture; }
            // Tries the other resolution; if that is missing too, Resources.Load returns null and
            // ApplyTo draws the procedural flag.
            variant = variant == "4k" ? "1044p" : "4k";
            return Resources.Load<Texture2D>("UI/Flags/" + name + "_" + variant);
        }

        private static void BuildProceduralFlag(RectTransform root, NationalTeam team)
        {
            var white = new Color(.96f,.97f,.94f);
            // Maps the 60 by 36 grid onto the frame minus one unit per side, clamped to at least 1
            // so a collapsed rect still gives a positive scale. A 122 by 74 frame gives a scale of
            // 2 on both axes.
            _scale = new Vector2(Mathf.Max(root.rect.width - 2f,1f) / 60f, Mathf.Max(root.rect.height - 2f,1f) / 36f);
            // Grey backing covers the whole grid first; each later piece is a later sibling and
            // draws over it, so call order inside a case sets the layering.
            Piece(root, 0,0,60,36,new Color(.5f,.5f,.5f));
            switch(team){
                case NationalTeam.Italy: Piece(root,-20,0,20,36,new Color(.02f,.55f,.3f)); Piece(root,0,0,20,36,white); Piece(root,20,0,20,36,new Color(.82f,.06f,.12f)); break;
                case NationalTeam.England: Piece(root,0,0,60,36,white); Piece(root,0,0,60,8,new Color(.8f,.04f,.1f)); Piece(root,0,0,8,36,new Color(.8f,.04f,.1f)); break;
                case NationalTeam.Norway: Piece(root,0,0,60,36,new Color(.76f,.03f,.1f)); Piece(root,0,1,60,10,white); Piece(root,-10,0,10,36,white); Piece(root,0,1,60,5,new Color(.02f,.13f,.38f)); Piece(root,-10,0,5,36,new Color(.02f,.13f,.38f)); break;
                case NationalTeam.Spain: Piece(root,0,0,60,36,new Color(.78f,.03f,.08f)); Piece(root,0,0,60,18,new Color(1f,.75f,.05f)); break;
                case NationalTeam.Poland: Piece(root,0,9,60,18,white); Piece(root,0,-9,60,18,new Color(.82f,.03f,.12f)); break;
                case NationalTeam.Argentina: Piece(root,0,0,60,36,new Color(.36f,.72f,.92f)); Piece(root,0,0,60,12,white); Piece(root,0,0,7,7,new Color(1f,.72f,.06f)); break;
                case NationalTeam.France: Piece(root,-20,0,20,36,new Color(.02f,.12f,.38f)); Piece(root,0,0,20,36,white); Piece(root,20,0,20,36,new Color(.82f,.04f,.1f)); break;
                case NationalTeam.Morocco: Piece(root,0,0,60,36,new Color(.78f,.025f,.06f)); Piece(root,0,0,18,4,new Color(.02f,.34f,.16f)); Piece(root,0,0,4,18,new Color(.02f,.34f,.16f)); break;
                case NationalTeam.Belgium: Piece(root,-20,0,20,36,new Color(.02f,.02f,.025f)); Piece(root,0,0,20,36,new Color(.98f,.76f,.04f)); Piece(root,20,0,20,36,new Color(.82f,.035f,.06f)); break;
                case NationalTeam.Switzerland: Piece(root,0,0,60,36,new Color(.86f,.035f,.055f)); Piece(root,0,0,24,7,white); Piece(root,0,0,7,24,white); break;
                case NationalTeam.Brazil: Piece(root,0,0,60,36,new Color(.02f,.42f,.16f)); Piece(root,0,0,34,22,new Color(.98f,.78f,.04f)); Piece(root,0,0,12,12,new Color(.04f,.18f,.55f)); break;
                case NationalTeam.Portugal: Piece(root,-18,0,24,36,new Color(.02f,.32f,.13f)); Piece(root,12,0,36,36,new Color(.7f,.025f,.045f)); Piece(root,-6,0,8,8,new Color(.94f,.7f,.08f)); break;
                case NationalTeam.Netherlands: Piece(root,0,12,60,12,new Color(.78f,.03f,.06f)); Piece(root,0,0,60,12,white); Piece(root,0,-12,60,12,new Color(.03f,.16f,.48f)); break;
                // Any team without its own case, Mexico included, gets this vertical tricolour
                // with a small centre square.
                default: Piece(root,-20,0,20,36,new Color(.015f,.3f,.16f)); Piece(root,0,0,20,36,white); Piece(root,20,0,20,36,new Color(.78f,.03f,.06f)); Piece(root,0,0,6,6,new Color(.42f,.24f,.08f)); break;
            }
        }

        private static void Piece(Transform parent,float x,float y,float width,float height,Color color)
        {
            var piece = new GameObject("FlagPiece",typeof(RectTransform),typeof(Image));
            // Pieces are centred on the frame, so x and y are offsets from the middle in grid
            // units; x = -20 with width 20 fills the left third of the 60-wide grid.
            var rect = (RectTransform)piece.transform; rect.SetParent(parent,false); rect.pivot = new Vector2(.5f,.5f); rect.anchorMin=rect.anchorMax=new Vector2(.5f,.5f); rect.anchoredPosition=new Vector2(x*_scale.x,y*_scale.y); rect.sizeDelta=new Vector2(width*_scale.x,height*_scale.y);
            var image=piece.GetComponent<Image>(); image.color=color; image.raycastTarget=false;
        }
    }
}
