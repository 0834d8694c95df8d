/*
 * Wraps a GemBox ParagraphStyle held in a document's style collection so that its paragraph and
 * character formatting can be set through chained calls. CreateParagraphStyle either reuses the
 * style already registered under the given name or creates and registers a new one. It then
 * returns a proxy bound to that style and to the DocumentHelper. Each setter writes one or more
 * properties straight onto that style object and returns the same proxy, so calls can be strung
 * together. GetParagraphStyle and GetDocumentHelper hand back the wrapped objects for further use.
 */
using System;
using GemBox.Document;

namespace csExportDocx
{
    public class ParagraphStyleProxy
    {
        private readonly DocumentHelper helper;
        private readonly ParagraphStyle paragraphStyle;
        private readonly DocumentModel documentModel;
        public string Name
        {
            get => paragraphStyle.Name;
            set => paragraphStyle.Name = value;
        }
        private ParagraphStyleProxy() { }
        public ParagraphStyleProxy(DocumentHelper helper, ParagraphStyle paragraphStyle)
        {
            this.helper = helper;
            this.paragraphStyle = paragraphStyle;
            this.documentModel = helper.GetDocument();
        }

        /// <summary>
        /// Looks the name up in the document's Styles first, so two calls with the same name give
        /// two proxies over one shared style rather than a duplicate entry. Settings made through
        /// either proxy land on the same object.
        /// </summary>
        public static ParagraphStyleProxy CreateParagraphStyle(DocumentHelper helper, string styleName)
        {
            var document = helper.GetDocument();

            ParagraphStyle paragraphStyle;

            if (document.Styles.Contains(styleName))
            {
                // The explicit cast throws InvalidCastException if the existing style under this
                // name is not a paragraph style.
                paragraphStyle = (ParagraphStyle)document.Styles[styleName];
                paragraphStyle.Name = styleName;
            }
            else
            {
                // The new style is added to the document before the proxy is built, so it can
                // already be found by name when the caller goes on to apply it.
                paragraphStyle = new ParagraphStyle(styleName);
                document.Styles.Add(paragraphStyle);
            }

            return new ParagraphStyleProxy(helper, paragraphStyle);
        }

        public DocumentHelper GetDocumentHelper() => this.helper;

        /// <summary>
        /// With the default of 1, a call without arguments centers the paragraph.
        /// </summary>
        public ParagraphStyleProxy SetAlignment(System.Int32 alignment = 1) //: 0 - Left, 1 - Center, 2 - Right, 3 - Justify
        {
            ParagraphFormat paragraphFormat = this.paragraphStyle.ParagraphFormat;
            switch (alignment)
            {
                case 0:
                    paragraphFormat.Alignment = HorizontalAlignment.Left;
                    break;
                case 1:
                    paragraphFormat.Alignment = HorizontalAlignment.Center;
                    break;
                case 2:
                    paragraphFormat.Alignment = HorizontalAlignment.Right;
                    break;
                case 3:
                    paragraphFormat.Alignment = HorizontalAlignment.Justify;
                    break;
                default:
                    // Any value outside 0 to 3, such as 4 or -1, throws here before the format is
                    // changed, so the style keeps its previous alignment.
                    throw new ArgumentOutOfRangeException(nameof(alignment), "Nevažeća vrednost za poravnanje.");
            }
            return this;
        }

        public ParagraphStyleProxy SetFontName(System.String fontName)//: "font name e.g. Arial"
        {
            this.paragraphStyle.CharacterFormat.FontName = fontName;
            return this;
        }

        public ParagraphStyleProxy SetFontSize(System.Double fontSize) // "font size in points"
        {
            this.paragraphStyle.CharacterFormat.Size = fontSize;
            return this;
        }

        public ParagraphStyleProxy SetBold(System.Boolean bold)
        {
            this.paragraphStyle.CharacterFormat.Bold = bold;
            return this;
        }

        public ParagraphStyleProxy SetItalic(System.Boolean italic)
        {
            this.paragraphStyle.CharacterFormat.Italic = italic;
            return this;
        }

