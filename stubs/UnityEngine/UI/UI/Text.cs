// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    /// <summary>
    /// A text label. Without glyph metrics, each character is taken to advance half the font size and
    /// each line to take 1.15 times the font size (times lineSpacing); layout, best fit and the preferred
    /// sizes follow from that, and the geometry holds one quad per visible character.
    /// </summary>
    public class Text : MaskableGraphic
    {
        private const float AdvanceRatio = 0.5f;
        private const float LineHeightRatio = 1.15f;
        private static readonly Regex s_RichTextTag = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        private string m_Text = "";
        private Font m_Font;
        private int m_FontSize = 14;
        private FontStyle m_FontStyle = FontStyle.Normal;
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        private bool m_RichText = true;
        private bool m_BestFit;
        private int m_MinSize = 10;
        private int m_MaxSize = 40;
        private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        private float m_LineSpacing = 1f;

        public virtual string text
        {
            get { return m_Text; }
            // Only the geometry is marked dirty; Unity's Text also marks its layout dirty when the
            // text changes, which this setter does not do.
            set { SetField(ref m_Text, value ?? ""); }
        }

        public Font font
        {
            get { return m_Font; }
            set { SetField(ref m_Font, value); }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { SetField(ref m_FontSize, value); }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { SetField(ref m_FontStyle, value); }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { SetField(ref m_Alignment, value); }
        }

        public bool supportRichText
        {
            get { return m_RichText; }
            set { SetField(ref m_RichText, value); }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { SetField(ref m_BestFit, value); }
        }

        public int resizeTextMinSize
        {
            get { return m_MinSize; }
            set { SetField(ref m_MinSize, value); }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { SetField(ref m_MaxSize, value); }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set { SetField(ref m_HorizontalOverflow, value); }
        }

        public VerticalWrapMode verticalOverflow
        {
            get { return m_VerticalOverflow; }
            set { SetField(ref m_VerticalOverflow, value); }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { SetField(ref m_LineSpacing, value); }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            // Geometry is built whether or not a font is set, unlike Unity's Text, which builds no
            // geometry while its font is null.
            int size = FontSizeUsed(r);
            List<string> lines = Layout(size, r.width);
            float lineHeight = LineHeight(size);
            float advance = size * AdvanceRatio;
            if (m_VerticalOverflow == VerticalWrapMode.Truncate)
            {
                int fitting = Mathf.Max(0, Mathf.FloorToInt(r.height / lineHeight + 0.001f));
                if (lines.Count > fitting)
                {
                    lines.RemoveRange(fitting, lines.Count - fitting);
                }
            }
            int row = (int)m_Alignment / 3;
            int column = (int)m_Alignment % 3;
            float blockHeight = lines.Count * lineHeight;
            float top = row == 0 ? r.yMax : row == 1 ? r.center.y + blockHeight * 0.5f : r.yMin + blockHeight;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                float width = line.Length * advance;
                float left = column == 0 ? r.xMin : column == 1 ? r.center.x - width * 0.5f : r.xMax - width;
                float lineTop = top - i * lineHeight;
                for (int c = 0; c < line.Length; c++)
                {
                    if (!char.IsWhiteSpace(line[c]))
                    {
                        float x = left + c * advance;
                        // Every quad spans the whole texture (UV 0 to 1) rather than a glyph's
                        // place in the font atlas as in Unity.
                        AddQuad(vh, new Vector2(x, lineTop - size), new Vector2(x + advance, lineTop), color, Vector2.zero, Vector2.one);
                    }
                }
            }
        }

        private float LineHeight(int size)
        {
            return size * LineHeightRatio * m_LineSpacing;
        }

        private string VisibleText()
        {
            return m_RichText ? s_RichTextTag.Replace(m_Text, "") : m_Text;
        }

        /// <summary>The font size, or with best fit the largest size in range whose lines fit the rectangle.</summary>
        private int FontSizeUsed(Rect r)
        {
            if (!m_BestFit)
            {
                return m_FontSize;
            }
            for (int size = m_MaxSize; size > m_MinSize; size--)
            {
                List<string> lines = Layout(size, r.width);
                float widest = 0f;
                foreach (string line in lines)
                {
                    widest = Mathf.Max(widest, line.Length * size * AdvanceRatio);
                }
                if (lines.Count * LineHeight(size) <= r.height && widest <= r.width)
                {
                    return size;
                }
            }
            return m_MinSize;
        }

        /// <summary>The lines of the text, word-wrapped to the width when wrapping is on.</summary>
        private List<string> Layout(int size, float width)
        {
            List<string> lines = new List<string>();
            string visible = VisibleText();
            if (visible.Length == 0)
            {
                return lines;
            }
            int perLine = m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > 0f
                ? Mathf.Max(1, Mathf.FloorToInt(width / (size * AdvanceRatio) + 0.001f))
                : int.MaxValue;
            foreach (string paragraph in visible.Split('\n'))
            {
                string rest = paragraph;
                while (rest.Length > perLine)
                {
                    int cut = rest.LastIndexOf(' ', perLine);
                    if (cut <= 0)
                    {
                        cut = perLine;
                    }
                    lines.Add(rest.Substring(0, cut).TrimEnd());
                    rest = rest.Substring(cut).TrimStart();
                }
                lines.Add(rest);
            }
            return lines;
        }
    }
}
