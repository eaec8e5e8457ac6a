// Stands in for TextMeshPro's text components (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro) and the
// types around them. A text keeps what is set on it; its sizes come from a plain model of the font:
// every character is half the font size wide, every line 1.2 font sizes high, rich-text tags take no
// room, and lines wrap at the rect's width when wrapping is on.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// The text flows into BuildLines, which first strips tags in GetShownText; the preferred sizes
    /// read those lines directly, while textInfo keeps a cached layout of per-character boxes, from
    /// which bounds is drawn. Setting the text, the wrapping or rich text marks that cache dirty,
    /// and the next read of textInfo lays the text out again.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
        MidlineRight = 4100
    }

    /// <summary>Where one shown character lies in the text's rect.</summary>
    public struct TMP_CharacterInfo
    {
        public Vector3 bottomLeft;
        public Vector3 bottomRight;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    /// <summary>The base of the text components.</summary>
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        private const float CharacterWidthPerFontSize = 0.5f;
        private const float LineHeightPerFontSize = 1.2f;

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private bool m_enableWordWrapping = true;
        [SerializeField] private bool m_isRichText = true;

        private TMP_TextInfo _textInfo;
        private bool _textInfoDirty = true;
        private float _textInfoWidth;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_text == newText)
                    return;
                m_text = newText;
                OnTextChanged();
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public bool enableWordWrapping
        {
            get { return m_enableWordWrapping; }
            set
            {
                m_enableWordWrapping = value;
                OnTextChanged();
            }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set
            {
                m_isRichText = value;
                OnTextChanged();
            }
        }

        /// <summary>
        /// The alignment is only stored: this stub always lays characters out from the rect's
        /// top-left corner, unlike TextMeshPro, which places lines by their alignment.
        /// </summary>
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public TMP_FontAsset font { get; set; }

        public Material fontMaterial { get; set; }

        public Material fontSharedMaterial { get; set; }

        /// <summary>
        /// Auto sizing and its limits are only stored here; the font size used for layout never
        /// changes, unlike TextMeshPro, which fits the size between fontSizeMin and fontSizeMax.
        /// </summary>
        public bool enableAutoSizing { get; set; }

        public float fontSizeMin { get; set; }

        public float fontSizeMax { get; set; }

        /// <summary>How many characters are drawn; the text stays whole.</summary>
        public int maxVisibleCharacters { get; set; } = 99999;

        /// <summary>The colour's alpha.</summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>The box the laid-out characters take, in the text's own space.</summary>
        public Bounds bounds
        {
            get
            {
                TMP_TextInfo info = textInfo;
                if (info.characterCount == 0)
                    return new Bounds();
                Vector3 up = new Vector3(0f, LineHeight, 0f);
                Vector3 min = info.characterInfo[0].bottomLeft;
                Vector3 max = info.characterInfo[0].bottomRight + up;
                for (int i = 1; i < info.characterCount; i++)
                {
                    min = Vector3.Min(min, info.characterInfo[i].bottomLeft);
                    max = Vector3.Max(max, info.characterInfo[i].bottomRight + up);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public Bounds textBounds
        {
            get { return bounds; }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                // Reading textInfo re-lays the text out whenever it changed or the rect's width
                // moved, unlike TextMeshPro, where textInfo stays as last rendered until
                // ForceMeshUpdate runs or the next frame.
                if (_textInfoDirty || _textInfo == null || _textInfoWidth != WrapWidth())
                    ForceMeshUpdate();
                return _textInfo;
            }
        }

        /// <summary>A changed text is laid out again, and so is the layout group it sits in.</summary>
        private void OnTextChanged()
        {
            _textInfoDirty = true;
            SetVerticesDirty();
            if (IsActive())
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        /// <summary>Lays the text out again and fills textInfo.</summary>
        public void ForceMeshUpdate()
        {
            _textInfoWidth = WrapWidth();
            _textInfo = BuildTextInfo(_textInfoWidth);
            _textInfoDirty = false;
        }

        public virtual float preferredWidth
        {
            get { return MeasureWidth(BuildLines(float.PositiveInfinity)); }
        }

        public virtual float preferredHeight
        {
            get { return BuildLines(WrapWidth()).Count * LineHeight; }
        }

        void ILayoutElement.CalculateLayoutInputHorizontal() { }
        void ILayoutElement.CalculateLayoutInputVertical() { }
        float ILayoutElement.minWidth { get { return 0f; } }
        float ILayoutElement.minHeight { get { return 0f; } }
        int ILayoutElement.layoutPriority { get { return 0; } }

        private float CharacterWidth
        {
            get { return m_fontSize * CharacterWidthPerFontSize; }
        }

        private float LineHeight
        {
            get { return m_fontSize * LineHeightPerFontSize; }
        }

        private float WrapWidth()
        {
            if (!m_enableWordWrapping || rectTransform == null || rectTransform.rect.width <= 0f)
                return float.PositiveInfinity;
            return rectTransform.rect.width;
        }

        /// <summary>The text as shown: rich-text tags taken out when rich text is on.</summary>
        protected string GetShownText()
        {
            string source = m_text ?? string.Empty;
            if (!m_isRichText || source.IndexOf('<') < 0)
                return source;
            var builder = new StringBuilder(source.Length);
            for (int i = 0; i < source.Length; i++)
            {
                // Any span from '<' to the next '>' is dropped, unlike TextMeshPro, which shows
                // tags it does not recognise as plain text.
                if (source[i] == '<')
                {
                    int close = source.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        i = close;
                        continue;
                    }
                }
                builder.Append(source[i]);
            }
            return builder.ToString();
        }

        /// <summary>Breaks the shown text into lines at line breaks and, past the width, at spaces.</summary>
        private List<string> BuildLines(float maxWidth)
        {
            var lines = new List<string>();
            foreach (string paragraph in GetShownText().Split('\n'))
            {
                if (float.IsPositiveInfinity(maxWidth))
                {
                    lines.Add(paragraph);
                    continue;
                }
                int maxChars = Math.Max(1, (int)(maxWidth / Math.Max(CharacterWidth, 0.0001f)));
                string rest = paragraph;
                while (rest.Length > maxChars)
                {
                    int cut = rest.LastIndexOf(' ', maxChars);
                    if (cut <= 0)
                        cut = maxChars;
                    lines.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart(' ');
                }
                lines.Add(rest);
            }
            return lines;
        }

        private float MeasureWidth(List<string> lines)
        {
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return longest * CharacterWidth;
        }

        private TMP_TextInfo BuildTextInfo(float maxWidth)
        {
            List<string> lines = BuildLines(maxWidth);
            var characters = new List<TMP_CharacterInfo>();
            Rect area = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
            for (int lineNumber = 0; lineNumber < lines.Count; lineNumber++)
            {
                string line = lines[lineNumber];
                float bottom = area.yMax - (lineNumber + 1) * LineHeight;
                for (int i = 0; i < line.Length; i++)
                {
                    float left = area.xMin + i * CharacterWidth;
                    float right = left + CharacterWidth;
                    characters.Add(new TMP_CharacterInfo
                    {
                        bottomLeft = new Vector3(left, bottom, 0f),
                        bottomRight = new Vector3(right, bottom, 0f)
                    });
                }
            }
            return new TMP_TextInfo
            {
                textComponent = this,
                characterCount = characters.Count,
                characterInfo = characters.ToArray()
            };
        }
    }

    /// <summary>A text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>A text placed in the world.</summary>
    public class TextMeshPro : TMP_Text { }

    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>The texture the glyphs are drawn from.</summary>
        public Texture2D atlas { get; set; }

        /// <summary>Fonts searched for characters this one lacks.</summary>
        public List<TMP_FontAsset> fallbackFontAssets { get; set; } = new List<TMP_FontAsset>();
    }

    public class TMP_SpriteAsset : ScriptableObject { }

    public class TMP_Glyph
    {
        public int id;
    }

    public static class TMP_FontUtilities
    {
        /// <summary>The font covers every printable character; control characters have no glyph.</summary>
        public static TMP_FontAsset SearchForGlyph(TMP_FontAsset font, int unicode, out TMP_Glyph glyph)
        {
            glyph = char.IsControl((char)unicode) ? null : new TMP_Glyph { id = unicode };
            return glyph == null ? null : font;
        }
    }
}