        public ParagraphStyleProxy SetUnderline(System.Byte underline = 0)
        {
            // The byte is cast directly to UnderlineType, so the numbers follow that enum's
            // members; the cast itself does not reject numbers the enum doesn't define.
            this.paragraphStyle.CharacterFormat.UnderlineStyle = (UnderlineType)underline;
            return this;
        }

        public ParagraphStyleProxy SetFontColor(System.String hexColor)//: "color in hex format e.g. #FF0000"
        {
            // DocumentServices.ColorFromHext turns the hex string into a color, and any failure on
            // malformed input comes from that call.
            this.paragraphStyle.CharacterFormat.FontColor = DocumentServices.ColorFromHext(hexColor);
            return this;
        }

        public ParagraphStyleProxy SetBackgroundColor(System.String hexColor) // "background color in hex format e.g. #FF0000"
        {
            // This colors the background of the paragraph format, while SetFontColor colors the
            // characters.
            this.paragraphStyle.ParagraphFormat.BackgroundColor = DocumentServices.ColorFromHext(hexColor);
            return this;
        }
        public ParagraphStyle GetParagraphStyle() => this.paragraphStyle;

        public ParagraphStyleProxy SetLineSpacing(System.Double lineSpacing)
        {
            ParagraphFormat paragraphFormat = this.paragraphStyle.ParagraphFormat;
            // Only the value is set and LineSpacingRule is left unchanged, so the rule already on
            // the format decides whether the number is read as a multiple or as a fixed measure.
            paragraphFormat.LineSpacing = lineSpacing;
            return this;
        }

        /// <summary>
        /// Writes the left and right indentation to the style's paragraph format;
        /// FirstLineIndentation is the method that writes SpecialIndentation.
        /// </summary>
        public ParagraphStyleProxy SetIndentation(System.Double leftIndent, System.Double rightIndent, System.Double firstLineIndent)
        {
            ParagraphFormat paragraphFormat = this.paragraphStyle.ParagraphFormat;
            paragraphFormat.LeftIndentation = leftIndent;
            paragraphFormat.RightIndentation = rightIndent;
            return this;
        }

        public ParagraphStyleProxy FirstLineIndentation(System.Double firstLineIndent)
        {
            ParagraphFormat paragraphFormat = this.paragraphStyle.ParagraphFormat;
            paragraphFormat.SpecialIndentation = firstLineIndent;
            return this;
        }
        public ParagraphStyleProxy SetSpacingBefore(System.Double spacingBefore)
        {
            ParagraphFormat paragraphFormat = this.paragraphStyle.ParagraphFormat;
            paragraphFormat.SpaceBefore = spacingBefore;
            return this;
        }

        public ParagraphStyleProxy SetSpacingAfter(System.Double spacingAfter)
        {
            ParagraphFormat paragraphFormat = this.paragraphStyle.ParagraphFormat;
            paragraphFormat.SpaceAfter = spacingAfter;
            return this;
        }

        public ParagraphStyleProxy SetKeepWithNext(System.Boolean keepWithNext)
        {
            ParagraphFormat paragraphFormat = this.paragraphStyle.ParagraphFormat;
            // When true, a paragraph of this style stays on the same page as the paragraph that
            // follows it.
            paragraphFormat.KeepWithNext = keepWithNext;
            return this;
        }

        public ParagraphStyleProxy SetPageBreakBefore(System.Boolean pageBreakBefore)
        {
            ParagraphFormat paragraphFormat = this.paragraphStyle.ParagraphFormat;
            // When true, each paragraph using this style starts on a new page.
            paragraphFormat.PageBreakBefore = pageBreakBefore;
            return this;
        }

        /// <summary>
        /// When true, the space before and after is dropped between consecutive paragraphs that
        /// both use this style.
        /// </summary>
        public ParagraphStyleProxy NoSpaceBetweenParagraphsOfSameStyle(System.Boolean noSpace)
        {
            ParagraphFormat paragraphFormat = this.paragraphStyle.ParagraphFormat;
            paragraphFormat.NoSpaceBetweenParagraphsOfSameStyle = noSpace;
            return this;
        }
    }
}
