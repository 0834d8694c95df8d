// Stand-in for GemBox.Document's load and save options, written from the callers. The option
// type picks the file format (see DocumentModel.Load/Save).
using System.Text;

namespace GemBox.Document;

public abstract class LoadOptions
{
    internal LoadOptions() { }
}

public sealed class DocxLoadOptions : LoadOptions { }
public sealed class PdfLoadOptions : LoadOptions { }
public sealed class TxtLoadOptions : LoadOptions { }
public sealed class RtfLoadOptions : LoadOptions { }

public sealed class HtmlLoadOptions : LoadOptions
{
    public HtmlType HtmlType { get; set; } = HtmlType.Html;
    public bool InheritParagraphFormat { get; set; }
    public bool InheritCharacterFormat { get; set; }
    /// <summary>
    /// This stub fixes the encoding at UTF-8, where GemBox.Document lets callers set it.
    /// </summary>
    public Encoding Encoding { get; } = Encoding.UTF8;
}

public abstract class SaveOptions
{
    internal SaveOptions() { }

    public static SaveOptions RtfDefault => new RtfSaveOptions();
    public static SaveOptions HtmlDefault => new HtmlSaveOptions();
}

internal sealed class DocxSaveOptions : SaveOptions { }
internal sealed class HtmlSaveOptions : SaveOptions { }
internal sealed class RtfSaveOptions : SaveOptions { }
internal sealed class PdfSaveOptions : SaveOptions { }
internal sealed class TxtSaveOptions : SaveOptions { }

public sealed class ImageSaveOptions : SaveOptions
{
    public ImageSaveOptions(ImageSaveFormat format) => Format = format;

    internal ImageSaveFormat Format { get; }
    public int PageNumber { get; init; }
}
