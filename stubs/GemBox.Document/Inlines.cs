// Stand-in for GemBox.Document's inline elements (Run, Field, Hyperlink, SpecialCharacter,
// Picture) and picture layout, written from the callers.
using GemBox.Document.Drawing;

namespace GemBox.Document;

public abstract class Inline : Element
{
    internal Inline(DocumentModel document) : base(document) { }

    public Inline Clone(bool deep) => (Inline)CloneTo(Document, deep);
}

public sealed class Run : Inline
{
    public Run(DocumentModel document, string text) : base(document) => Text = text ?? "";

    public string Text { get; set; }
    public CharacterFormat CharacterFormat { get; set; } = new();

    internal override ElementType Type => ElementType.Run;
    internal override string GetText() => Text;
    internal override Element CloneTo(DocumentModel target, bool deep) =>
        new Run(target, Text) { CharacterFormat = CharacterFormat.Clone() };
}

public sealed class Field : Inline
{
    public Field(DocumentModel document, FieldType fieldType) : base(document) => FieldType = fieldType;

    internal FieldType FieldType { get; }
    // The field's shown value (e.g. the page number), filled in when fields are updated.
    internal string Result { get; set; } = "";
    internal CharacterFormat CharacterFormat { get; set; } = new();

    internal override ElementType Type => ElementType.Field;
    internal override string GetText() => Result;
    internal override Element CloneTo(DocumentModel target, bool deep) =>
        new Field(target, FieldType) { Result = Result, CharacterFormat = CharacterFormat.Clone() };
}

public sealed class Hyperlink : Inline
{
    public Hyperlink(DocumentModel document, string displayText, string url) : base(document)
    {
        DisplayText = displayText ?? "";
        Address = url;
    }

    internal string DisplayText { get; }
    internal string Address { get; }

    internal override ElementType Type => ElementType.Hyperlink;
    internal override string GetText() => DisplayText;
    internal override Element CloneTo(DocumentModel target, bool deep) => new Hyperlink(target, DisplayText, Address);
}

public sealed class SpecialCharacter : Inline
{
    public SpecialCharacter(DocumentModel document, SpecialCharacterType characterType) : base(document) =>
        CharacterType = characterType;

    internal SpecialCharacterType CharacterType { get; }

    internal override ElementType Type => ElementType.SpecialCharacter;
    internal override string GetText() => "\f";
    internal override Element CloneTo(DocumentModel target, bool deep) => new SpecialCharacter(target, CharacterType);
}

public sealed class Picture : Inline
{
    // The natural size comes from the image header (PNG or JPEG), in points at 96 pixels per inch.
    public Picture(DocumentModel document, string imagePath) : this(document, File.ReadAllBytes(imagePath)) { }

    internal Picture(DocumentModel document, byte[] data) : base(document)
    {
        Data = data;
        var (format, width, height) = ReadHeader(Data);
        Format = format;
        Layout = new InlineLayout(new Size(width * 0.75, height * 0.75));
    }

    Picture(DocumentModel document, Picture source) : base(document)
    {
        Data = source.Data;
        Format = source.Format;
        Layout = source.Layout;
    }

    internal byte[] Data { get; }
    internal string Format { get; }
    public Layout Layout { get; set; }

    internal override ElementType Type => ElementType.Picture;
    internal override string GetText() => "";
    internal override Element CloneTo(DocumentModel target, bool deep) => new Picture(target, this);

    static (string format, int width, int height) ReadHeader(byte[] d)
    {
        if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            return ("png", BigEndian(d, 16, 4), BigEndian(d, 20, 4));
        if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
        {
            // Walk the JPEG segments up to a start-of-frame marker (SOF0..SOF15 except DHT, JPG, DAC).
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte marker = d[i + 1];
                if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
                    return ("jpeg", BigEndian(d, i + 7, 2), BigEndian(d, i + 5, 2));
                if (marker is 0xD8 or 0x01 or 0xFF or (>= 0xD0 and <= 0xD7)) { i += marker == 0xFF ? 1 : 2; continue; }
                i += 2 + BigEndian(d, i + 2, 2);
            }
        }
        // This stub accepts only PNG and JPEG. GemBox.Document also reads other image formats,
        // such as GIF, BMP and TIFF.
        throw new NotSupportedException("Only PNG and JPEG pictures are supported.");
    }

    static int BigEndian(byte[] d, int offset, int count)
    {
        int v = 0;
        for (int i = 0; i < count; i++) v = (v << 8) | d[offset + i];
        return v;
    }
}

public readonly struct Size
{
    public Size(double width, double height) { Width = width; Height = height; }

    public double Width { get; }
    public double Height { get; }
}

public sealed class InlineLayout : Layout
{
    public InlineLayout(Size size) : base(size) { }
}
